/*
 * Base for commands that show a promotion popup for an article; subclasses decide which view model
 * to build. Execute builds that view model on a worker thread, then creates and pushes the popup
 * page on the main thread while the worker waits.
 */
using One.Forms.Commands;
using BriraRa.Forms.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    abstract class ShowPromoDetailsCommand : AsyncCommand<ArticoloViewModel>
    {
        INavigation navigation;
        DocumentViewModel documentViewModel;

        public ShowPromoDetailsCommand(INavigation navigation, DocumentViewModel documentViewModel)
        {
            this.navigation = navigation;
            this.documentViewModel = documentViewModel;
        }

        /// <summary>
        /// Settable after construction so one command can follow a changing document.
        /// </summary>
        public DocumentViewModel DocumentViewModel
        {
            get { return documentViewModel; }
            set { this.documentViewModel = value; }
        }

        /// <summary>
        /// Called on a worker thread, not the main thread.
        /// </summary>
        protected abstract PromoPageViewModel CreatePageViewModel(ArticoloViewModel articolo);

        public override Task Execute(ArticoloViewModel parameter)
        {
            // The returned task faults if building the view model or pushing the popup fails.
            return Task.Run(() =>
            {
                PromoPageViewModel viewModel;
                var tsc = new TaskCompletionSource<object>();
                try
                {
                    viewModel = CreatePageViewModel(parameter);
                    Application.Current.InvokeOnMainThread(async () =>
                    {
                        try
                        {
                            var page = new PromoPage(viewModel);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
                            tsc.SetResult(page);
                        }
                        catch (System.Exception e)
                        {
                            tsc.SetException(e);
                        }
                    });
                    // Blocks the worker until the main-thread push ends; a failure there comes
                    // back wrapped in an AggregateException.
                    tsc.Task.Wait();
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            });
        }
    }
}
