/*
 * Adds a kit promotion to a document: the base class adds the main row, then each promo row
 * becomes a component row linked to it, carrying the article, VAT code, unit, scaled quantity,
 * price and discounts.
 */
using System;
using System.Linq;

using BriraRa.Entities;

namespace BriraRa.Forms.ViewModels
{
    public class PromoKitViewModel : PromoViewModel
    {
        public PromoKitViewModel(Promo promo, PromoRig promoRig, Listino listinoStandard) : base(promo, promoRig, listinoStandard)
        {
        }

        public override DocRig AddToDocument(DocumentViewModel documentModel, string codUm, string codUmMag, decimal qta, decimal qtaMag)
        {
            var docRig = base.AddToDocument(documentModel, codUm, codUmMag, qta, qtaMag);

            foreach (PromoRig componentRig in this.Promo.PromoRigCollection)
            {
                DocRig componentDocRig = documentModel.Doc.NewRow();
                // Links the component to the main row through its Riga, so the base call must run
                // first.
                componentDocRig.RigaCol = docRig.Key.Riga;

                componentDocRig.CodArt = componentRig.CodArt;
                componentDocRig.DesArt = componentRig.Articolo.Des;
                componentDocRig.PromoCod = componentRig.Key.Cod;
                componentDocRig.PromoRiga = componentRig.Key.Riga;

                componentDocRig.TipoOmag = componentRig.TipoOmag;

                // The VAT code is copied only when set and not "0"; otherwise the value from
                // NewRow stays.
                if (!string.IsNullOrEmpty(componentRig.CodIva) && componentRig.CodIva != "0")
                {
                    componentDocRig.CodIva = componentRig.CodIva;
                }

                componentDocRig.CodUm = componentDocRig.CodUmMag = componentRig.Articolo.CodUm;

                // Scales the per-kit quantity by the ordered quantity, with a floor of one: QtaMag
                // 2 and qta 3 give 6, while qta 0 or 0.5 gives 2.
                componentDocRig.Qta = componentDocRig.QtaMag = (componentRig.QtaMag * Math.Max(1, qta));

                componentDocRig.Prz = componentRig.Prz;
                componentDocRig.Sco1 = componentRig.Sco1;
                componentDocRig.Sco2 = componentRig.Sco2;
                componentDocRig.Sco3 = componentRig.Sco3;
                componentDocRig.Sco4 = componentRig.Sco4;
                componentDocRig.Sco5 = componentRig.Sco5;
                componentDocRig.Sco6 = componentRig.Sco6;

                documentModel.AddRow(componentDocRig);
            }

            // Returns only the main row.
            return docRig;
        }
    }
}
