/*
 * Presents a net-price promotion line whose price may be edited depending on the EditPrzPromo
 * option, and adds it to a document as two rows. The editable state drives the price label's
 * style: blue and underlined when editable, plain black under EditField.Divieto. PrzPromo starts
 * at PrzNettoPromo, the promo row price passed through DocRig.CalcolaImp with all six discounts at
 * zero, and ResetPrzPromoCommand restores it when editing is allowed. AddToDocument checks
 * quantity and price, lets the base class add its row, then appends a linked net-price row.
 */
using BriraRa.Constants;
using BriraRa.Entities;
using One.Core;
using System.Windows.Input;
using Xamarin.Forms;

namespace BriraRa.Forms.ViewModels
{
    public class PromoPrezzoNettoViewModel : PromoViewModel
    {
        private decimal przPromo;
        public Xamarin.Forms.TextDecorations InfoPrezzoDecor
        {
            get
            {
                return (PrzPromoEditable == false) ? Xamarin.Forms.TextDecorations.None : Xamarin.Forms.TextDecorations.Underline;
            }
        }

        public Xamarin.Forms.Color InfoPrezzoColor
        {
            get
            {
                return (PrzPromoEditable == false) ? Xamarin.Forms.Color.Black : Xamarin.Forms.Color.Blue;
            }
        }

        public PromoPrezzoNettoViewModel(Promo promo, PromoRig promoRig, Listino listinoStandard) : base(promo, promoRig, listinoStandard)
        {
            PrzPromo = PrzNettoPromo;

            ResetPrzPromoCommand = new Command(() =>
            {
                if (Application.Current.Options.EditPrzPromo != EditField.Divieto)
                    PrzPromo = PrzNettoPromo;
            });
        }

        public ICommand ResetPrzPromoCommand { get; private set; }

        public bool PrzPromoEditable { get { return Application.Current.Options.EditPrzPromo != EditField.Divieto; } }

        public virtual decimal PrzPromo { get { return przPromo; } set { SetAndNotifyIfChanged(ref przPromo, value); } }

        public virtual decimal PrzNettoPromo
        {
            get
            {
                decimal prz = 0, sco1 = 0, sco2 = 0, sco3 = 0, sco4 = 0, sco5 = 0, sco6 = 0;
                prz = PromoRig.Prz;
                sco1 = 0;
                sco2 = 0;
                sco3 = 0;
                sco4 = 0;
                sco5 = 0;
                sco6 = 0;

                decimal przNetto;
                DocRig.CalcolaImp(0, 0, prz, sco1, sco2, sco3, sco4, sco5, sco6, 1, out przNetto, out _, out przNetto);

                return przNetto;
            }
        }

        public override DocRig AddToDocument(DocumentViewModel documentModel, string codUm, string codUmMag, decimal qta, decimal qtaMag)
        {
            if (qtaMag <= 0)
                throw new WarningException("Quantità non valida");

            // With PromoRig.QtaMag 10, a stock quantity of 6 is rejected and 10 passes.
            if (qtaMag < PromoRig.QtaMag)
                throw new WarningException(string.Format("Promo non applicabile per quantità inferiori a {0}", PromoRig.QtaMag));

            // Under EditField.Maggiorazione the price may only be raised, so a PrzPromo below the
            // promo price is rejected.
            if (Application.Current.Options.EditPrzPromo == EditField.Maggiorazione && PrzPromo < PromoRig.Prz)
                throw new WarningException(string.Format("Prezzo non applicabile perché inferiore al prezzo della Promo: {0:#,###,##0.00} €", PromoRig.Prz));


            DocRig rowPromo = base.AddToDocument(documentModel, codUm, codUmMag, qta, qtaMag);

            DocRig row = documentModel.Doc.NewRow();

            // The new row points back to the base row through its line number in RigaCol.
            row.RigaCol = rowPromo.Key.Riga;
            row.CodArt = PromoRig.CodArt;
            row.DesArt = PromoRig.Articolo.Des;

            row.PromoCod = PromoRig.Key.Cod;
            row.PromoRiga = PromoRig.Key.Riga;
            row.FlgPrzNetto = true;

            row.TipoOmag = PromoRig.TipoOmag;
            row.CodUmMag = codUmMag;
            if (row.CodUm != row.CodUmMag)
            {
                row.QtaMag = qtaMag;
            }
            else
            {
                row.QtaMag = qta;
            }
            row.CodUm = codUm;
            row.Qta = qta;

            // The row carries the possibly edited PrzPromo with every discount zeroed and
            // FlgPrzNetto set.
            row.Prz = PrzPromo;
            row.Sco1 = 0;
            row.Sco2 = 0;
            row.Sco3 = 0;
            row.Sco4 = 0;
            row.Sco5 = 0;
            row.Sco6 = 0;

            documentModel.AddRow(row);

            // Warnings from CheckAddItem are shown one per line but do not stop the add.
            documentModel.CheckAddItem(row.Articolo, out var warnings);
            if (warnings.Count > 0)
            {
                Services.Messages.Info(this, new DisplayMessage() { Message = string.Join(System.Environment.NewLine, warnings) });
            }

            // The base row, not the net-price row, is returned.
            return rowPromo;
        }
    }
}
