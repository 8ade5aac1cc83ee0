/*
 * Home page that hosts dashboard widgets and reflects application state. The constructor
 * subscribes to the application's status, profile, property and speech-service change events.
 * Those handlers update the title, the tip icon, the speech status image and background, and
 * whether the side menu is open. InitializeWidgets removes the current widgets, adds the ones
 * allowed by licensing and device preferences, then calls Setup on each. It runs at construction
 * and again whenever the widget settings popup disappears, while lifecycle changes are announced
 * through ContainerMessage.
 */
using System;
using System.Linq;
using BriraRa.Core;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
namespace BriraRa.Forms {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class MainPage : global::Xamarin.Forms.ContentPage, One.UI.IWidgetContainer {
        
        public MainPage() {
            this.InitializeComponent();
            // A 20-unit top padding is applied only on iOS; other platforms get no padding.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                this.Padding = new Thickness(0, 20, 0, 0);
            else
                this.Padding = new Thickness(0, 0, 0, 0);

            // The welcome tip appears only while this preference is set, and AddTip clears it once
            // the tip is closed.
            if (BriraRa.Application.Current.UserPreferences.ShowTipWelcome)
                this.AddTip();

            NavigationPage.SetBackButtonTitle(this, "One");
            Title = BriraRa.Application.Current.Title;
            BriraRa.Application.Current.StatusChanged += Instance_StatusChanged;
            BriraRa.Application.Current.ProfileChanged += Instance_ProfileChanged;
            // The icon shows whether help content is loaded; App_PropertyChanged refreshes it when
            // Help changes and also treats a missing Index as no help.
            tipButton.IconImageSource = BriraRa.Application.Current.Help == null ? "TipIconNoHelp.png" : "TipIcon.png";

            BriraRa.Application.Current.PropertyChanged += App_PropertyChanged;
            BriraRa.Application.Current.SpeechService.PropertyChanged += SpeechService_PropertyChanged;

            InitializeWidgets();
            // Sets the initial speech image, since the handler only reacts to later Status
            // changes.
            UpdateSpeechStatusInfo();
        }


        private void SpeechService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only Status changes matter; other speech service notifications are ignored.
            if (e.PropertyName != "Status")
                return;

            UpdateSpeechStatusInfo();
        }

        private void UpdateSpeechStatusInfo() {
            // Resetting first clears the red background set by WaitingCommand whenever any other
            // status arrives.
            BackgroundColor = Color.Transparent;

            // Listening and WaitingCommand leave IsVisible as the previous status set it, and any
            // status not listed leaves the image unchanged.
            switch (BriraRa.Application.Current.SpeechService.Status) {
                case One.Forms.Services.SpeechServiceStatus.Disabled :
                    imageSpeech.IsVisible = false;
                    imageSpeech.IsEnabled = false;
                    imageSpeech.Source = "SpeechStatusDisabled.png";
                    break;
                case One.Forms.Services.SpeechServiceStatus.Initializing:
                    imageSpeech.IsVisible = true;
                    imageSpeech.IsEnabled = false;
                    imageSpeech.Source = "SpeechStatusInitializing.png";
                    break;
                case One.Forms.Services.SpeechServiceStatus.Initialized:
                    imageSpeech.Source = "SpeechStatusInitializing.png";
                    imageSpeech.IsVisible = true;
                    imageSpeech.IsEnabled = true;
                    break;
                case One.Forms.Services.SpeechServiceStatus.Listening:
                    imageSpeech.Source = "SpeechStatusListening.png";
                    imageSpeech.IsEnabled = true;
                    break;
                case One.Forms.Services.SpeechServiceStatus.WaitingCommand:
                    BackgroundColor = Color.Red;
                    imageSpeech.Source = "SpeechStatusWaitingCommand.png";
                    imageSpeech.IsEnabled = true;
                    break;
            }
        }

        private void App_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName != "Help")
                return;

            // The icon is updated through InvokeOnMainThread so the toolbar item is changed on the
            // UI thread, whichever thread raised the event.
            App.Current.InvokeOnMainThread(() => {
                tipButton.IconImageSource = BriraRa.Application.Current.Help == null || BriraRa.Application.Current.Help.Index == null ? "TipIconNoHelp.png" : "TipIcon.png";
            });
        }


        private void Instance_ProfileChanged(object sender, EventArgs e) {
            ShowMenuWing();
        }

        private void ShowMenuWing() {
            // This only works when the page's grandparent is a MasterDetailPage; otherwise nothing
            // happens.
            MasterDetailPage master = this.Parent?.Parent as MasterDetailPage;

            if (master != null) {
                Application.Current.InvokeOnMainThread(async () => {
                    // After a 500 ms wait, the pinned preference decides the menu state: it opens
                    // if pinned and closes otherwise.
                    await System.Threading.Tasks.Task.Delay(500);
                    master.IsPresented = BriraRa.Application.Current.DevicePreferences.MenuPinned;
                });
            }
        }


        private void InitializeWidgets() {
            // Copying to an array lets the loop below remove children without changing the
            // collection being enumerated.
            var widgetViews = layoutMain.Children.Where(child => child is One.UI.IWidget).ToArray();

            foreach (var view in widgetViews) {
                var widget = view as One.UI.IWidget;

                if (widget != null) {
                    // Each existing widget gets Cleanup with this container before it is removed
                    // from the layout.
                    widget.Cleanup(this);
                }
            }

            widgetViews.ForEach(widgetView => layoutMain.Children.Remove(widgetView));

            // The stats widget needs both the document capability and the device preference, and
            // it is top-aligned.
            if (Application.Current.CanEmitDocuments && BriraRa.Application.Current.DevicePreferences.ShowTodayStats) {
                var todayStatsView = new BriraRa.Forms.Views.Widgets.TodayStatsView() {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                };
                layoutMain.Children.Add(todayStatsView);
            }

            // The schedule widget needs the Crm module licence and the preference, and it expands
            // to fill the remaining space.
            if (Application.Current.HasModuleLicensed(BriraRa.Constants.LicenseModules.Crm) && BriraRa.Application.Current.DevicePreferences.ShowTodaySchedule) {
                var todayScheduleView = new BriraRa.Forms.Views.Widgets.TodayScheduleView() {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                };
                layoutMain.Children.Add(todayScheduleView);
            }

            // Querying again means Setup reaches only the widgets just added, in layout order:
            // stats first, then schedule.
            widgetViews = layoutMain.Children.Where(child => child is One.UI.IWidget).ToArray();
            widgetViews.ForEach(widgetView => (widgetView as One.UI.IWidget).Setup(this));

            layoutMain.ForceLayout();
        }

        private void Instance_StatusChanged(object sender, EventArgs e) {
            Title = BriraRa.Application.Current.Title;
        }

        private void AddTip() {
            var tip = Views.TipView.AddTip<Views.Tips.MainTipView>(this);

            // Closing the tip turns the welcome preference off, so the tip is not added on later
            // constructions.
            tip.Closed += (object sender, EventArgs e) => {
                One.Core.Try.Execute(() => {
                    BriraRa.Application.Current.UserPreferences.ShowTipWelcome = false;
                });
            };
        }

        /// <summary>
        /// Raised with "Appearing" and "Disappearing" by the lifecycle overrides below.
        /// </summary>
        public event System.EventHandler<One.UI.ContainerMessageEventArgs> ContainerMessage;

        /// <summary>
        /// An async void handler, so every failure is caught and reported through Messages.Error
        /// instead of escaping.
        /// </summary>
        private async void OnTipButton_Clicked(object sender, EventArgs e) {
            try {
                // Help is loaded lazily, and only when it or its Index is missing.
                if (BriraRa.Application.Current.Help == null || BriraRa.Application.Current.Help.Index == null) {
                    await BriraRa.Application.Current.RefreshHelp();
                }

                // If help is still missing after the refresh, the user gets an info message that
                // online help needs an internet connection, and no popup opens.
                if (BriraRa.Application.Current.Help == null || BriraRa.Application.Current.Help.Index == null) {
                    BriraRa.Application.Current.Messages.Info("Internet sembra non funzionare, l'help online è disponibile solo quando si è connessi ad internet.");
                    return;
                }

                await this.Navigation.PushPopupAsync(new BriraRa.Forms.HelpBrowserPopupPage());
            }
            catch (Exception exception) {
                BriraRa.Application.Current.Messages.Error(exception);
            }
        }

        private async void ToolbarItemSettings_Clicked(object sender, EventArgs e) {
            try {
                var page = new BriraRa.Forms.WidgetSettingsPage(new BriraRa.Forms.ViewModels.WidgetSettingsPageViewModel());
                // When the settings popup disappears, the widgets are rebuilt so changed
                // preferences take effect; each click subscribes its own new page.
                page.Disappearing += WidgetSettingsPage_Disappearing;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
            }
            catch (Exception exception) {
                BriraRa.Application.Current.Messages.Error(exception);
            }
        }

        private void WidgetSettingsPage_Disappearing(object sender, EventArgs e) {
            InitializeWidgets();
        }

        protected override void OnAppearing() {
            // The menu state is reapplied every time the page appears.
            ShowMenuWing();
            base.OnAppearing();
            ContainerMessage?.Invoke(this, new One.UI.ContainerMessageEventArgs("Appearing"));
        }
        protected override void OnDisappearing() {
            base.OnDisappearing();
            ContainerMessage?.Invoke(this, new One.UI.ContainerMessageEventArgs("Disappearing"));
        }
    }
}
