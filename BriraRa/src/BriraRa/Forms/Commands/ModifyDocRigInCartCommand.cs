/*
 * Opens the row editor popup for an existing document row. CanExecute and the IsDocumentRowOpened
 * flag on the shared view model keep one editor open per document. Subclasses can change how the
 * editor page is built.
 */
using System;
using System.Threading.Tasks;
using One.Forms.Commands;
using BriraRa.Forms.ViewModels;
using BriraRa.Repositories;
using BriraRa.Entities;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    internal class ModifyDocRigInCartCommand : AsyncCommand<DocRig>
    {
        protected DocRig parentDocRig;
        protected DocumentViewModel docViewModel;
        protected INavigation navigation;
        /// <summary>
        /// This command should be used one per DocumentViewModel 
        /// just to ensure seriality of rows edition.
        /// </summary>
        public ModifyDocRigInCartCommand(INavigation navigation, DocumentViewModel docViewModel, DocRig parentDocRig) : base()
        {
            this.navigation = navigation;
            this.docViewModel = docViewModel;
            this.parentDocRig = parentDocRig;
        }

        /// <summary>
        /// Also false while any row editor is open on this document, whether opened here or by
        /// another command that sets the same flag.
        /// </summary>
        public override bool CanExecute(DocRig parameter)
        {
            return base.CanExecute(parameter) && !this.docViewModel.IsDocumentRowOpened;
        }

        /// <summary>
        /// Unlike the other commands this runs on the caller's thread; the flag is set
        /// synchronously, so CanExecute turns false before the popup appears.
        /// </summary>
        public override Task Execute(DocRig parameter)
        {
            var tsc = new TaskCompletionSource<Boolean>();
            try
            {
                DocRig docRig = parameter;
                if (docRig != null)
                {
                    this.docViewModel.IsDocumentRowOpened = true;
                    Application.Current.InvokeOnMainThread(async () =>
                    {
                        try
                        {
                            DocumentRowEditPage page = this.CreateDocumentEditPage(docRig);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page);
                            // The returned task completes once the popup has been pushed, not when
                            // the editor closes; a push failure faults it.
                            tsc.SetResult(true);
                        }
                        catch (Exception ex)
                        {
                            tsc.SetException(ex);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return tsc.Task;
        }

        /// <summary>
        /// Subclasses override this to open the editor differently. The default opens it with
        /// copyRig false.
        /// </summary>
        protected virtual DocumentRowEditPage CreateDocumentEditPage(DocRig docRig)
        {
            return new DocumentRowEditPage(this.docViewModel, docRig, copyRig: false);
        }
    }
}
