/*
 * Deletes a document from a grouped document list after the user confirms. Execute runs on a
 * background task, rejects null or locked documents, finds the document's group, then asks for
 * confirmation on the main thread. On "Si" it removes the entry from the list, raises a change for
 * GroupedDocuments, deletes the stored document and broadcasts a deletion message.
 */
using One.Core;
using One.Forms.Commands;
using BriraRa.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    internal class DeleteDocTesCommand : AsyncCommand<DocTesViewModel>
    {
        private DocTesViewModel docTesViewModel;
        private Forms.ViewsModels.DocumentListViewModel viewModel;

        public DeleteDocTesCommand(Forms.ViewsModels.DocumentListViewModel viewModel, DocTesViewModel docTesViewModel) : base()
        {
            this.docTesViewModel = docTesViewModel;
            this.viewModel = viewModel;
        }

        public override Task Execute(DocTesViewModel parameter)
        {
            DocTesViewModel docTesViewModel = parameter;
            return Task.Run(() =>
            {
                try
                {
                    // Locked documents (Bloccato) cannot be deleted and get an info message
                    // instead.
                    if (docTesViewModel != null && !docTesViewModel.Value.Bloccato)
                    {
                        // -1 means the document's key is in no group.
                        int groupIndex = viewModel.GetGroupIndex(viewModel.GroupedDocuments, docTesViewModel.Key);
                        if (groupIndex != -1)
                        {
                            Application.Current.InvokeOnMainThread(() =>
                            {
                                Application.Current.Messages.Query("Sei sicuro di voler eliminare questo documento?", "Si", "No", () =>
                                {
                             
                                    // The item index is looked up only after confirmation, so it
                                    // reflects the list as it stands when the user answers.
                                    int itemIndex = viewModel.GroupedDocuments[groupIndex].IndexOf(docTesViewModel);
                                    // isValidIndex guards against the document having left the
                                    // group while the dialog was open.
                                    if (viewModel.isValidIndex(itemIndex, groupIndex))
                                    {
                                        // The list is updated before the stored document is
                                        // deleted; other pages are then told through
                                        // MessagingCenter, the message object being converted to
                                        // string to serve as the message name.
                                        viewModel.RemoveDocFromCollection(groupIndex, itemIndex, this.docTesViewModel);
                                        viewModel.NotifyPropertyChanged("GroupedDocuments");
                                        new Repositories.DocumentiRepository(Application.Current.One).Delete(docTesViewModel.Value.Key);
                                        Xamarin.Forms.MessagingCenter.Send<Application>(Application.Current, (string)new BriraRa.Messaging.DocumentDeletedMessage());
                                    }
                                    else
                                    {
                                        Application.Current.InvokeOnMainThread(() =>
                                        {
                                            Application.Current.Messages.Info("Documento non trovato");
                                        });
                                    }
                                });
                            });
                        }
                        else
                        {
                            Application.Current.InvokeOnMainThread(() =>
                            {
                                Application.Current.Messages.Info("Gruppo di documenti non trovato");
                            });
                        }
                    }
                    else
                    {
                        Application.Current.InvokeOnMainThread(() =>
                        {
                            Application.Current.Messages.Info("Non è possibile cancellare questo documento");
                        });
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            });
        }

        /// <summary>
        /// Whenever the command starts running it shows the document-opening busy text; when it
        /// stops, the caller's message passes through unchanged.
        /// </summary>
        protected override void SetIsRunning(bool newValue, string message = null)
        {
            if (newValue)
            {
                message = "Apertura documento...";
            }
            base.SetIsRunning(newValue, message);
        }
    }
}
