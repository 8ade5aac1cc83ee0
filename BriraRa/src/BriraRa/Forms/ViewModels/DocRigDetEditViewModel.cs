using One.ViewModels;
using BriraRa.Entities;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// The lot or serial number being entered in the row editor, before it is saved as a detail
    /// of the row.
    /// </summary>
    public class DocRigDetEditViewModel : ViewModel
    {
        private string codLotto = "";
        private string codMatr = "";
        private string codUm = "";
        private decimal qta;

        public string CodLotto
        {
            get => codLotto;
            set => SetAndNotifyIfChanged(ref codLotto, value);
        }

        public string CodMatr
        {
            get => codMatr;
            set => SetAndNotifyIfChanged(ref codMatr, value);
        }

        public string CodUm
        {
            get => codUm;
            set => SetAndNotifyIfChanged(ref codUm, value);
        }

        public decimal Qta
        {
            get => qta;
            set => SetAndNotifyIfChanged(ref qta, value);
        }

        /// <summary>
        /// Loads a detail chosen in the list for editing; no detail leaves the values as they are.
        /// </summary>
        public void SetProperties(DocRigDet docRigDet)
        {
            if (docRigDet != null)
            {
                CodLotto = docRigDet.CodLotto;
                CodMatr = docRigDet.CodMatr;
                CodUm = docRigDet.CodUm;
                Qta = docRigDet.Qta;
            }
        }
    }
}
