/*
 * Holds the filter settings of a document browser on top of the search criteria inherited from
 * SearchDocumentOptions. The constructor fills the pick lists and builds the commands that open
 * customer, destination and article searches or clear those keys. Picks made in the lists are
 * turned into the inherited criteria (Tipo, Evasi, Sospesi, Incassati). OnPropertyChanged reacts
 * to every criterion change: it keeps the date range ordered, reloads the entities behind the keys
 * and raises notifications for derived display properties such as Title, the total labels and the
 * formatted description.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using One.Forms.Commands;
using One.Forms.ViewModels;
using BriraRa.Entities;
using BriraRa.Forms.Commands;
using BriraRa.Searches;
using LorleTec.Core.Data;
using LorleTec.Core.Utils;

namespace BriraRa.Forms.ViewModels
	{
	public class DocumentBrowserFilterViewModel : Searches.SearchDocumentOptions
		{
		/// <summary>
		/// Raised by ChangeArticoloKeyCommand just before the article search starts; ShowPage is
		/// raised from the callback handed to SearchArticoliCommand as its last argument.
		/// </summary>
		public event EventHandler HidePage;
		public event EventHandler ShowPage;

		/// <summary>
		/// All flags default to true; within this class only CanChangeAnagKey and
		/// CanChangeAnagDestKey are read, by the reset-visibility properties.
		/// </summary>
		public bool CanChangeAnno { get; set; } = true;
		public bool CanChangeSerie { get; set; } = true;
		public bool CanChangeNr { get; set; } = true;
		public bool CanChangeDocSyncSta { get; set; } = true;
		public bool CanChangeDate { get; set; } = true;
		public bool CanChangeAnagKey { get; set; } = true;
		public bool CanChangeAnagDestKey { get; set; } = true;
		public bool CanChangeSyncState { get; set; } = true;

		public DocumentBrowserFilterViewModel( Xamarin.Forms.INavigation navigation )
			{
			SyncStates = new List<String>();
			SyncStates.Add( "Tutti" );
			SyncStates.Add( "Da inviare" );
			SyncStates.Add( "Inviati" );

			// The ids are null for all, false for not collected and true for collected; the
			// SelectedIncState setter maps them to StatoIncasso flags.
			IncStates = new List<LookupItem>();
			IncStates.Add( new LookupItem( null, "Tutti" ) );
			IncStates.Add( new LookupItem( false, "Non incassati" ) );
			IncStates.Add( new LookupItem( true, "Incassati" ) );
			// Goes through the setter, so Incassati starts as StatoIncasso.Tutti.
			SelectedIncState = IncStates[ 0 ];

			// The ids "I", "E", "T" and "S" are the codes that the SelectedDocumentState setter
			// switches on; picking "I" below sets Sospesi and Evasi to false, so the browser
			// starts on unfulfilled documents.
			DocumentStates = new List<LookupItem>();
			DocumentStates.Add( new LookupItem( "I", "Non evasi" ) );
			DocumentStates.Add( new LookupItem( "E", "Evasi" ) );
			DocumentStates.Add( new LookupItem( "T", "Tutti (Storico)" ) );
			DocumentStates.Add( new LookupItem( "S", "Sospesi" ) );
			SelectedDocumentState = DocumentStates[ 0 ];

			// Reads the distinct document types over the whole SqlDateMin..SqlDateMax range, then
			// keeps only those the current profile's agent is allowed to see.
			var tbDocTipi = new BriraRa.Repositories.DocTesRepository( App.Current.One ).GetDistinctTbDocTipi( SqlLiterals.SqlDateMin, SqlLiterals.SqlDateMax, null );
			DocumentTypes = new List<LookupItem>();
			LookupItem documentTypeDefault = null;
			foreach( var tbDocTipo in tbDocTipi )
				{
				if( !Application.Current.CurrentProfile.TbAgente.IsTipoDocAllowed( tbDocTipo.Key.Cod ) )
					continue;
				var lookup = new LookupItem( tbDocTipo.Key.Cod, tbDocTipo.Des );
				DocumentTypes.Add( lookup );
				// The case-insensitive comparison picks the default type. An "OV" type replaces
				// any earlier choice, so the last OV wins; otherwise the first BV or FV seen is
				// kept. With the order FV, BV, OV the default becomes OV; with BV, FV it stays BV;
				// with none of these the first allowed type is used.
				if( String.Compare( tbDocTipo.DocTipo, "OV", true ) == 0 )
					documentTypeDefault = lookup;
				else if( documentTypeDefault == null )
					{
					if( String.Compare( tbDocTipo.DocTipo, "BV", true ) == 0 || String.Compare( tbDocTipo.DocTipo, "FV", true ) == 0 )
						documentTypeDefault = lookup;
					}
				}
			// If no type is allowed, SelectedDocumentType stays null and Tipo keeps its inherited
			// value.
			if( DocumentTypes.Count > 0 )
				{
				SelectedDocumentType = documentTypeDefault ?? DocumentTypes[ 0 ];
				Tipo = (String) SelectedDocumentType.Id;
				}
			// Computed once here; with a single allowed type there is nothing to choose.
			CanChangeTipo= DocumentTypes.Count > 1;

			// The callback casts the chosen item to Anag and stores its key. Setting AnagKey then
			// runs UpdateDependencyProperties, which reloads Anag from the repository and clears
			// AnagDest.
			ChangeAnagKeyCommand = new SearchAnagCommand( navigation, App.Current.One, new Xamarin.Forms.Command<SearchListViewModel>( viewModel =>
			{
				this.AnagKey = ( (BriraRa.Entities.Anag) viewModel.SelectedItem ).Key;
			} ), this.Anag );

			ChangeAnagDestKeyCommand = new SearchAnagDestCommand( navigation, App.Current.One, new Xamarin.Forms.Command<SearchListViewModel>( viewModel =>
			{
				this.AnagDestKey = ( (BriraRa.Entities.AnagDest) viewModel.SelectedItem ).Key;
			} ), this.AnagDest );

			// Setting the key to Empty goes through the same change handling as a search result,
			// so the linked entity is reloaded for the empty key.
			ResetAnagKeyCommand = new DelegateCommand<object>( ( command, args ) =>
			{
				this.AnagKey = AnagKey.Empty;
			} );

			ResetAnagDestKeyCommand = new DelegateCommand<object>( ( command, args ) =>
			{
				this.AnagDestKey = AnagDestKey.Empty;
			} );

			// Kept in a private field and run only through ChangeArticoloKeyCommand, which raises
			// HidePage first.
			searchArticoliCommand = new SearchArticoliCommand( navigation, App.Current.One, new Xamarin.Forms.Command<SearchListViewModel>( viewModel =>
			{
				this.ArticoloKey = ( (BriraRa.Entities.Articolo) viewModel.SelectedItem ).Key;
			} ), this.Articolo, () =>
			{
				ShowPage?.Invoke( this, EventArgs.Empty );

			} );

			// Order matters: HidePage fires before the search is executed with the same arguments.
			ChangeArticoloKeyCommand = new DelegateCommand<object>( ( command, args ) =>
			{
				HidePage?.Invoke( this, EventArgs.Empty );
				searchArticoliCommand.Execute( args );
			} );

			ResetArticoloKeyCommand = new DelegateCommand<object>( ( command, args ) =>
			{
				this.ArticoloKey = ArticoloKey.Empty;
			} );

			}

		/// <summary>
		/// Restituisce una stringa che descrive il tipo di documenti visualizzati.
		/// <para>I valori restituiti fanno riferimento al campo SelectedDocumentState.</para>
		/// <para>Es.: 'documenti sospesi', 'documenti da evadere', ecc.</para>
		/// </summary>
		public string Title
			{
			// Evasi true gives "evasi", false gives "da evadere". With Evasi null the text depends
			// on Sospesi. These four cases match the states E, I, S and T.
			get
				{
				if( Evasi.HasValue )
					return Evasi.Value ? "documenti evasi" : "documenti da evadere";
				else
					return Sospesi ? "documenti sospesi" : "tutti i documenti - storico";
				}
			}

		public bool CanChangeTipo { get; private set; }

		/// <summary>
		/// Starts as Anag.Empty rather than null, so bindings have an object before any customer is
		/// picked.
		/// </summary>
		Anag anag = Anag.Empty;

		public Anag Anag
			{
			get
				{
				return anag;
				}
			set
				{
				SetAndNotifyIfChanged<Anag>( ref anag, value );
				}
			}

		AnagDest anagDest = AnagDest.Empty;

		public AnagDest AnagDest
			{
			get
				{
				return anagDest;
				}
			set
				{
				SetAndNotifyIfChanged<AnagDest>( ref anagDest, value );
				}
			}

		Articolo articolo = Articolo.Empty;
		public Articolo Articolo
			{
			get
				{
				return articolo;
				}
			set
				{
				SetAndNotifyIfChanged<Articolo>( ref articolo, value );
				}
			}

		/// <summary>
		/// Rebuilt only by UpdateFormattedDes. A customer change raises the description
		/// notifications but does not touch these spans.
		/// </summary>
		List<Xamarin.Forms.Span> spans = new List<Xamarin.Forms.Span>();

		/// <summary>
		/// Each read builds a new FormattedString that holds the same Span objects.
		/// </summary>
		public Xamarin.Forms.FormattedString FormattedDescription
			{
			get
				{
				var fs = new Xamarin.Forms.FormattedString();
				if( this.spans.Count > 0 )
					{
					this.spans.ForEach( item => fs.Spans.Add( item ) );
					}
				return fs;
				}
			}

		public bool HasFormattedDescription
			{
			get
				{
				return this.spans.Count > 0;
				}
			}

		/// <summary>
		/// A customer counts as chosen when its key code is nonzero.
		/// </summary>
		public Boolean IsResetAnagKeyVisible
			{
			get
				{
				return this.CanChangeAnagKey && this.AnagKey.Cod != 0;
				}

			}

		public Boolean IsResetAnagDestKeyVisible
			{
			get
				{
				return this.CanChangeAnagDestKey && !String.IsNullOrEmpty( this.AnagDestKey.Cod );
				}

			}

		public Boolean IsResetArticoloKeyVisible
			{
			get
				{
				return !String.IsNullOrEmpty( this.ArticoloKey.Cod );
				}
			}

		/// <summary>
		/// Shows a prompt when no article code is set, otherwise the description of the loaded
		/// Articolo.
		/// </summary>
		public String DesArt
			{
			get
				{
				if( !IsResetArticoloKeyVisible )
					return "Premere per selezionare un articolo...";
				else
					return this.Articolo.Des;
				}
			}

		public List<String> SyncStates { get; private set; }
		public List<LookupItem> IncStates { get; private set; }
		public List<LookupItem> DocumentTypes { get; private set; }

		/// <summary>
		/// False only for Tipo "A" or "B", compared without case. A null Tipo compares unequal to
		/// both, so it counts as evadible.
		/// </summary>
		public Boolean IsDocEvadibile
			{
			get
				{
				return String.Compare( this.Tipo, "A", true ) != 0
					&& String.Compare( this.Tipo, "B", true ) != 0;
				}
			}

		public String LabelTotCol1
			{
			get
				{
				return this.IsDocEvadibile ? "Evaso" : "Pagato";
				}
			}

		public String LabelTotCol2
			{
			get
				{
				return this.IsDocEvadibile ? "Inevaso" : "Da pagare";
				}
			}

		LookupItem selectedDocumentType;
		public LookupItem SelectedDocumentType
			{
			get
				{
				return selectedDocumentType;
				}
			// Tipo follows the selection only when the value actually changed; a null selection
			// sets Tipo to null. The Tipo handler then finds the selection already matching and
			// does not set it again.
			set
				{
				if( SetAndNotifyIfChanged<LookupItem>( ref selectedDocumentType, value ) )
					{
					this.Tipo = (String) selectedDocumentType?.Id;
					}
				}
			}

		public List<LookupItem> DocumentStates { get; private set; }

		LookupItem selectedDocumentState;
		public LookupItem SelectedDocumentState
			{
			get
				{
				return selectedDocumentState;
				}
			set
				{
				// The field is assigned before Sospesi is set. When Sospesi = true makes
				// UpdateSelectedDocumentState pick the "S" item, that item is already the current
				// value, so this setter returns without recursing.
				if( selectedDocumentState != value )
					{
					selectedDocumentState = value;
					if( selectedDocumentState == null || (String) selectedDocumentState.Id == "I" )
						{
						this.Sospesi = false;
						this.Evasi = false;
						}
					else if( (String) selectedDocumentState.Id == "E" )
						{
						this.Sospesi = false;
						this.Evasi = true;
						}
					else if( (String) selectedDocumentState.Id == "S" )
						{
						this.Sospesi = true;
						this.Evasi = null;
						}
					else if( (String) selectedDocumentState.Id == "T" )
						{
						this.Sospesi = false;
						this.Evasi = null;
						}

					NotifyPropertyChanged( "SelectedDocumentState" );
					}
				}
			}

		LookupItem selectedIncState = null;
		public LookupItem SelectedIncState
			{
			get
				{
				return selectedIncState;
				}
			set
				{
				if( selectedIncState != value )
					{
					selectedIncState = value;
					// A null item or null id means all. When DocEnableIncassiMultipli is on,
					// partly collected documents fall under "not collected"; when it is off, they
					// fall under "collected".
					if( selectedIncState == null || selectedIncState.Id == null )
						Incassati = StatoIncasso.Tutti;
					else if( !(Boolean) selectedIncState.Id )
						{
						//non incassati
						if( App.Current.Options.DocEnableIncassiMultipli )
							Incassati = StatoIncasso.NonIncassati | StatoIncasso.ParzialmenteIncassati;
						else
							Incassati = StatoIncasso.NonIncassati;
						}
					else if( (Boolean) selectedIncState.Id )
						{
						//incassati
						if( App.Current.Options.DocEnableIncassiMultipli )
							Incassati = StatoIncasso.Incassati;
						else
							Incassati = StatoIncasso.Incassati | StatoIncasso.ParzialmenteIncassati;
						}

					NotifyPropertyChanged( "SelectedIncState" );
					}
				}

			}

		public System.Windows.Input.ICommand ChangeAnagKeyCommand { get; private set; }

		public System.Windows.Input.ICommand ResetAnagKeyCommand { get; private set; }

		public System.Windows.Input.ICommand ChangeAnagDestKeyCommand { get; private set; }

		public System.Windows.Input.ICommand ResetAnagDestKeyCommand { get; private set; }

		public System.Windows.Input.ICommand ChangeArticoloKeyCommand { get; private set; }

		public System.Windows.Input.ICommand ResetArticoloKeyCommand { get; private set; }

		SearchArticoliCommand searchArticoliCommand;

		/// <summary>
		/// The base call runs first, so listeners see the raw change before any adjustment.
		/// </summary>
		protected override void OnPropertyChanged( PropertyChangedEventArgs e )
			{
			base.OnPropertyChanged( e );

			// Keeps DaData no later than AData by moving the other end. For example, with AData on
			// day 5, setting DaData to day 10 moves AData to day 10. The nested AData change then
			// finds the range ordered and stops.
			if( e.PropertyName == "DaData" )
				{
				if( this.DaData > this.AData )
					this.AData = this.DaData;
				}
			else if( e.PropertyName == "AData" )
				{
				if( this.AData < this.DaData )
					this.DaData = this.AData;
				}

			// Runs for every property change, including changes made by the handlers themselves.
			this.UpdateDependencyProperties( e.PropertyName );
			}

		/// <summary>
		/// Dispatches on the property name string, so the names must match the inherited property
		/// names exactly.
		/// </summary>
		void UpdateDependencyProperties( string propertyName )
			{
			// Loads the customer for the new key and resets the loaded destination to Empty.
			if( propertyName == "AnagKey" )
				{
				this.Anag = new BriraRa.Repositories.AnagRepository( App.Current.One ).Read( this.AnagKey );
				this.AnagDest = BriraRa.Entities.AnagDest.Empty;
				NotifyPropertyChanged( () => this.FormattedDescription );
				NotifyPropertyChanged( () => this.HasFormattedDescription );
				NotifyPropertyChanged( () => this.IsResetAnagKeyVisible );
				NotifyPropertyChanged( () => this.IsResetAnagDestKeyVisible );
				}
			else if( propertyName == "AnagDestKey" )
				{
				this.AnagDest = new BriraRa.Repositories.AnagDestRepository( App.Current.One ).Read( this.AnagDestKey );
				NotifyPropertyChanged( () => this.FormattedDescription );
				NotifyPropertyChanged( () => this.HasFormattedDescription );
				NotifyPropertyChanged( () => this.IsResetAnagDestKeyVisible );
				}
			else if( propertyName == "ArticoloKey" )
				{
				// The Articolo reload must come before UpdateFormattedDes, which reads the code
				// from the loaded entity and not from ArticoloKey.
				this.Articolo = new BriraRa.Repositories.ArticoliRepository( App.Current.One ).Read( this.ArticoloKey );
				UpdateFormattedDes();
				NotifyPropertyChanged( () => IsResetArticoloKeyVisible );
				NotifyPropertyChanged( () => this.DesArt );
				}
			else if( propertyName == "Anno" || propertyName == "Serie" || propertyName == "Nr" )
				{
				UpdateFormattedDes();
				}
			else if( propertyName == "Sospesi" )
				{
				// Keeps the state picker showing "Sospesi" when Sospesi is set to true from
				// outside the picker.
				UpdateSelectedDocumentState();
				NotifyPropertyChanged( () => Title );
				}
			else if( propertyName == "Evasi" )
				{
				NotifyPropertyChanged( () => Title );
				}
			else if( propertyName == "Tipo" )
				{
				// Syncs the picker when Tipo is set directly. If no item has that id, the previous
				// selection stays.
				if( !Object.Equals( SelectedDocumentType?.Id, Tipo ) )
					{
					foreach( var item in DocumentTypes )
						{
						if( Object.Equals( item?.Id, Tipo ) )
							{
							SelectedDocumentType = item;
							break;
							}
						}
					}

				// For types "A" and "B" the fulfilment filter is cleared to null, which also
				// triggers the Evasi branch and refreshes Title.
				if( !this.IsDocEvadibile )
					this.Evasi = null;

				NotifyPropertyChanged( () => this.IsDocEvadibile );
				NotifyPropertyChanged( () => this.LabelTotCol1 );
				NotifyPropertyChanged( () => this.LabelTotCol2 );
				}
			}

		/// <summary>
		/// Acts only when Sospesi is true. Setting it to false leaves the picker as it is.
		/// </summary>
		void UpdateSelectedDocumentState()
			{
			if( Sospesi )
				{
				var selectedItem = DocumentStates.Where( item => (String) item.Id == "S" ).FirstOrDefault();
				if( selectedItem != null )
					SelectedDocumentState = selectedItem;
				}
			}

		/// <summary>
		/// Builds the description text. With Anno 5, Nr 12 and Serie "A" the text is "Documenti:
		/// Anno: 5 Nr: 12/A". With only Serie "A" it is "Documenti: Serie: A". An article code set
		/// adds a second span "Articolo: code".
		/// </summary>
		void UpdateFormattedDes()
			{
			this.spans = new List<Xamarin.Forms.Span>();
			var sb = new StringBuilder();

			if( this.Anno != 0 )
				sb.AppendFormat( "Anno: {0} ", this.Anno );

			if( this.Nr != 0 )
				sb.AppendFormat( "Nr: {0}", this.Nr );

			// The "/" joins the series to the number only when both Anno and Nr are set; otherwise
			// the series gets its own label.
			if( !String.IsNullOrEmpty( this.Serie ) )
				{
				if( this.Anno != 0 && this.Nr != 0 )
					sb.Append( "/" );
				else
					sb.Append( "Serie: " );
				sb.AppendFormat( "{0}", this.Serie );
				}
			if( sb.Length > 0 )
				this.spans.Add( new Xamarin.Forms.Span() { Text = "Documenti: " + sb.ToString() } );

			if( !String.IsNullOrEmpty( this.articolo.Key.Cod ) )
				this.spans.Add( new Xamarin.Forms.Span() { Text = String.Format( "Articolo: {0}", this.articolo.Key.Cod ) } );

			NotifyPropertyChanged( () => this.FormattedDescription );
			NotifyPropertyChanged( () => this.HasFormattedDescription );
			}
		}
	}
