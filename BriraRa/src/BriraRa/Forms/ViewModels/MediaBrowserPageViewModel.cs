/*
 * Lists the files attached to an article as selectable items, with the first file selected.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using One.ViewModels;
using BriraRa.Entities;
using One.Forms.ViewModels;

namespace BriraRa.Forms.ViewModels
	{
	internal class MediaBrowserPageViewModel : One.ViewModels.ViewModel
		{
		public Articolo Articolo { get; private set; }

		public ObservableCollection<FileRigViewModel> FilesRig { get; private set; }

		public MediaBrowserPageViewModel( Articolo articolo )
			{
			this.Articolo = articolo;
			var filesRig = new ObservableCollection<FileRigViewModel>();

			int i = 0;
			foreach ( FileRig fileRig in articolo.FilesRig )
				{
				// The counter marks only the first file as selected. An article with no files
				// gives an empty collection.
				filesRig.Add( new FileRigViewModel( articolo, fileRig ) { IsSelected = i == 0 } );
				i++;
				}

			FilesRig = filesRig;
			}
		}
	}
