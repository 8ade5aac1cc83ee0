/*
 * Presents a price list for display. It keeps the wrapped Listino and the matching TbListino row
 * read at construction, and derives a promo flag, a customer-specific flag and a description from
 * them.
 */
using System;
using BriraRa.Entities;


namespace BriraRa.Forms.ViewModels
	{
	/// <summary>
	/// Rappresenta un listino da visualizzare.
	/// </summary>
	public class ListinoViewModel : Listino
		{

		TbListino tbListino;

		Listino listino;

		#region Constructors

		public ListinoViewModel()
			{
			}

		/// <summary>
		/// Costruisco un ListinoViewModel a partire da un oggetto Listino esistente.
		/// </summary>
		public ListinoViewModel( Listino listino )
			{
			if( listino == null )
				throw new ArgumentNullException( "listino" );
			this.listino = listino;
			// The row is looked up by company and code only. The result may be null, which
			// DesListino handles.
			tbListino = new BriraRa.Repositories.TbListiniRepository( App.Current.One ).Read( new TbListinoKey( listino.Key.Az, listino.Key.Cod ) );
			}

		#endregion

		#region Properties

		public Boolean IsPromo { get { return !String.IsNullOrEmpty( this.listino.CodPromo ); } }

		public bool IsListinoAnag
			{
			get
				{
				return this.listino.Key.AnaCod != 0;
				}
			}

		public String DesListino
			{
			get
				{
				// A customer-specific list always shows the fixed text. Otherwise the table
				// description is used, or "Listino 'code'" when the row is missing or blank,
				// followed by the unit when one is set. For example, code L1 with no row and unit
				// PZ gives "Listino 'L1' - PZ".
				if( listino.Key.AnaCod != 0 )
					return "Listino personalizzato cliente";
				var result = String.IsNullOrEmpty( tbListino?.Des ) ? String.Format( "Listino '{0}'", this.listino.Key.Cod ) : tbListino.Des;
				if( !String.IsNullOrEmpty( this.listino.Key.CodUm ) )
					result = result + " - " + this.listino.Key.CodUm;
				return result;
				}
			}


		public Listino Listino
			{
			get
				{
				return listino;
				}

			private set
				{
				if( value != listino )
					{
					listino = value;
					}
				}
			}
		#endregion
		}
	}
