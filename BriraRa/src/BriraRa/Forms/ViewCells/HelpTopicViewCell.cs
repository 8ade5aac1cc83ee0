/*
 * Shows a help topic in a list cell whose button asks the app's help service for the bound topic's
 * address and opens it with the device launcher, reporting any failure through the app's message
 * service.
 */
using Syncfusion.SfChart.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BriraRa.Common.HelpSystem;

namespace BriraRa.Forms.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpTopicViewCell : ViewCell
    {
        public HelpTopicViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being an async void handler, nothing awaits it, so the catch below is what keeps a
        /// thrown exception from escaping.
        /// </summary>
        private async void ButtonGo_Clicked(object sender, EventArgs e)
        {
            try
            {
                HelpTopic ht = this.BindingContext as HelpTopic;
                // A missing or non-topic binding context makes the click do nothing.
                if (ht != null)
                {
                    await Launcher.TryOpenAsync(Application.Current.Help.GetUri(ht));
                }
            }
            catch (Exception ex)
            {
                App.Current.Messages.Error(ex, null);
            }
        }
    }
}
