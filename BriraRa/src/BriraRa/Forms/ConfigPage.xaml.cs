/*
 * Edits the application configuration through a ConfigViewModel built from
 * Application.Current.Config and saves it when the page disappears, reporting any error through
 * Application.Current.Messages. The description button sets a flag for as long as its input prompt
 * is awaited, so OnDisappearing skips saving during that time, and clears the flag in a finally
 * block.
 */
using System.Linq;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigPage : ContentPage
    {
        /// <summary>
        /// While true, OnDisappearing returns at once, without saving and without calling the base
        /// method.
        /// </summary>
        private bool dontSaveOnDisappear;

        public ConfigPage()
        {
            this.InitializeComponent();

            // Every platform gets the same padding; only UWP and WPF also hide the navigation bar.
            switch (Xamarin.Forms.Device.RuntimePlatform)
            {
                case Xamarin.Forms.Device.UWP:
                case Xamarin.Forms.Device.WPF:
                    NavigationPage.SetHasNavigationBar(this, false);
                    this.Padding = new Thickness(10, 12, 10, 12);
                    break;
                case Xamarin.Forms.Device.iOS:
                    this.Padding = new Thickness(10, 12, 10, 12);
                    break;
                case Xamarin.Forms.Device.Android:
                    this.Padding = new Thickness(10, 12, 10, 12);
                    break;
                default:
                    this.Padding = new Thickness(10, 12, 10, 12);
                    break;
            }

            this.BindingContext = new ConfigViewModel(Application.Current.Config);

        }

        protected override void OnDisappearing()
        {
            if (this.dontSaveOnDisappear) return;
            try
            {
                ((ConfigViewModel)this.BindingContext).Save();
            }
            catch (System.Exception ex)
            {
                Application.Current.Messages.Error(ex, null);
            }
            finally
            {
                // Runs in finally, so the base method is called whether Save succeeds or throws.
                base.OnDisappearing();
            }
        }

        private async void buttonEditDescription_Clicked(object sender, System.EventArgs e)
        {
            // Set before the prompt is awaited and reset in the finally block, even when the
            // prompt fails.
            this.dontSaveOnDisappear = true;
            try
            {
                var viewModel = (ConfigViewModel)this.BindingContext;
                string result = await Application.Current.Messages.Input<string>("Descrizione profilo", "Salva", "Annulla", viewModel.SelectedProfile.Description, false);
                string newValue = result;
                try
                {
                    // The check ignores case and includes the selected profile itself. If a
                    // profile "Casa" exists, entering "casa" throws the warning. Keeping the
                    // current name unchanged, or leaving it empty, is also rejected.
                    if (viewModel.Profiles.FirstOrDefault(item => string.Compare(item.Description, newValue, true) == 0) == null && !string.IsNullOrEmpty(newValue))
                    {
                        viewModel.SelectedProfile.Description = newValue;
                    }
                    else
                        throw new One.Core.WarningException("Non è possibile inserire 2 profili con la stessa descrizione");
                }
                catch (System.Exception ex)
                {
                    // Shows the duplicate or empty-name warning; the outer catch handles failures
                    // of the prompt itself.
                    Application.Current.Messages.Error(ex, null);
                }
            }
            catch (System.Exception ex)
            {
                Application.Current.Messages.Error(ex, null);
            }
            finally
            {
                this.dontSaveOnDisappear = false;
            }
        }
    }
}
