/*
 * Shows a popup where the user types an amount to collect, caps it at the view model's TotRes,
 * asks for confirmation, and then passes the amount to the view model's RipartisciIncassoCommand.
 * Tapping LabelClose only closes the popup. Tapping LabelDone runs OnProsegui, which closes the
 * popup before asking for confirmation.
 */
using BriraRa.Core;
using BriraRa.Forms.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BriraRa.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupInputMessage : Rg.Plugins.Popup.Pages.PopupPage
    {
        ScadenListViewModel scadenListViewModel;
        decimal MaxDaPag;

        public PopupInputMessage(ScadenListViewModel scadenListViewModel)
        {
            InitializeComponent();
            // The cap is copied once here, so later changes to TotRes don't change it.
            MaxDaPag = scadenListViewModel.TotRes;
            this.scadenListViewModel = scadenListViewModel;

            LabelClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    PopupNavigation.Instance.PopAsync();
                })  //If Command = null, none will be executed.
            });

            LabelDone.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OnProsegui();
                })  //If Command = null, none will be executed.
            });

        }

        private void OnProsegui()
        {
            decimal pag = 0;
            pagDaRipatire.Text.SmartParseDecimal(out pag);
            string mess;
            // For example, with a cap of 100 and an input of 150, the message offers to collect
            // 100, and pag becomes 100.
            if (pag > MaxDaPag)
            {
                mess = $"L'importo incassato {pag.ToString(Application.Current.MoneyDisplayFormatEuro)} non può superare {MaxDaPag.ToString(Application.Current.MoneyDisplayFormatEuro)}.\r\n\r\nProseguo con l'incasso del massimo possibile {MaxDaPag.ToString(Application.Current.MoneyDisplayFormatEuro)}?";
                pag = MaxDaPag;
                PopupNavigation.Instance.PopAsync();
            }
            else
            {
                mess = $"Proseguo con l'incasso di {pag.ToString(Application.Current.MoneyDisplayFormatEuro)}?";
                PopupNavigation.Instance.PopAsync();
            }

            Application.Current.Messages.Query(mess, "Prosegui", "Annulla", () =>
            {
                // The callback sees the capped pag, and a zero or negative amount runs no command,
                // even after confirmation.
                if (pag > 0)
                {
                    scadenListViewModel.RipartisciIncassoCommand?.Execute(pag);
                }
            }, null);
        }
    }
}
