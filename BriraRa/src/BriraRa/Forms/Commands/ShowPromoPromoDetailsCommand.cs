/*
 * Supplies the view model step of the base promo command from the article's promotion and the
 * current document view model, without the article itself.
 */
using One.Core;
using One.Forms.Commands;
using BriraRa.Constants;
using BriraRa.Forms.ViewModels;
using LorleTec = LorleTec.Reports;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Promo details built from the article's promotion.
    /// </summary>
    class ShowPromoPromoDetailsCommand : ShowPromoDetailsCommand
    {
        public ShowPromoPromoDetailsCommand(INavigation navigation, DocumentViewModel documentViewModel = null) : base(navigation, documentViewModel)
        {
        }

        protected override PromoPageViewModel CreatePageViewModel(ArticoloViewModel articoloViewModel)
        {
            // DocumentViewModel is read on each execution, so it stays null if the command was
            // built without one and never set.
            return new PromoPageViewModel(articoloViewModel.Promo, DocumentViewModel);
        }
    }
}
