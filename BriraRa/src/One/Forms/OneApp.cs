/*
 * Application base that sets up shared services. A static constructor picks the crash log path for
 * the platform. Initialize stores the config, profile and options, and routes ObservableObject
 * change notifications and MessagingCenter navigation and dialog requests onto the main thread. It
 * then reads the config and raises StatusUpdated. The data storage is created on first access from
 * the current config, profile and user, and is closed and dropped when the profile changes. Login
 * state, number formats for money, quantity and price, and the visible page are also exposed.
 */
using One.Options;
using One.Repositories;
using One.Core;
using One.Core.Interaction;
using One.ViewModels;


using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using LorleTec.Foundations;
using Xamarin.Forms;

namespace One.Forms {
	public class OneApp : Application, IObservableObject {

		public event EventHandler StatusUpdated;

		/// <summary>
		/// Picks the crash log folder from the running platform; any other platform falls back to
		/// the ApplicationData folder.
		/// </summary>
		static OneApp() {
			if (Device.RuntimePlatform == Device.iOS) {
				CrashLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Resources), "OneAppCrash.log");
			}
			else if (Device.RuntimePlatform == Device.Android) {
				CrashLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "OneAppCrash.log");
			}
			else if (Device.RuntimePlatform == Device.UWP) {
				CrashLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OneAppCrash.log");
			}
			else {
				CrashLogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OneAppCrash.log");
			}
		}

		public static string CrashLogFilePath;

		private UserIdentity currentUser = UserIdentity.Nobody;

		private UIDispatcher uiDispatcher;
		private OneAppConfig config;
		private OneAppInfo appInfo;

		private OneStorage one;
		private OneOptions options;
		private Messages messages;

		private bool isInitRequired;

		private ProfileConfiguration currentProfile = null;

		protected OneApp() {
			CurrentUser = UserIdentity.Nobody;
		}

		public OneApp(string applicationName, OneAppConfig config, OneOptions options, string initialProfileName, Messages messages)
			: this() {

			Initialize(this, applicationName, config, options, initialProfileName, messages);
		}

		/// <summary>
		/// If the storage already exists, its login name is updated at once; otherwise the One
		/// getter takes the user's name when it creates the storage.
		/// </summary>
		public void Login(UserIdentity user) {
			CurrentUser = user;
			if (this.one != null)
				this.one.LoginUsername = user.Username;
		}

		public void Logout() {
			CurrentUser = UserIdentity.Nobody;
		}

		public static OneApp Current => (OneApp)Application.Current;

		/// <summary>
		/// Order matters here: Config and CurrentProfile must be set before Options, because the
		/// Options setter reads One, which builds the storage from Config.DataProvider and
		/// CurrentProfile.
		/// </summary>
		private static void Initialize(OneApp app, string applicationName, OneAppConfig config, OneOptions options, string initialProfileName, Messages messages) {

			app.appInfo = new OneAppInfo(applicationName);
			app.Config = config;
			if (app.CurrentProfile == null) {
				app.CurrentProfile = new Forms.ProfileConfiguration(initialProfileName, config.UserPrivateDataPath, config.DatabaseName, config.DataProvider.EngineType);
			}
			app.Options = options;
			app.messages = messages;

			// The dispatcher is built from the thread that runs Initialize, and every
			// InvokeOnMainThread call goes through it.
			app.uiDispatcher = new UIDispatcher(System.Threading.Thread.CurrentThread);
			// Every ObservableObject property change in the process is raised again through the
			// app's dispatcher rather than directly on the thread that made it.
			ObservableObject.PropertyChangedDispatcher = (sender, e) => {
				app.InvokeOnMainThread(() => {
					((LorleTec.Foundations.ObservableObject)sender).RaisePropertyChangedEvent(e);
				});
			};

			// Navigation requests are pushed through the page that CurrentPage returns, so a modal
			// on top of the stack receives them.
			MessagingCenter.Subscribe<object, NavigationEventArgs>(app, "navigation.PushAsync", (command, args) => {
				app.InvokeOnMainThread(() => {
					OneApp.Current.CurrentPage.Navigation.PushAsync(args.Page);
				});
			});
			MessagingCenter.Subscribe<object, NavigationEventArgs>(app, "navigation.PushModalAsync", (command, args) => {
				app.InvokeOnMainThread(() => {
					OneApp.Current.CurrentPage.Navigation.PushModalAsync(args.Page);
				});
			});

			MessagingCenter.Subscribe<object, ErrorMessage>(app, "messages.Error", (command, err) => {
				app.InvokeOnMainThread(() => {
					OneApp.Current.Messages.Error(err.Exception, err.OnAccept);
				});
			});
			// After the user answers, the handler waits 150 ms before it runs OnAccept or
			// OnCancel.
			MessagingCenter.Subscribe<object, QueryMessage>(app, "messages.Query", (command, message) => {
				app.InvokeOnMainThread(async () => {
					var acceptChange = await app.Messages.Query(message.Message, message.AcceptLabel, message.CancelLabel);
					await Task.Delay(150);
					if (acceptChange) {
						message?.OnAccept?.Invoke();
					}
					else {
						message?.OnCancel?.Invoke();
					}
				});
			});
			MessagingCenter.Subscribe<object, DisplayMessage>(app, "messages.Info", (command, message) => {
				app.InvokeOnMainThread(() => {
					app.Messages.Info(message.Message, message.OnAccept);
				});
			});
			// A non-null result is passed to OnAccept; a null result runs OnCancel.
			MessagingCenter.Subscribe<object, ChoiceMessage>(app, "messages.Choice", (command, message) => {
				app.InvokeOnMainThread(async () => {
					var res = await app.Messages.Choice(message.Message, "Annulla", "Distruggi tutto", message.Buttons);
					if (res != null) {
						message.OnAccept?.Invoke(res);
					}
					else {
						message.OnCancel?.Invoke();
					}
				});
			});

			// Config is read last, so any Changed event it raises reaches Config_Changed, which
			// the Config setter has already subscribed.
			config.Read();

			app.UpdateStatus(false);

		}

		protected virtual void OnConfigChanged(bool isInitRequired) {
			UpdateStatus(isInitRequired);
		}

		public virtual void UpdateStatus(bool initialize) {
			InvokeOnMainThread(() => {
				OnStatusUpdated();
			});
		}

		protected virtual void OnStatusUpdated() {
			StatusUpdated?.Invoke(this, EventArgs.Empty);
		}

		public virtual void InvokeOnMainThread(Action action) {
			this.uiDispatcher.Dispatch(action);
		}

		public OneAppConfig Config {
			get {
				return config;
			}
			// Moves the Changed subscription from the old config to the new one, so only the
			// current config triggers OnConfigChanged.
			set {
				if (config != value) {
					if (config != null) {
						config.Changed -= Config_Changed;
					}
					config = value;
					if (config != null) {
						config.Changed += Config_Changed;
					}
				}
			}
		}

		private void Config_Changed(object sender, EventArgs e) {
			OnConfigChanged(false);
		}

		public OneAppInfo Info {
			get {
				return appInfo;
			}
			protected set {
				SetAndNotifyIfChanged(ref appInfo, value);
			}
		}

		public OneOptions Options {
			get {
				return options;
			}
			// Only a real change links the new options object to the storage; reading One here
			// creates the storage if it does not exist yet.
			protected set {
				var changed = SetAndNotifyIfChanged(ref options, value);
				if (changed) {
					options = value;
					options.Storage = One;
				}
			}
		}

		public ProfileConfiguration CurrentProfile {
			get {
				return currentProfile;
			}
			// A different profile closes an open connection and drops the storage, so the next One
			// access builds a new storage for this profile.
			set {
				if (!Object.Equals(currentProfile, value)) {
					currentProfile = value;
					if (this.one != null) {
						if (this.one.Connection != null && this.one.Connection.State != System.Data.ConnectionState.Closed) {
							this.one.Close();
						}
						this.one = null;
					}
				}
			}
		}

		public UserIdentity CurrentUser {
			get {
				return currentUser;
			}
			// IsLogged is derived from CurrentUser, so its change is announced together with it.
			private set {
				var changed = SetAndNotifyIfChanged(ref currentUser, value);
				if (changed) {
					NotifyPropertyChanged(() => this.IsLogged);
				}
			}
		}

		public OneStorage One {
			get {
				// Se la connessione non è già stata stabilita, viene creata
				if (this.one == null) {
					// CodAz and LoginUsername are copied from the profile and the user at
					// creation. Later changes reach the storage only through Login or a new
					// profile.
					this.one = new One.Repositories.OneStorage(this.Config.DataProvider, this.CurrentProfile.OnePath) {
						CodAz = this.CurrentProfile.CodAz,
						LoginUsername = (this.CurrentUser?.Username),
					};
				}
				return this.one;
			}
		}

		public string DiscountDisplayFormat {
			get {
				const int numOfDecimals = 0;
				// With the fixed count of zero decimals this yields "##0".
				return string.Format("##0{0}{1}", (numOfDecimals > 0 ? "." : ""), numOfDecimals > 0 ? new string('0', numOfDecimals) : "");
			}
		}

		public string MoneyDisplayFormat {
			get {
				var numOfDecimals = this.MoneyNumberOfDecimals;
				// For example, 2 decimals gives "#,###,###,###,##0.00", and 0 gives
				// "#,###,###,###,##0" with no decimal point.
				return string.Format("#,###,###,###,##0{0}{1}", (numOfDecimals > 0 ? "." : ""), numOfDecimals > 0 ? new string('0', numOfDecimals) : "");
			}
		}

		public string MoneyDisplayFormatEuro {
			get {
				return "€ " + MoneyDisplayFormat;
			}
		}

		public int QtyNumberOfDecimals {
			get {
				return this.Options.NrDecQta;
			}
		}

		public int PriceNumberOfDecimals {
			get {
				return this.Options.NrDecPrz;
			}
		}

		public int MoneyNumberOfDecimals {
			get {
				return this.Options.NrDecImp;
			}
		}

		public string QtyDisplayFormat {
			get {
				var numOfDecimals = this.QtyNumberOfDecimals;
				return string.Format("#,###,###,###,##0{0}{1}", (numOfDecimals > 0 ? "." : ""), numOfDecimals > 0 ? new string('0', numOfDecimals) : "");
			}
		}

		public string PriceDisplayFormat {
			get {
				var numOfDecimals = this.PriceNumberOfDecimals;
				return string.Format("#,###,###,###,##0{0}{1}", (numOfDecimals > 0 ? "." : ""), numOfDecimals > 0 ? new string('0', numOfDecimals) : "");
			}
		}

		public bool IsWindows {
			get {
				return Device.RuntimePlatform == Device.UWP || Device.RuntimePlatform == "WPF";
			}
		}


		public virtual bool IsInitRequired {
			get {
				return isInitRequired;
			}
			protected set {
				SetAndNotifyIfChanged(ref isInitRequired, value);
			}
		}

		public Xamarin.Forms.Page CurrentPage {
			get {
				// Returns the top modal page if there is one, otherwise the top of the navigation
				// stack, otherwise MainPage; a NavigationPage result is replaced by its root page.
				// For example, with one modal NavigationPage whose root is a form, the form is
				// returned.
				var page = Xamarin.Forms.Application.Current.MainPage;
				if (Xamarin.Forms.Application.Current.MainPage.Navigation != null) {
					if (Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Count > 0 ||
						Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0) {

						if (Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Count > 0) {
							page = Xamarin.Forms.Application.Current.MainPage.Navigation.ModalStack.Last();
						}
						else {
							page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.Last();
						}
					}
				}

				if (page is Xamarin.Forms.NavigationPage) {
					page = (page as Xamarin.Forms.NavigationPage).RootPage;
				}
				return page;
			}
		}

		public One.Core.Interaction.Messages Messages => messages;

		public bool IsLogged {
			get {
				// Logged in means a non-null user that is not the Nobody instance itself; a
				// distinct identity that compares equal to Nobody still counts as logged in.
				return this.CurrentUser != null && !object.ReferenceEquals(currentUser, UserIdentity.Nobody);
			}
		}

		/// <summary>
		/// Compares the values with Object.Equals. Only when they differ does it assign the new
		/// value and raise PropertyChanged under the caller's member name, and it returns whether
		/// it did.
		/// </summary>
		protected virtual bool SetAndNotifyIfChanged<T>(ref T propertyValue, T proposedValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
			var changed = !Object.Equals(propertyValue, proposedValue);
			if (changed) {
				propertyValue = proposedValue;
				OnPropertyChanged(propertyName);
			}
			return changed;
		}

		/// <summary>
		/// Resolves the property name from a lambda such as () =&gt; this.IsLogged and raises the
		/// change for that name.
		/// </summary>
		public void NotifyPropertyChanged<T>(Expression<Func<T>> property) {
			var memberName = ObjectExtensions.GetPropertyNameFromExpression<T>(this, property);
			NotifyPropertyChanged(memberName);
		}

		public void NotifyPropertyChanged(PropertyChangedEventArgs changedEventArgs) {
			OnPropertyChanged(changedEventArgs.PropertyName);
		}

		void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) {
			OnPropertyChanged(propertyName);
		}

		public void RaisePropertyChanged(PropertyChangedEventArgs e) {
			OnPropertyChanged(e.PropertyName);
		}

		/// <summary>
		/// Appends a report with the assembly name, version and time plus the exception text to
		/// CrashLogFilePath. If the write fails, the error is swallowed and the report is still
		/// returned; a failure before the report is built returns null.
		/// </summary>
		public static string LogCrash(Exception exception) {

			string message = null;
			try {

				var assembly = typeof(OneApp).Assembly;
				var assemblyName = assembly?.GetName();
				message = $"One Application ({assemblyName?.Name}) Crash Report - Ora {DateTime.Now}, Vers. {assemblyName?.Version?.ToString() ?? "n/a"}\r\n{exception.ToString()}";
				File.AppendAllText(OneApp.CrashLogFilePath, message);
				return message;
			}
			catch {
			}
			return message;
		}
	}
}
