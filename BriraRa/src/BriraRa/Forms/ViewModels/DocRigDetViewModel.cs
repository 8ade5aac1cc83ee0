using System;
using System.Windows.Input;
using One.ViewModels;
using BriraRa.Entities;
using LorleTec.Core.Data;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    /// <summary>
    /// One lot or serial number of a row in the row editor, with the lot's expiry and stock.
    /// </summary>
    public class DocRigDetViewModel : ViewModel
    {
        public DocRigDetViewModel(DocRigDet docRigDet, DateTime dataScadLotto, decimal esisLotto)
        {
            DocRigDet = docRigDet;
            DataScadLotto = dataScadLotto;
            EsisLotto = esisLotto;
        }

        public DocRigDet DocRigDet { get; private set; }

        public DateTime DataScadLotto { get; private set; }

        /// <summary>
        /// SqlDateMin stands for a lot with no expiry.
        /// </summary>
        public bool VisDataScadLotto => DataScadLotto > SqlLiterals.SqlDateMin;

        public decimal EsisLotto { get; private set; }

        public Color BackgroundColor { get; set; }

        public ICommand DeleteCommand { get; set; }
    }
}
