/*
 * Wraps one file attached to an article for a selectable list, with a short display name taken
 * from the file's URL.
 */
using System;
using System.IO;
using BriraRa.Entities;
using LorleTec.Foundations;

namespace BriraRa.Forms.ViewModels
	{
	public class FileRigViewModel : ObservableObject
		{
		public Articolo Articolo { get; private set; }
		public FileRig FileRig { get; private set; }
		public String Des { get; private set; }

		bool isSelected;

		public bool IsSelected
			{
			get
				{
				return isSelected;
				}

			set
				{
				SetAndNotifyIfChanged<bool>( ref isSelected, value );
				}
			}

		public FileRigViewModel( Articolo articolo, FileRig fileRig )
			{
			this.Articolo = articolo;
			this.FileRig = fileRig;
			this.Des = CreateDes( fileRig.Url );
			}

		/// <summary>
		/// Takes the last segment after the platform separator and strips the extension. It then
		/// splits again on backslash and strips again. On a '/' platform, "img\foto.png" becomes
		/// "img\foto" and then "foto". A null or empty url gives "".
		/// </summary>
		String CreateDes( String url )
			{
			String result = "";
			if( !String.IsNullOrEmpty( url ) )
				{
				var parts = url.Split( Path.DirectorySeparatorChar );
				if( parts.Length > 0 )
					{
					result = Path.GetFileNameWithoutExtension( parts[parts.Length -1] );
					parts = (result ?? "").Split( '\\' );
					if( parts.Length > 0 )
						{
						result = Path.GetFileNameWithoutExtension( parts[parts.Length - 1] );
						}
					}
				}
			return result;
			}
		}
		
	}
