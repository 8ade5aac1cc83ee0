/*
 * Shows help inside a popup. When the binding context becomes a HelpBrowserPopupPageViewModel, it
 * adds one styled button for each sticky topic to the top of layoutActions. Tapping one of those
 * buttons or a list item maps the HelpTopic to a URI through Application.Current.Help and opens it
 * with Launcher, reporting any exception through Messages. The other handlers close the popup or
 * clear the view model's BrowsingHelp flag.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;

using BriraRa.Forms.ViewModels;
using BriraRa.Common.HelpSystem;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpBrowserView : ContentView
    {
        public HelpBrowserView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Sticky buttons are built only when the new context is this view model type; any
            // other context leaves layoutActions unchanged.
            if (BindingContext is HelpBrowserPopupPageViewModel viewModel)
            {
                InitializeStickyTopics(viewModel);
            }
        }

        private void InitializeStickyTopics(HelpBrowserPopupPageViewModel viewModel)
        {
            // Inserting at a rising index keeps the topics in list order and ahead of children
            // already in layoutActions, so three topics land at 0, 1 and 2.
            var insertPosition = 0;
            
            foreach (var item in viewModel.StickyTopics)
            {
                // The topic is stored in CommandParameter so Button_Clicked can recover it from
                // the sender.
                var topicButton = new Xamarin.Forms.Button() { Text = item.Title, CommandParameter = item };
                topicButton.HorizontalOptions = LayoutOptions.Start;
                topicButton.TextColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["TextColorBright"];
                topicButton.BackgroundColor = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ColorSuccess"];
                topicButton.CornerRadius = 12;

                topicButton.Clicked += Button_Clicked;

                this.layoutActions.Children.Insert(insertPosition, topicButton);

                insertPosition++;
            }
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // In this async void handler, the catch keeps a cast, lookup or launch failure from
            // escaping the event and reports it instead.
            try
            {
                var topic = (HelpTopic)((Button)sender).CommandParameter;
                var url = Application.Current.Help.GetUri(topic);
                await Launcher.TryOpenAsync(url);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        private void buttonClose_Clicked(object sender, EventArgs e)
        {
            // Removes the topmost popup from this view's navigation stack.
            this.Navigation.PopPopupAsync();
        }

        private void buttonSendFeedback_Clicked(object sender, EventArgs e)
        {
            // Only clears BrowsingHelp, and does nothing when the context is another type.
            if (BindingContext is HelpBrowserPopupPageViewModel viewModel)
            {
                viewModel.BrowsingHelp = false;
            }
        }

        private async void listViewHelp_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Tapped items that are not a HelpTopic are ignored.
                if (e.Item is HelpTopic topic)
                {
                    var url = Application.Current.Help.GetUri(topic);
                    await Launcher.TryOpenAsync(url);
                }
            }
            catch (Exception ex)
            {
                App.Current.Messages.Error(ex);
            }
        }
    }
}
