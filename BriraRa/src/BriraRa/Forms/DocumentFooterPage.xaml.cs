/*
 * Shows a document's footer bound to a DocumentViewModel. The constructor gives the view model a
 * command that lists the transport types in an action sheet and stores the chosen one's index in
 * the document's CodSped. The command is enabled by the view model's HasPrivSped. Clicking to
 * acquire a signature opens a modal page for the same document.
 */
using System;
using System.CodeDom.Compiler;
using System.Threading.Tasks;
using One.Forms.Commands;
using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentFooterPage : ContentPage
    {
        private DocumentViewModel viewModel;

        private DocumentFooterPage()
        {
            InitializeComponent();
        }
        public DocumentFooterPage(DocumentViewModel viewModel) : this()
        {
            if (viewModel != null)
            {
                viewModel.ChangeCodSpedCommand = new ViewModelCommandProxy(
                viewModel,
                new DelegateCommand<object>(
                    (command, arg) =>
                    {
                        // The continuation runs on the captured UI context, so the document is
                        // updated on the UI thread.
                        this.DisplayActionSheet("Seleziona un tipo di trasporto", "Annulla", default(string), DocTesEntity.DesSpeds).ContinueWith(
                            selected =>
                            {
                                for (int i = 0; i < DocTesEntity.DesSpeds.Length; i++)
                                {
                                    // Matching ignores case, and the first match's index becomes
                                    // the code: the third entry gives 2. Canceling returns text
                                    // that matches no entry, so CodSped is left unchanged.
                                    if (string.Compare(selected.Result, DocTesEntity.DesSpeds[i], true) == 0)
                                    {
                                        viewModel.Doc.CodSped = (byte)i;
                                        break;
                                    }
                                }
                            }, TaskScheduler.FromCurrentSynchronizationContext());
                    },
                    default(string),
                    args => viewModel.HasPrivSped));

            }
            // The field and BindingContext are set even when the view model is null, and no
            // command is installed then.
            BindingContext = this.viewModel = viewModel;
        }

        private void SignatureView_AcquireClicked(object sender, EventArgs e)
        {
            try
            {
                var navigationPage = new NavigationPage(new AcquireSignaturePage(new AcquireSignaturePageViewModel(Navigation, viewModel.Doc)));
                if (Application.Current.IsWindows)
                {
                    navigationPage.BarTextColor = Color.White;
                    // On Windows the bar gets white text on a blue background.
                    navigationPage.BarBackgroundColor = Color.FromRgb(0, 120, 215);
                }
                Navigation.PushModalAsync(navigationPage);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }
    }
}
