/*
 * Holds a lot row for display: code, label, unit, expiry date, stock and quantity. Three
 * constructors feed the same full one, filling in an empty description and the minimum SQL date
 * when no lot entity or date is given. The stored Des merges the description and the code, and
 * VisDataScad hides the expiry when it is the minimum date. StringEsis formats stock with the
 * application's quantity format.
 */
using System;
using BriraRa.Entities;
using BriraRa.Exceptions;
using BriraRa.Repositories;
using Xamarin.Forms;
using SkiaSharp;
using Rg.Plugins.Popup.Services;
using LorleTec.Foundations;

namespace BriraRa.Forms.ViewModels
{
    public class ArticoloLottoViewModel : ObservableObject
    {
        string cod;

        public string Cod
        {
            get { return cod; }
            set
            {
                SetAndNotifyIfChanged(ref cod, value);

            }
        }

        string des;

        public string Des
        {
            get { return des; }
            set
            {
                SetAndNotifyIfChanged(ref des, value);

            }
        }

        private string codUm;

        public string CodUm
        {
            get { return codUm; }
            set
            {
                SetAndNotifyIfChanged(ref codUm, value);
            }
        }

        private DateTime dataScad;

        public DateTime DataScad
        {
            get { return dataScad; }
            set
            {
                SetAndNotifyIfChanged(ref dataScad, value);
            }
        }
        public bool VisDataScad
        {
            get
            {
                // The shorter constructors pass SqlDateMin when no expiry is known, so those rows
                // report false here.
                return DataScad > LorleTec.Core.Data.SqlLiterals.SqlDateMin;
            }
        }
        private decimal esis;
        public decimal Esis
        {
            get { return esis; }
            set
            {
                SetAndNotifyIfChanged(ref esis, value);
            }
        }

        public string StringEsis
        {
            // Builds a composite format at runtime, e.g. a format of "N2" gives "{0:N2}".
            get { return string.Format ("{0:" + Application.Current.QtyDisplayFormat + "}", Esis); }
        }
        private decimal qta;

        public decimal Qta
        {
            get { return qta; }
            set
            {
                SetAndNotifyIfChanged(ref qta, value);
            }
        }

        /// <summary>
        /// Parameters are taken as (qta, esis) but passed on as (esis, qta), matching the full
        /// constructor's order; a null lot yields a null code and description.
        /// </summary>
        public ArticoloLottoViewModel(ArticoloLotto articoloLotto, string codUm, decimal qta, decimal esis = 0) : this(articoloLotto?.Key?.Cod, articoloLotto?.Des, codUm, articoloLotto?.DataScad ?? LorleTec.Core.Data.SqlLiterals.SqlDateMin, esis, qta)
        {
        }

        public ArticoloLottoViewModel(string cod, string codUm, decimal qta, decimal esis = 0) : this(cod, "", codUm, LorleTec.Core.Data.SqlLiterals.SqlDateMin, esis, qta)
        {
        }

        public ArticoloLottoViewModel(string cod, string des, string codUm, DateTime dataScad, decimal esis, decimal qta)
        {
            this.cod = cod;
            // Description "Lotto A" with code "L1" becomes "Lotto A - (L1)"; an empty or null
            // description leaves just "L1". Setting Des later stores the value as given, without
            // this merge.
            if (!String.IsNullOrEmpty(des))
            {
				this.des = $"{des}" + " - (" + cod + ")";
			}
			else
			{
				this.des = cod;
			}
			this.codUm = codUm;
            this.dataScad = dataScad;

            this.qta = qta;
            this.esis = esis;

        }
    }
}
