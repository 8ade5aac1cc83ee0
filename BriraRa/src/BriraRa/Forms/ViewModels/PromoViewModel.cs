/*
 * Wraps a Promo with its PromoRig and a standard Listino, and can turn the promo into a new row
 * added to a DocumentViewModel.
 */
using System;

namespace BriraRa.Forms.ViewModels
{
    public class PromoViewModel : One.ViewModels.ViewModel
    {
        protected BriraRa.Entities.Listino listinoStandard;

        public PromoViewModel(BriraRa.Entities.Promo promo, BriraRa.Entities.PromoRig promoRig, BriraRa.Entities.Listino listinoStandard)
        {
            this.Promo = promo;
            this.PromoRig = promoRig;
            this.listinoStandard = listinoStandard;
        }
        public BriraRa.Entities.Promo Promo { get; private set; }
        public BriraRa.Entities.PromoRig PromoRig { get; private set; }

        public BriraRa.Entities.Listino ListinoStandard { get; private set; }

        /// <summary>
        /// Builds the row from the document's NewRow with an empty article code, the promo's
        /// description and code, PromoRiga 0 and Evas "S". It floors both quantities at 1, adds the
        /// row through the view model and returns it.
        /// </summary>
        public virtual BriraRa.Entities.DocRig AddToDocument(DocumentViewModel documentModel, string codUm, string codUmMag, Decimal qta, Decimal qtaMag)
        {
            BriraRa.Entities.DocRig row = documentModel.Doc.NewRow();

            row.CodArt = "";
            row.DesArt = Promo.Des;

            row.PromoCod = Promo.Key.Cod;
            row.PromoRiga = 0;

            row.CodUmMag = codUmMag;
            // When the units differ, the stock quantity comes from qtaMag, otherwise from qta.
            // With the same unit and qta 0, both QtaMag and Qta become 1.
            if (codUm != codUmMag)
                row.QtaMag = Math.Max(1m, qtaMag);
            else
                row.QtaMag = Math.Max(1m, qta);

            row.CodUm = codUm;
            row.Qta = Math.Max(1m, qta);
            row.Evas = "S";

            documentModel.AddRow(row);

            return row;
        }
    }
}
