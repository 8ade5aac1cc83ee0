using BriraRa.Entities;
using BriraRa.Forms.ViewModels;
using Xamarin.Forms;

namespace BriraRa.Forms.Commands
{
    /// <summary>
    /// Opens the row editor on a copy of a row, which is added as a new row when confirmed. Rows
    /// of a promotion are not copied.
    /// </summary>
    internal class CopyDocRigInCartCommand : ModifyDocRigInCartCommand
    {
        public CopyDocRigInCartCommand(INavigation navigation, DocumentViewModel docViewModel, DocRig parentDocRig)
            : base(navigation, docViewModel, parentDocRig)
        {
        }

        public override bool CanExecute(DocRig parameter)
        {
            return base.CanExecute(parameter) && string.IsNullOrEmpty(parameter?.PromoCod);
        }

        protected override DocumentRowEditPage CreateDocumentEditPage(DocRig docRig)
        {
            return new DocumentRowEditPage(this.docViewModel, docRig, copyRig: true);
        }
    }
}
