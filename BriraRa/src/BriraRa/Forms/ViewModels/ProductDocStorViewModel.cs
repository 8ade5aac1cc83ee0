/*
 * Loads the stored document lines of one article and exposes them as DocStorViewModel items. When
 * ShowVen is set it loads sales lines, optionally limited to the customer in Anag; otherwise it
 * loads purchase lines. Articolo is set only through ArticoloViewModel. Anag, ShowVen and
 * PlusClickedCommand should be set before Read, because the loading reads them. Read cancels any
 * earlier read still running, so a superseded read ends without touching Items.
 */
using One.Forms.Commands;
using One.ViewModels;
using BriraRa.Entities;
using BriraRa.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Collections;
using System.Windows.Input;

using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
	{
	public class ProductDocStorViewModel : One.ViewModels.ViewModel
		{
		#region private attributes
		private Anag anag;
		private Articolo articolo;
		private ArticoloViewModel articoloViewModel;
		private ICommand plusClickedCommand;
		private ObservableCollection<DocStorViewModel> items;
		private bool showVen;

		private bool isEmpty;
		private ICommand showDocColCommand;
		private CancellationTokenSource cancellationTokenSource = null;
		#endregion private attributes

		#region constructors
		public ProductDocStorViewModel( INavigation navigation )
			{
			// Opens a popup for the chosen non-null document entity, using its key and a new
			// DocStorPageViewModel. Errors are reported through Services.Messages so they do not
			// escape the async lambda.
			this.showDocColCommand = new One.Forms.Commands.ViewModelCommandProxy( this, new One.Forms.Commands.DelegateCommand<DocStorEntity>( async ( command, arg ) =>
			{
			try
				{
				if( arg != null )
					{
					DocStorPopupPage popup = new DocStorPopupPage( new DocStorPageViewModel(), arg.Key );

					await navigation.PushPopupAsync( popup );
					}
				}
			catch( Exception exc )
				{
				Services.Messages.Error( this, new One.Core.ErrorMessage( exc ) );
				}
			} ) );
			}
		#endregion constructors

		#region public properties
		public Anag Anag
			{
			get
				{
				return this.anag;
				}
			set
				{
				SetAndNotifyIfChanged( ref this.anag, value );
				}
			}

		public Articolo Articolo
			{
			get
				{
				return this.articolo;
				}
			private set
				{
				SetAndNotifyIfChanged( ref this.articolo, value );
				}
			}

		public ArticoloViewModel ArticoloViewModel
			{
			get
				{
				return this.articoloViewModel;
				}
			set
				{
				// A null view model sets Articolo to null.
				if( SetAndNotifyIfChanged( ref this.articoloViewModel, value ) )
					{
					this.Articolo = this.articoloViewModel?.Articolo;
					}
				}
			}

		public ICommand PlusClickedCommand
			{
			get
				{
				return this.plusClickedCommand;
				}
			set
				{
				SetAndNotifyIfChanged( ref this.plusClickedCommand, value );
				}
			}

		public bool ShowVen
			{
			get
				{
				return this.showVen;
				}
			set
				{
				SetAndNotifyIfChanged( ref this.showVen, value );
				}
			}

		public bool IsEmpty
			{
			get
				{
				return this.isEmpty;
				}
			private set
				{
				if( SetAndNotifyIfChanged( ref this.isEmpty, value ) )
					{
					NotifyPropertyChanged( () => this.IsNotEmpty );
					}
				}
			}

		public bool IsNotEmpty
			{
			get
				{
				return !this.isEmpty;
				}
			}

		public ObservableCollection<DocStorViewModel> Items
			{
			get
				{
				return this.items;
				}
			private set
				{
				// IsEmpty is recomputed only when the collection reference changes; a null
				// collection counts as empty.
				if( SetAndNotifyIfChanged( ref this.items, value ) )
					{
					this.IsEmpty = this.items == null || this.items.Count == 0;
					}
				}
			}

		public bool VisImp
			{
			get
				{
				return App.Current.Options.VisImp;
				}
			}

		#endregion public properties


		#region public methods
		public async Task Read()
			{
			try
				{
				// Cancels and drops the token source of an earlier read, whose own checks then
				// throw OperationCanceledException.
				if( this.cancellationTokenSource != null )
					{
					this.cancellationTokenSource.Cancel();
					this.cancellationTokenSource.Dispose();
					this.cancellationTokenSource = null;
					}

				ObservableCollection<DocStorViewModel> items = null;

				// With no article, or one that does not exist, items stays null. Items then
				// becomes null and IsEmpty becomes true.
				if( this.Articolo != null && this.Articolo.Exists )
					{
					using( this.BeginOperation() )
						{
						this.cancellationTokenSource = new CancellationTokenSource();
						CancellationToken cancel = this.cancellationTokenSource.Token;
						await Task.Run( () =>
						{
							IEnumerable<DocStor> docStorColl = null;
							// Waits half a second on an event that is never set, acting as a
							// delay. A read superseded during the wait stops at the next check,
							// before any query runs.
							using( ManualResetEventSlim mres = new ManualResetEventSlim() )
								mres.Wait( TimeSpan.FromSeconds( 0.5 ) );

							cancel.ThrowIfCancellationRequested();

							// Reads the fields when the task runs, not when Read was called.
							// GetAllVen receives null as the customer key when Anag is null.
							if( this.articolo != null )
							{
								if( this.showVen )
									docStorColl = new DocStorRepository( App.Current.One ).GetAllVen( this.articolo.Key, this.anag?.Key );
								else
									docStorColl = new DocStorRepository( App.Current.One ).GetAllAcq( this.articolo.Key );
							}

							cancel.ThrowIfCancellationRequested();

							items = CreateCollection( docStorColl, cancel );
						}, cancel );

						// Checks this read's own token after the await. A read cancelled during
						// loading therefore never assigns Items or the shared token source.
						cancel.ThrowIfCancellationRequested();
						this.cancellationTokenSource.Dispose();
						this.cancellationTokenSource = null;
						}
					}
				this.Items = items;
				}
			catch( AggregateException )
				{
				//empty
				}
			catch( OperationCanceledException )
				{
				//empty
				}
			}
		#endregion public methods

		#region private methods
		/// <summary>
		/// Each entity shares the same article view model and plus command. The popup command is
		/// attached only to sales lines.
		/// </summary>
		private ObservableCollection<DocStorViewModel> CreateCollection( IEnumerable<DocStorEntity> items, CancellationToken cancel )
			{
			ObservableCollection<DocStorViewModel> result = new ObservableCollection<DocStorViewModel>();

			if( items != null )
				{
				foreach( DocStorEntity docStorEntity in items )
					{
					DocStorViewModel docStorViewModel = new DocStorViewModel
						(
							docStorEntity,
							this.articoloViewModel,
							this.plusClickedCommand
						);
					if( this.showVen )
						docStorViewModel.ShowDocColCommand = this.showDocColCommand;
					result.Add( docStorViewModel );
					}
				}

			return result;
			}
		#endregion private methods
		}
	}
