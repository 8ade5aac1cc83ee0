/*
 * Adds an article to the current document by opening a row editor popup for it instead of adding a
 * row directly. Execute runs on a background task and checks three things: that the document
 * allows row changes, that an article was passed, and that the view model accepts one unit of it.
 * It then pushes DocumentRowEditPage on the main thread and blocks until the push finishes. Any
 * messages from the check are shown as info, whether or not the editor opens.
 */
using System;
using System.Threading.Tasks;
using One.Forms.Commands;
using BriraRa.Forms.ViewModels;
using System.Linq;
using BriraRa.Repositories;
using BriraRa.Entities;
using Xamarin.Forms;
using System.Collections.Generic;
using One.Core;
using BriraRa.Constants;

namespace BriraRa.Forms.Commands
{
    internal class AddCustomDocRigToCartCommand : AsyncCommand<object>
    {
        private DocumentViewModel docViewModel;
        private INavigation navigation;

        public AddCustomDocRigToCartCommand(INavigation navigation, DocumentViewModel docViewModel) : base()
        {
            this.docViewModel = docViewModel;
            this.navigation = navigation;
        }

        /// <summary>
        /// Refuses to run while the view model reports a row editor open, so two editors for the
        /// same document cannot be stacked.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return base.CanExecute(parameter) && !this.docViewModel.IsDocumentRowOpened;
        }

        public override Task Execute(object parameter)
        {
            return Task.Run(() =>
            {
                try
                {
                    List<string> messages;
                    ArticoloViewModel articolo = (ArticoloViewModel)parameter;
                    if (this.docViewModel != null && this.docViewModel.Doc.CanModifyRows && articolo != null)
                    {
                        // Availability is checked for one unit.
                        var qta = 1;
                        if (this.docViewModel.CanAddItem(articolo, qta, out messages))
                        {
                            var tsc = new TaskCompletionSource<object>();

                            // Set before the popup is pushed, so CanExecute already returns false
                            // while the push is still in progress.
                            this.docViewModel.IsDocumentRowOpened = true;
                            Application.Current.InvokeOnMainThread(async () =>
                            {
                                try
                                {
                                    DocumentRowEditPage page = new DocumentRowEditPage(this.docViewModel, articolo);
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
                                    if (messages.Count > 0)
                                    {
                                        Services.Messages.Info(this, new DisplayMessage { Message = String.Join(Environment.NewLine, messages) });
                                    }
                                    tsc.SetResult(page);
                                }
                                catch (Exception ex)
                                {
                                    tsc.SetException(ex);
                                }
                            });

                            // Blocks the background task until the main-thread callback has pushed
                            // the page or failed; a push failure resurfaces here wrapped in an
                            // AggregateException.
                            tsc.Task.Wait();
                        }
                        else
                        {
                            if (messages.Count > 0)
                            {
                                Services.Messages.Info(this, new DisplayMessage { Message = String.Join(Environment.NewLine, messages) });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }
    }
}
