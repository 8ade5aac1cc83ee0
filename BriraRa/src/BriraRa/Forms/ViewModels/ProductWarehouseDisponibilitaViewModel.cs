/*
 * Shows an article's stock per warehouse, with column totals. Rows come first from the local
 * ProgrSta repository and then, on RefreshCommand, from a sync server call. Both sources pass
 * through CreateItems, which filters rows by an optional anagrafica type and code and puts the
 * agent's and head-office warehouses on top. It also recomputes the five totals and can append
 * empty rows. A failed refresh only sets IsEmpty and keeps the earlier items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using One;
using One.ViewModels;
using One.Forms.Commands;
using One.Common.Data;
using One.Core.Data;
using One.Forms.Services;
using BriraRa.Entities;
using BriraRa.Repositories;
using BriraRa.Sync;

namespace BriraRa.Forms.ViewModels
{
	public class ProductWarehouseDisponibilitaViewModel : ViewModel
	{
		/// <summary>
		/// Sums set by CreateItems over the rows it keeps; the empty rows are appended after
		/// summing, so they never count.
		/// </summary>
		decimal totalEsis;
		decimal totalDispEffettiva;
		decimal totalDisponibilita;
		decimal totalTotOrdVen;
		decimal totalTotOrdAcq;
		ObservableCollection<ProgrSta> items;
		/// <summary>
		/// Optional anagrafica filter. A null type with code 0 keeps only warehouses whose AnaCod
		/// is 0 and skips the empty-row step.
		/// </summary>
		string anaTipo;
		int anaCod;
		private List<TbMag> tbMags;
		private Articolo articolo;

		public decimal TotalEsis
		{
			get { return this.totalEsis; }
			set { this.SetAndNotifyIfChanged(ref this.totalEsis, value); }
		}

		public decimal TotalDispEffettiva
		{
			get { return this.totalDispEffettiva; }
			set { this.SetAndNotifyIfChanged(ref this.totalDispEffettiva, value); }
		}

		public decimal TotalDisponibilita
		{
			get { return this.totalDisponibilita; }
			set { this.SetAndNotifyIfChanged(ref this.totalDisponibilita, value); }
		}
		public decimal TotalTotOrdVen
		{
			get { return this.totalTotOrdVen; }
			set { this.SetAndNotifyIfChanged(ref this.totalTotOrdVen, value); }
		}
		public decimal TotalTotOrdAcq
		{
			get { return this.totalTotOrdAcq; }
			set { this.SetAndNotifyIfChanged(ref this.totalTotOrdAcq, value); }
		}

		public ObservableCollection<ProgrSta> Items
		{
			get { return this.items; }
			set { this.SetAndNotifyIfChanged(ref this.items, value); }
		}

		public string DesArt { get; private set; }
		public bool VisImp { get { return (App.Current.Options.VisImp); } }

		public ProductWarehouseDisponibilitaViewModel(Articolo articolo, string anaTipo = null, int anaCod = 0)
		{
			this.anaTipo = anaTipo;
			this.anaCod = anaCod;
			this.articolo = articolo;
			this.DesArt = string.Format("{0}", articolo.Des);
			this.tbMags = new TbMagRepository(App.Current.One).GetAll().ToList();

			this.RefreshCommand = new AsyncDelegateCommand<object>(async (command, args) =>
			{
				using (this.BeginOperation())
				{
					// Cleared before each attempt so that an earlier failure does not remain after
					// a successful retry.
					this.IsEmpty = false;
					try
					{
						var client = new SyncBriraRaClient(new SyncOptions(Application.Current.One, "mobile", Application.Current.SubscriberPartId, Application.Current.CurrentProfile.CodAge, Application.Current.CurrentProfile.PublicationName, Application.Current.Config.DeviceId.ToString("N"), Application.Current.CurrentProfile.CodAz, Application.Current.DevicePreferences.SubscriberSchemaVer, new LorleTec.Sync.One.PublicationMetadata())
						{
							ServerAddress = Application.Current.DefaultConnection.Url,
							Credentials = SyncBriraRaCredentials.Create()
						});

						var progStaNew = await client.SendGetProgrStaByCodArt(articolo.Key.Az, articolo.Key.Cod);
						// A null reply leaves the current Items and totals as they were.
						if (progStaNew != null)
							this.Items = this.CreateItems(progStaNew);
					}
					catch
					{
						// Any exception from building the client, the call or CreateItems lands
						// here; Items keep their last contents.
						this.IsEmpty = true;
					}
				}
			}, null, args => this.IsButtonRefreshVisible);

			// The first rows come from local data, so the page has content before any refresh.
			this.Items = this.CreateItems(new ProgrStaRepository(Application.Current.One).GetAllByMagDisp(articolo.Key));
		}

		/// <summary>
		/// Example: with agent warehouse A, head office S and others X and Y arriving as X, S, A,
		/// Y, X is appended and S is inserted at 0. A is then inserted at 0, pushing S to 1, and Y
		/// is appended, giving A, S, X, Y.
		/// </summary>
		ObservableCollection<ProgrSta> CreateItems(IEnumerable<ProgrSta> data)
		{
			var items = new ObservableCollection<ProgrSta>();

			bool insertFirst = false;
			decimal esis = 0;
			decimal dispEffettiva = 0;
			decimal disponibilita = 0;
			decimal totOrdVen = 0;
			decimal totOrdAcq = 0;
			foreach (var item in data)
			{
				// Warehouses with AnaCod 0 always pass. Others pass only when the type
				// (case-insensitive, null read as empty) and the code both equal the filter.
				if (item.TbMag.AnaCod != 0)
						if (String.Compare(item.TbMag?.AnaTipo ?? "", anaTipo ?? "",true) != 0 || item.TbMag.AnaCod != anaCod)
						continue;

				if (item.Key.CodMag == Application.Current.CurrentProfile.TbAgente.CodMag)
				{
					// When the agent's warehouse is the head office itself, its ordered quantities
					// are kept.
					if (item.Key.CodMag != Application.Current.Options.CodMagSede)
					{
						// per il magazzino dell'agente non sede non faccio vedere l'ordinato perchè immediatamente scaricato sotto il magazzino sede
						item.TotOrdVen = 0;
						item.TotOrdAcq = 0;
					}
					items.Insert(0, item);
					insertFirst = true;
				}
				else if (item.Key.CodMag == Application.Current.Options.CodMagSede)
				{
					if (insertFirst)
						items.Insert(1, item);
					else
						items.Insert(0, item);
				}
				else
				{
					if (item.Key.CodMag != Application.Current.Options.CodMagSede)
					{
						// per il magazzino dell'agente non sede non faccio vedere l'ordinato perchè immediatamente scaricato sotto il magazzino sede
						item.TotOrdVen = 0;
						item.TotOrdAcq = 0;
					}
					items.Add(item);
				}
				// Summed after any zeroing above, so zeroed ordered quantities add nothing to the
				// totals.
				esis += item.Esis;
				dispEffettiva += item.DispEffettiva;
				disponibilita += item.Disponibilita;
				totOrdVen += item.TotOrdVen;
				totOrdAcq += item.TotOrdAcq;
			}
			this.TotalEsis = esis;
			this.TotalDispEffettiva = dispEffettiva;
			this.TotalDisponibilita = disponibilita;
			this.TotalTotOrdVen = totOrdVen;
			this.TotalTotOrdAcq = totOrdAcq;

			// mostra tutti i magazzini relativi all'anagrafica associata al magazzino dell'agente anche se nessun risultato li tocca
			if ((anaTipo ?? "") != "" && anaCod != 0)
				foreach (var anagMag in this.tbMags.Where(tbMag=>String.Compare(tbMag?.AnaTipo ?? "", anaTipo ?? "", true) == 0 && tbMag.AnaCod == anaCod).ToList())
				{
					if (!items.Any(result => result.TbMag.Key.Az == anagMag.Key.Az && result.TbMag.Key.Cod == anagMag.Key.Cod))
					{
						var progSta = new ProgrSta(new ProgrStaKey(anagMag.Key.Az, anagMag.Key.Cod, articolo.Key.Cod));
						progSta.BindTo(App.Current.One);
						items.Add(progSta);
					}
				}

			return items;
		}

		bool isEmpty;
		public bool IsEmpty
		{
			get { return this.isEmpty; }
			private set
			{
				// IsNotEmpty is derived, so it is notified only when IsEmpty actually changes.
				if (this.SetAndNotifyIfChanged(ref this.isEmpty, value))
					this.NotifyPropertyChanged(() => this.IsNotEmpty);
			}
		}
		public bool IsNotEmpty { get { return !this.IsEmpty; } }
		public ICommand RefreshCommand { get; private set; }

		public bool IsButtonRefreshVisible
		{
			get
			{
				return (Application.Current.DefaultConnection != null);
			}
		}
	}
}
