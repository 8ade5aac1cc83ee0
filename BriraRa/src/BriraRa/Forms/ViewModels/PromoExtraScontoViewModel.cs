/*
 * Builds a promo line that applies an extra discount. It works out a per-unit net price from the
 * promo row's price and six discounts, falling back to the standard price list. The user may edit
 * that price or reset it, but only when the application options allow price editing. Adding to a
 * document first checks the quantity and, in the Maggiorazione mode, the edited price. It then
 * calls the base class to add its row and appends a second row, linked back to that one, which
 * carries the promo article, its discounts or price, its gift type and its VAT code.
 */
using One.Core;
using BriraRa.Constants;
using BriraRa.Entities;
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    public class PromoExtraScontoViewModel : PromoViewModel
    {
        public PromoExtraScontoViewModel(Promo promo, PromoRig promoRig, Listino listinoStandard)
            : base(promo, promoRig, listinoStandard)
        {
            // The editable price starts at the computed net price, and the reset command below
            // restores that same value.
            PrzPromo = PrzNettoPromo;
            ResetPrzPromoCommand = new Command(() =>
            {
                // The reset does nothing while editing is set to EditField.None.
                if (Application.Current.Options.EditPrzPromo != EditField.None)
                {
                    PrzPromo = PrzNettoPromo;
                }
            });
        }

        /// <summary>
        /// The underline here and the blue colour below mark the price as editable, following the
        /// same option check as PrzPromoEditable.
        /// </summary>
        public TextDecorations InfoPrezzoDecor { get => PrzPromoEditable ? TextDecorations.Underline : TextDecorations.None; }
        public Color InfoPrezzoColor { get => PrzPromoEditable ? Color.Blue : Color.Black; }
        public ICommand ResetPrzPromoCommand { get; private set; }
        public bool PrzPromoEditable { get => Application.Current.Options.EditPrzPromo != EditField.None; }

        private decimal przPromo;
        public virtual decimal PrzPromo
        {
            get => this.przPromo;
            set => SetAndNotifyIfChanged(ref this.przPromo, value);
        }

        /// <summary>
        /// Recomputed on every read, so it follows the current PromoRig and listinoStandard values.
        /// </summary>
        public virtual decimal PrzNettoPromo
        {
            get
            {
                decimal prz = 0, sco1 = 0, sco2 = 0, sco3 = 0, sco4 = 0, sco5 = 0, sco6 = 0;

                // A nonzero promo price wins, and the list discounts are then ignored. Only a zero
                // promo price lets the standard list supply the price and all six discounts. With
                // no list either, the price stays 0.
                if (PromoRig.Prz != Decimal.Zero)
                {
                    prz = PromoRig.Prz;
                }
                else if (listinoStandard != null)
                {
                    prz = listinoStandard.Prz;
                    sco1 = listinoStandard.Sco1;
                    sco2 = listinoStandard.Sco2;
                    sco3 = listinoStandard.Sco3;
                    sco4 = listinoStandard.Sco4;
                    sco5 = listinoStandard.Sco5;
                    sco6 = listinoStandard.Sco6;
                }

                // Each nonzero promo discount overrides the list value, and a zero keeps it. For
                // example, promo Prz 0 with list Prz 100 and Sco1 10, plus promo Sco2 5, gives prz
                // 100, sco1 10 and sco2 5.
                if (PromoRig.Sco1 != Decimal.Zero)
                {
                    sco1 = PromoRig.Sco1;
                }
                if (PromoRig.Sco2 != Decimal.Zero)
                {
                    sco2 = PromoRig.Sco2;
                }
                if (PromoRig.Sco3 != Decimal.Zero)
                {
                    sco3 = PromoRig.Sco3;
                }
                if (PromoRig.Sco4 != Decimal.Zero)
                {
                    sco4 = PromoRig.Sco4;
                }
                if (PromoRig.Sco5 != Decimal.Zero)
                {
                    sco5 = PromoRig.Sco5;
                }
                if (PromoRig.Sco6 != Decimal.Zero)
                {
                    sco6 = PromoRig.Sco6;
                }

                // The value that DocRig.CalcolaImp leaves in przFin is the result, and temp is not
                // used.
                DocRig.CalcolaImp(
                    0, 0,
                    prz, sco1, sco2, sco3, sco4, sco5, sco6,
                    1,
                    out decimal przFin, out decimal temp, out przFin);

                return przFin;
            }
        }

        public override DocRig AddToDocument(DocumentViewModel documentModel, String codUm, String codUmMag, Decimal qta, Decimal qtaMag)
        {
            // Zero or negative quantities are rejected before anything is added.
            if (qta <= decimal.Zero)
            {
                throw new WarningException("Quantità non valida");
            }
            // A quantity below the promo minimum throws. With QtaMag 6, a qta of 4 fails while 6
            // passes.
            if (qta < PromoRig.QtaMag)
            {
                throw new WarningException($"Promo non applicabile per quantità inferiori a {PromoRig.QtaMag}");
            }

            // Only the Maggiorazione mode forbids a price below PromoRig.Prz, and other edit modes
            // accept lower prices.
            if (Application.Current.Options.EditPrzPromo == EditField.Maggiorazione
                && PrzPromo < PromoRig.Prz)
            {
                throw new WarningException($"Prezzo non applicabile perché inferiore al prezzo della Promo: {PromoRig.Prz:#,###,##0.00} €");
            }

            // codUm and qta are passed for both the sale and stock arguments, so codUmMag and
            // qtaMag are not used here.
            DocRig baseRow = base.AddToDocument(documentModel, codUm, codUm, qta, qta);

            DocRig newRow = documentModel.Doc.NewRow();
            // RigaCol links the new row to the base row's line number.
            newRow.RigaCol = baseRow.Key.Riga;
            newRow.CodArt = PromoRig.CodArt;
            newRow.DesArt = PromoRig.Articolo.Des;
            newRow.PromoCod = PromoRig.Key.Cod;
            newRow.PromoRiga = PromoRig.Key.Riga;
            newRow.CodUm = newRow.CodUmMag = PromoRig.Articolo.CodUm;
            newRow.Qta = newRow.QtaMag = qta;

            // Nonzero promo discounts replace the row's own. A nonzero PrzPromo, a net price that
            // already carries them, then becomes the row price with all discounts cleared, so
            // they are not applied twice.
            if (PromoRig.Sco1 != Decimal.Zero)
            {
                newRow.Sco1 = PromoRig.Sco1;
            }
            if (PromoRig.Sco2 != Decimal.Zero)
            {
                newRow.Sco2 = PromoRig.Sco2;
            }
            if (PromoRig.Sco3 != Decimal.Zero)
            {
                newRow.Sco3 = PromoRig.Sco3;
            }
            if (PromoRig.Sco4 != Decimal.Zero)
            {
                newRow.Sco4 = PromoRig.Sco4;
            }
            if (PromoRig.Sco5 != Decimal.Zero)
            {
                newRow.Sco5 = PromoRig.Sco5;
            }
            if (PromoRig.Sco6 != Decimal.Zero)
            {
                newRow.Sco6 = PromoRig.Sco6;
            }
            if (PrzPromo != 0)
            {
                newRow.Prz = PrzPromo;
                newRow.Sco1 = newRow.Sco2 = newRow.Sco3 = newRow.Sco4 = newRow.Sco5 = newRow.Sco6 = 0;
            }
            newRow.TipoOmag = PromoRig.TipoOmag;

            // The promo VAT code is applied only when it is non-empty and not "0". Otherwise the
            // row keeps the code it was created with.
            if (!string.IsNullOrEmpty(PromoRig.CodIva) && PromoRig.CodIva != "0")
            {
                newRow.CodIva = PromoRig.CodIva;
            }

            documentModel.AddRow(newRow);

            // The caller gets the base row, not the promo row added just above.
            return baseRow;
        }
    }
}
