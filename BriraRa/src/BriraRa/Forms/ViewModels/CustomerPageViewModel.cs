/*
 * Drives the customer edit page by working on a field-by-field copy of the customer record, so
 * edits stay separate from the baseline until SaveAnag or WriteAnag makes them the new baseline
 * and RestoreAnag can throw them away. The map position and the record's Lat/Long are kept in step
 * both ways: coordinate changes on the record rebuild Position, and a new Position writes its
 * location back into the record. Commands open modal search pages that set the payment and channel
 * codes on the working copy. The shipping-address count is queried lazily and recreated on each
 * refresh.
 */
using One.Forms.Commands;
using One.Forms.Services;
using One.Forms.ViewModels;
using BriraRa.Entities;
using BriraRa.Forms.Platform;
using BriraRa.Forms.Views;
using BriraRa.Repositories;
using Plugin.Clipboard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LorleTec.Foundations;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace BriraRa.Forms.ViewModels
{
	public class CustomerPageViewModel : CustomerViewModel
	{
		/// <summary>
		/// Baseline record; it is only ever read by copying, and is replaced by a fresh copy on
		/// save.
		/// </summary>
		private Anag originalAnag;
		/// <summary>
		/// Working copy bound to the page; it is swapped for a new instance on each restore.
		/// </summary>
		private BriraRa.Entities.Anag anag;
		/// <summary>
		/// Holds a deferred count query, so the repository is hit on the first read of
		/// CountShippingAddreses after each refresh, not on construction.
		/// </summary>
		private Lazy<int> countShippingAddreses;

		public event EventHandler<BriraRa.Entities.Anag> Saved;

		public CustomerPageViewModel(INavigation navigation, Anag anag) : base(navigation)
		{
			this.originalAnag = anag;

			RestoreAnag();

			Anag.PropertyChanged += Anag_PropertyChanged;	
			// Uses the coordinates of the passed-in record; setting Position runs
			// OnPropertyChanged below, which also fills IsPositionAvailable.
			Position = NavigationService.GetPosition(anag?.Lat, anag?.Long);
			PositionSetted += CustomerPageViewModel_PositionSetted;

			ShowCel = Anag.Exists && !string.IsNullOrWhiteSpace(Anag.Cel);
			ShowTel = Anag.Exists && !string.IsNullOrWhiteSpace(Anag.Tel);
			ShowBrowser = Anag.Exists && !string.IsNullOrWhiteSpace(Anag.WebSite);

			// Editing the payment code depends on the current agent's privilege; any nonzero
			// PrivPag allows it, and this flag also gates ChangeCodPagCommand.
			IsCodPagEditable = Application.Current.CurrentProfile.TbAgente.PrivPag != 0;

			ChangeCodPagCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(
				async (command, commandArgs) =>
				{
					var entities = new TbPagaRepository(Application.Current.One).GetAll();
					var viewModel = new SearchListViewModel(
						new Command<SearchCommandArgs>(
							args => {
								// An empty search lists every payment term; otherwise it keeps
								// terms whose Des contains the text, which string.Contains matches
								// case-sensitively.
								if (string.IsNullOrEmpty(args.SearchText))
									args.Results = new TbPagaRepository(Application.Current.One).GetAll();
								else
									args.Results = new TbPagaRepository(Application.Current.One).Query()
										.Where(item => item.Des.Contains(args.SearchText)).ToArray();
							}),
						new Command<SearchListViewModel>(viewModel => {
							// Only the code is stored on the working copy; the selected entity
							// itself is not kept.
							Anag.CodPag = ((BriraRa.Entities.TbPaga)viewModel.SelectedItem).Key.Cod;
						}), 
						new Binding(nameof(TbPaga.Des)), entities, Anag.TbPaga)
					{
						Title = "Cerca",
						DetailBinding = new Binding(nameof(TbPaga.Sco)) { StringFormat = "{0}%" },
						EmptyItem = new TbPaga() { Des = "nessuno" }
					};
					var view = new SearchEntityPage(viewModel);
					view.Cancelled += (object s, EventArgs a) =>
					{ };
					var page = new NavigationPage(view);
					// On Windows the modal bar gets white text on a fixed blue background; other
					// platforms keep the default colours.
					if (Application.Current.IsWindows)
					{
						page.BarTextColor = Color.White;
						page.BarBackgroundColor = Color.FromRgb(0x00, 0x78, 0xD7);
					}
					await this.navigation.PushModalAsync(page);
				}, null, args => IsCodPagEditable));

			// Same search flow as for payment terms, over CanComm, and it can run only while
			// IsEditableOnCreate holds.
			ChangeCodCanCommCommand = new ViewModelCommandProxy(this, new DelegateCommand<object>(
				async (command, commandArgs) =>
				{
					var entities = new CanCommRepository(Application.Current.One).GetAll();
					var viewModel = new SearchListViewModel(
						new Command<SearchCommandArgs>(
							args => {
								if (string.IsNullOrEmpty(args.SearchText))
									args.Results = new CanCommRepository(Application.Current.One).GetAll();
								else
									args.Results = new CanCommRepository(Application.Current.One).Query()
										.Where(item => item.Des.Contains(args.SearchText)).ToArray();
							}),
						new Command<SearchListViewModel>(viewModel => {
							Anag.CodCanComm = ((BriraRa.Entities.CanComm)viewModel.SelectedItem).Key.Cod;
						}),
						new Binding(nameof(CanComm.Des)), entities, Anag.CanComm)
					{
						Title = "Cerca",
						EmptyItem = new BriraRa.Entities.CanComm() { Des = "Predefinito" }
					};
					var view = new SearchEntityPage(viewModel);
					view.Cancelled += (object s, EventArgs a) =>
					{ };
					var page = new NavigationPage(view);
					if (Application.Current.IsWindows)
					{
						page.BarTextColor = Color.White;
						page.BarBackgroundColor = Color.FromRgb(0x00, 0x78, 0xD7);
					}
					await this.navigation.PushModalAsync(page);
				}, null, args => IsEditableOnCreate));

			LoadAnagCommand = new ViewModelCommandProxy(this, new DelegateCommand<string>(
				async (command, mobileNumber) =>
				{
					// The permission is checked only while the stored flag is false, so once it
					// reads true no further checks are made.
					if (!IsPhoneCallPermissionSet)
						IsPhoneCallPermissionSet = await RuntimePermissions.CheckPermission<Permissions.Phone>();
				}));

			StatisticPageViewModel = new StatisticPageViewModel(navigation, anag);

			RefreshShippingAddresses();
		}

		public StatisticPageViewModel StatisticPageViewModel { get; private set; }

		/// <summary>
		/// Only latitude or longitude changes rebuild Position; other record changes leave the map
		/// alone.
		/// </summary>
		private void Anag_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Anag.Lat) 
				|| e.PropertyName == nameof(Anag.Long))
			{
				Position = NavigationService.GetPosition(Anag.Lat, Anag.Long);
			}
		}

		public override string Description
		{
			// Falls back to "Cliente" both when there is no record and when RagSoc is null.
			get { return anag?.RagSoc ?? "Cliente"; }
		}

		public BriraRa.Entities.Anag Anag
		{
			get { return this.anag; }
			set { this.SetAndNotifyIfChanged(ref this.anag, value); }
		}

		public void RestoreAnag()
		{
			// Detaches from the old copy first, so a discarded copy no longer moves the map.
			if (Anag != null)
				Anag.PropertyChanged -= Anag_PropertyChanged;

			var anag = new Anag();
			// Copies into a new instance so later edits to the working copy cannot reach the
			// baseline; assigning Anag then raises the change that recomputes Position.
			originalAnag.CopyTo(anag, One.Core.Data.CopyMode.Field);
			Anag = anag;

			if (Anag != null)
				Anag.PropertyChanged += Anag_PropertyChanged;
		}

		public void SaveAnag()
		{
			// The new baseline is a separate copy, while Saved hands subscribers the live working
			// instance.
			var anag = new Anag();
			Anag.CopyTo(anag, One.Core.Data.CopyMode.Field);
			originalAnag = anag;

			this.Saved?.Invoke(this, Anag);
		}

		/// <summary>
		/// Writes Anag, updating or creating the record, and makes it the new baseline.
		/// </summary>
		public void WriteAnag()
		{
			if (Anag.Exists)
				new AnagRepository(Application.Current.One).Update(Anag);
			else
				new AnagRepository(Application.Current.One).Create(Anag);
			SaveAnag();
		}

		public void RefreshShippingAddresses()
		{
			countShippingAddreses = null;
			// The lambda reads the anag field when Value is first read, not at refresh time.
			this.countShippingAddreses = new Lazy<int>(() => new AnagDestRepository(Application.Current.One).Count(anag));
			// Both properties are announced so bindings re-read them and trigger the new lazy
			// query.
			NotifyPropertyChanged(() => CountShippingAddreses);
			NotifyPropertyChanged(() => LabelShippingAddress);
		}

		public int CountShippingAddreses
		{
			get { return this.countShippingAddreses.Value;	}
		}

		public string LabelShippingAddress
		{
			get
			{
				// For example, a count of 3 gives "Sono presenti 3 destinazioni merce"; zero gives
				// the fixed "none" text.
				if (CountShippingAddreses != 0)
					return $"Sono presenti {CountShippingAddreses} destinazioni merce";
				else
					return "Nessuna destinazione merce";
			}
		}

		protected override void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
			if (e.PropertyName == nameof(Position))
			{
				// Turns the position back into a location; when both it and the record exist, the
				// coordinates are copied into the record.
				var location = NavigationService.GetLocation(Position);
				if (Anag != null && location != null)
				{
					Anag.Lat = location.Latitude;
					Anag.Long = location.Longitude;
				}
				IsPositionAvailable = (Anag?.Exists ?? false) && !string.IsNullOrEmpty(Position);
			}
			else if (e.PropertyName == nameof(Anag))
				Position = NavigationService.GetPosition(Anag?.Lat, Anag?.Long);
		}

		private void CustomerPageViewModel_PositionSetted(object sender, Location e)
		{
			// A picked location changes the record only when IsFullyEditable is false, and in that
			// case it is stored in the database at once.
			if (!IsFullyEditable)
			{
				Anag.Lat = e.Latitude;
				Anag.Long = e.Longitude;

				if (!IsFullyEditable)
				{
					// The record written is the new baseline, so a later RestoreAnag does not
					// bring back the old position.
					WriteAnag();
				}
			}
		}

		public ICommand LoadAnagCommand { get; private set; }
		public ICommand ChangeCodPagCommand { get; private set; }
		public ICommand ChangeCodCanCommCommand { get; private set; }
	}
}
