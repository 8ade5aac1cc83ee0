/*
 * Base view model for customer screens. The constructor builds five commands that act on the
 * fields declared below: web, mail and call take a string parameter, while map and GPS capture
 * read the shared position field. GPS capture goes through SetGpsPosition, which writes Position,
 * toggles CanSave/CanCancel and raises PositionSetted for subclasses. Every command reports its
 * exceptions through Application.Current.Messages.Error instead of letting them escape.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using One;
using One.Forms.Commands;
using One.Forms.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using BriraRa.Forms.Controls;

namespace BriraRa.Forms.ViewModels
{
	/// <summary>
	/// Base for customer screens: contact actions (web, mail, call, map) and GPS position capture.
	/// </summary>
	public abstract class CustomerViewModel : One.ViewModels.ViewModel
	{
        protected bool showCel = false;
        protected bool showTel = false;
        protected bool showBrowser = false;
        protected bool isPositionAvailable;
        protected bool isPhoneCallPermissionSet;
		protected INavigation navigation;

		public abstract string Description { get; }

        /// <summary>
        /// Read from the application on every get; no change notification is raised for it here.
        /// </summary>
        public bool CanEditCustomers { get { return (Application.Current.CanEditCustomers); } }

		/// <summary>
		/// Starts true and has a private setter, so only SetGpsPosition switches it off and back
		/// on.
		/// </summary>
		private bool canSave = true;
		public bool CanSave
		{
			get { return this.canSave; }
			private set { this.SetAndNotifyIfChanged(ref this.canSave, value); }
		}

		private bool canCancel = true;
		public bool CanCancel
		{
			get { return this.canCancel; }
			private set { this.SetAndNotifyIfChanged(ref this.canCancel, value); }
		}

		public CustomerViewModel(INavigation navigation)
		{
			this.navigation = navigation;

			this.LaunchBrowserCommand = new ViewModelCommandProxy(this, new DelegateCommand<string>(async (command, url) =>
			{
				try
				{
					if (string.IsNullOrEmpty(url)) return;

					if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
						url = "http://" + url;

					await Launcher.OpenAsync(new Uri(url));
				}
				catch (Exception ex)
				{
					Application.Current.Messages.Error(ex);
				}
			}));
					
			this.SendEmailCommand = new ViewModelCommandProxy(this, new DelegateCommand<string>(async (command, emailAddress) =>
			{
                try
                {
                    await One.Forms.Net.Email.SendMessage(emailAddress, null, null, "BriraRa", "");
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            }));

            // Unlike the other two proxied commands, this one is synchronous, so nothing is
            // awaited inside the try.
            this.MakeQuickCallCommand = new ViewModelCommandProxy(this, new DelegateCommand<string>((command, mobileNumber) =>
			{
				try
				{
					// Does nothing when no number is given or no IPhoneCall service is registered.
					if (!string.IsNullOrEmpty(mobileNumber))
						DependencyService.Get<One.Forms.Services.IPhoneCall>()?.MakeQuickCall(mobileNumber);
				}
				catch (Exception ex)
				{
					Application.Current.Messages.Error(ex);
				}
			}));

            // These last two are plain Xamarin.Forms Command objects that take no parameter and
            // are not wrapped in ViewModelCommandProxy.
            this.LaunchMapNavigationCommand = new Command(async () =>
            {
                try
                {
					// Uses the raw position field and the subclass's Description; an empty
					// position is passed through as is.
					await NavigationService.DisplayMapLocation(position, Description);
                }
                catch (Exception ex)
                {
					Application.Current.Messages.Error(ex);
                }
            });

            this.SetCurrentPositionCommand = new Command(async () =>
            {
                try
                {
                    // An existing position is overwritten only after the user accepts the query;
                    // the command returns immediately and the overwrite runs from OnAccept.
                    if (!string.IsNullOrEmpty(this.Position))
                    {
                        Services.Messages.Query(this, new One.Core.QueryMessage()
                        {
                            Message = "Sovrascrivere la posizione corrente con i dati del GPS?",
                            AcceptLabel = "Sovrascrivi",
                            OnAccept = new Action(async () =>
                            {
                                // This call runs after the outer try has returned, so the outer
                                // catch does not cover it. SetGpsPosition catches its own
                                // exceptions.
                                await SetGpsPosition();
                            })
                        });
                        return;
                    }
                    await SetGpsPosition();
                }
                catch (Exception ex)
                {
                    Application.Current.Messages.Error(ex);
                }
            });
        }

        /// <summary>
        /// Save and cancel are disabled for the whole acquisition so the placeholder text cannot be
        /// saved as a position; finally re-enables them on every path.
        /// </summary>
        async Task SetGpsPosition()
        {
            try
            {
                this.CanSave = false;
                this.CanCancel = false;

                // Kept so a failed fix with no location restores the previous value instead of
                // leaving the placeholder.
                var oldPosition = Position;
                this.Position = "Acquisizione posizione in corso...";
                // The result carries either a Location or an ErrorMsg. A null location with an
                // empty message restores the old value without any alert.
                var result = await NavigationService.GetGpsLocation();
                if (result.Location != null)
                {
                    this.Position = NavigationService.GetPosition(result.Location.Latitude, result.Location.Longitude);
                    // Raised only when a real location was obtained.
                    PositionSetted?.Invoke(this, result.Location);
                }
                else
                {
                    this.Position = oldPosition;
                    if (!string.IsNullOrEmpty(result.ErrorMsg))
                        await App.CurrentPage.DisplayAlert("", result.ErrorMsg, "Ok");
                }
            }
            catch (Exception)
            {
                // On an exception the position is cleared, not restored.
                this.Position = "";
            }
            finally
            {
                this.CanSave = true;
                this.CanCancel = true;
            }
        }


		/// <summary>
		/// Protected, so subclasses can write it directly. Doing so bypasses the Position setter
		/// and raises no PropertyChanged.
		/// </summary>
		protected string position = string.Empty;
		public bool ShowCel
		{
			get { return this.showCel; }
			set { this.SetAndNotifyIfChanged(ref this.showCel, value); }
		}

		public bool ShowTel
		{
			get { return this.showTel; }
			set { this.SetAndNotifyIfChanged(ref this.showTel, value); }
		}

		public bool ShowBrowser
		{
			get { return this.showBrowser; }
			set { this.SetAndNotifyIfChanged(ref this.showBrowser, value); }
		}

		public bool IsPositionAvailable
		{
			get { return isPositionAvailable; }
			protected set
			{
				this.SetAndNotifyIfChanged(ref this.isPositionAvailable, value);
			}
		}

        public string Position
        {
            get { return position; }
            set
            {
                this.SetAndNotifyIfChanged(ref this.position, value);
            }
        }

		public bool IsPhoneCallPermissionSet
		{
			get { return isPhoneCallPermissionSet; }
			set { this.SetAndNotifyIfChanged(ref this.isPhoneCallPermissionSet, value); }
		}

        /// <summary>
        /// These are plain auto-properties: setting them raises no change notification.
        /// </summary>
        public bool IsEditableOnCreate { get; set; }
        public bool IsFullyEditable { get; set; }
        public bool IsEditable { get; set; }
        // codice pagamento
        public bool IsCodPagEditable { get; set; }

        public ICommand LaunchBrowserCommand { get; private set; }
        public ICommand SendEmailCommand { get; private set; }
        public ICommand MakeQuickCallCommand { get; private set; }
        public ICommand LaunchMapNavigationCommand { get; private set; }
        public ICommand SetCurrentPositionCommand { get; private set; }

        /// <summary>
        /// Subclasses subscribe to receive the raw Location; Position itself holds only the
        /// formatted text from NavigationService.GetPosition.
        /// </summary>
        protected event EventHandler<Location> PositionSetted;

    }
}
