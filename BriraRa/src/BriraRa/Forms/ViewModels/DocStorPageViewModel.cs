/*
 * Lists stored documents linked to an order row as row view models, either fetched from the sync
 * server or read from the local database. RefreshCommand asks the server for the row's documents,
 * keeps only the BV, FV and FD types, and turns a failed call into the empty state. ReadDocCol
 * reads the local repository by document key on a background thread. Assigning Items recomputes
 * IsEmpty, which in turn notifies IsNotEmpty.
 */
using Newtonsoft.Json;
using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Sync;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using LorleTec.Sync.Common;
using LorleTec.Sync.One;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
	public class DocStorPageViewModel : One.ViewModels.ViewModel
	{
		private ObservableCollection<DocStorViewModel> items;
		private bool isEmpty;
		private DocRigEntity rig;

		/// <summary>
		/// Without a row the refresh command cannot run, because IsButtonRefreshVisible requires
		/// one.
		/// </summary>
		public DocStorPageViewModel() : this(null)
		{ }

		public DocStorPageViewModel(DocRigEntity rig)
		{
			this.rig = rig;

			RefreshCommand = new AsyncDelegateCommand<object>(
				async (command, args) =>
				{
					using (BeginOperation())
					{
						// The empty state is cleared before the call, so it shows again only on
						// failure or an empty result.
						IsEmpty = false;

						try
						{
							// The client is built from the current profile, device and default
							// connection each time the command runs.
							var client = new SyncBriraRaClient(new SyncOptions(
								Application.Current.One,
								"mobile",
								Application.Current.SubscriberPartId,
								Application.Current.CurrentProfile.CodAge,
								Application.Current.CurrentProfile.PublicationName,
								Application.Current.Config.DeviceId.ToString("N"),
								Application.Current.CurrentProfile.CodAz,
								Application.Current.DevicePreferences.SubscriberSchemaVer,
								new LorleTec.Sync.One.PublicationMetadata())
							{
								ServerAddress = Application.Current.DefaultConnection.Url,
								Credentials = SyncBriraRaCredentials.Create()
							});

							var items = await client.SendGetDocStorByRigCol(rig.Key.Az, rig.Key.Tipo, rig.Key.Anno, rig.Key.Serie, rig.Key.Nr, rig.Key.Riga);
							if (items != null)
								Items = CreateCollection(items.Where(item => string.Compare(item.DocTipo, "BV", true) == 0 || string.Compare(item.DocTipo, "FV", true) == 0 || string.Compare(item.DocTipo, "FD", true) == 0));
						}
						catch
						{
							// Any failure leaves the previous Items in place and shows the empty
							// state.
							IsEmpty = true;
						}
					}
				}, runningMessage: null, canExecuteFunc: args => IsButtonRefreshVisible);
		}

		public async Task ReadDocCol(DocStorKey key)
		{
			using (BeginOperation())
			{
				Items = await Task.Run(() =>
				{
					var items = new ObservableCollection<DocStorViewModel>();
					// Cancellation and aggregate errors give an empty collection, so the page
					// shows as empty; other exceptions reach the caller.
					try
					{
						var repository = new DocStorRepository(Application.Current.One);
						items = this.CreateCollection(repository.GetAllDocCol(key));
					}
					catch (OperationCanceledException)
					{ }
					catch (AggregateException)
					{ }
					
					return items;
				});
			}
		}

		private ObservableCollection<DocStorViewModel> CreateCollection(IEnumerable<DocStor> items)
		{
			var coll = new ObservableCollection<DocStorViewModel>();
			foreach (var item in items)
			{
				var row = new DocStorViewModel(item);
				coll.Add(row);
			}
			return coll;
		}

		public ICommand RefreshCommand { get; private set; }

		public ObservableCollection<DocStorViewModel> Items
		{
			get { return this.items; }
			set
			{
				// IsEmpty is recomputed only when a different collection instance is assigned.
				if (this.SetAndNotifyIfChanged(ref this.items, value))
					IsEmpty = items.Count <= 0;
			}
		}

		public bool IsEmpty
		{
			get { return this.isEmpty; }
			private set
			{
				if (this.SetAndNotifyIfChanged(ref this.isEmpty, value))
					NotifyPropertyChanged(() => IsNotEmpty);
			}
		}

		public bool IsNotEmpty
		{
			get { return !IsEmpty; }
		}

		public bool IsButtonRefreshVisible
		{
			get { return rig != null && Application.Current.DefaultConnection != null; }
		}
	}
}
