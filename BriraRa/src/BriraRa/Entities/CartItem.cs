/*
 * Keeps one cart line for an article: the document unit and quantity, the warehouse quantity, the
 * price, six percentage discounts and the resulting amount, and raises a property notification on
 * each change. Setting the document unit or quantity reconverts the warehouse quantity. Setting
 * that quantity, the price or any discount recomputes the amount through the static calculation at
 * the end, so one edit can raise several notifications in a chain. An optional DocRig holds
 * committed values: CancelEdit reloads the line from it and ConfirmEdit writes the line back into
 * it.
 */
using System;
using System.Linq.Expressions;
using One.Core.Data;
using LorleTec.Foundations;

namespace BriraRa.Entities
{
    public class CartItem : Articolo
    {
        /// <summary>
        /// Starts empty, so the article constructor's first non-empty unit assignment counts as a
        /// change and runs the quantity conversion.
        /// </summary>
        private string codUmDoc = "";
        private decimal qtaDoc;
        private decimal qtaMag;
        private decimal prz;
        private decimal sco1;
        private decimal sco2;
        private decimal sco3;
        private decimal sco4;
        private decimal sco5;
        private decimal sco6;
        private decimal imp;
        private DocRig docRig;
        /// <summary>
        /// Decimal count passed to the unit conversion; it stays -1 unless the article constructor
        /// reads it from the application options.
        /// </summary>
        private int nrDecs = -1;

        public DocRig DocRig
        {
            set { docRig = value; }
            get { return docRig; }
        }

        public string CodUmDoc
        {
            get { return codUmDoc; }
            set
            {
                if (codUmDoc != value)
                {
                    codUmDoc = value;
                    NotifyPropertyChanged(() => CodUmDoc);
                    // Reconverts using the new unit and the current document quantity; the current
                    // warehouse quantity is passed in as well.
                    QtaMag = ArticoloUm.ConvertToUm1(Key.Az, CodArt, CodUm, CodUmDoc, qtaDoc, QtaMag, nrDecs);
                }
            }
        }

        public decimal QtaDoc
        {
            get { return qtaDoc; }
            set
            {
                if (qtaDoc != value)
                {
                    qtaDoc = value;
                    // The new warehouse quantity leads to a new amount before this property's own
                    // notification is raised.
                    QtaMag = ArticoloUm.ConvertToUm1(Key.Az, CodArt, CodUm, CodUmDoc, qtaDoc, QtaMag, nrDecs);
                    NotifyPropertyChanged(() => QtaDoc);
                }
            }
        }

        public decimal QtaMag
        {
            get { return qtaMag; }
            set
            {
                if (qtaMag != value)
                {
                    qtaMag = value;

                    // Every input of the amount recomputes it at once, so callers never set Imp
                    // themselves; Prz and Sco1 to Sco6 follow the same pattern.
                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => QtaMag);
                }
            }
        }

        public decimal Prz
        {
            get { return prz; }
            set
            {
                if (prz != value)
                {
                    prz = value;

                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => Prz);
                }
            }
        }

        public decimal Sco1
        {
            get { return sco1; }
            set
            {
                if (sco1 != value)
                {
                    sco1 = value;

                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => Sco1);
                }
            }
        }
        public decimal Sco2
        {
            get { return sco2; }
            set
            {
                if (sco2 != value)
                {
                    sco2 = value;

                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => Sco2);
                }
            }
        }
        public decimal Sco3
        {
            get { return sco3; }
            set
            {
                if (sco3 != value)
                {
                    sco3 = value;

                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => Sco3);
                }
            }
        }
        public decimal Sco4
        {
            get { return sco4; }
            set
            {
                if (sco4 != value)
                {
                    sco4 = value;

                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => Sco4);
                }
            }
        }
        public decimal Sco5
        {
            get { return sco5; }
            set
            {
                if (sco5 != value)
                {
                    sco5 = value;

                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => Sco5);
                }
            }
        }
        public decimal Sco6
        {
            get { return sco6; }
            set
            {
                if (sco6 != value)
                {
                    sco6 = value;

                    Imp = CalcolaImp();
                    NotifyPropertyChanged(() => Sco6);
                }
            }
        }

        public decimal Imp
        {
            get { return imp; }
            // Private, so the amount changes only through recalculation or CancelEdit.
            private set
            {
                if (imp != value)
                {
                    imp = value;
                    NotifyPropertyChanged(() => Imp);
                }
            }
        }

        public Cart Parent { get; set; }

        public CartItem()
        {
            // Each value equals the field's default of zero, so the change checks skip and no
            // notification or recalculation happens.
            QtaDoc = 0;
            QtaMag = 0;
            Prz = 0;
        }

        public CartItem(Articolo art) : base(new ArticoloKey(art.Key.Az, art.Key.Cod), art.DefaultListino)
        {
            art.CopyTo(this, CopyMode.Cloned);
            Prz = art.DefaultListino.Prz;
            Sco1 = art.DefaultListino.Sco1;
            Sco2 = art.DefaultListino.Sco2;
            Sco3 = art.DefaultListino.Sco3;
            Sco4 = art.DefaultListino.Sco4;
            Sco5 = art.DefaultListino.Sco5;
            Sco6 = art.DefaultListino.Sco6;
            Gruppo = art.Gruppo;

            NomeImmagine = art.NomeImmagine;
            Preferito = art.Preferito;

            // Read before CodUmDoc is assigned below, because that assignment runs the conversion
            // that uses this count. The price and discounts above are set while the quantity is
            // still zero, so the amount stays zero until a quantity arrives.
            nrDecs = Application.Current.Options.NrDecQta;

            // A non-zero option forces the main unit; otherwise the sales unit is used when
            // present, with the main unit as fallback.
            if (Application.Current.Options.PropUmPrinc != 0)
                CodUmDoc = art.CodUm;
            else
            {
                if (!string.IsNullOrEmpty(art.CodUmVen)) CodUmDoc = art.CodUmVen;
                else CodUmDoc = art.CodUm;
            }
        }

        public override string ToString()
        {
            return $"{Key.Cod} {Des} ({QtaMag} / {Prz}€)";
        }

        /// <summary>
        /// It copies the original values saved in the DocRig
        /// </summary>
        public void CancelEdit()
        {
            // Order matters: the unit and quantity setters each recompute QtaMag, then the stored
            // QtaMag overrides that result. The price and discount setters recompute Imp, and the
            // final line replaces it with the stored amount.
            if (docRig != null)
            {
                CodUmDoc = docRig.CodUm;
                QtaDoc = docRig.Qta;
                QtaMag = docRig.QtaMag;
                Prz = docRig.Prz;
                Sco1 = docRig.Sco1;
                Sco2 = docRig.Sco2;
                Sco3 = docRig.Sco3;
                Sco4 = docRig.Sco4;
                Sco5 = docRig.Sco5;
                Sco6 = docRig.Sco6;
                Imp = docRig.Imp;
            }
        }

        /// <summary>
        /// All referenced the DocRig will be updated 
        /// </summary>
        public void ConfirmEdit()
        {
            // Copies the backing fields straight into the DocRig, so nothing on this item is
            // recomputed or notified on the way.
            if (docRig != null)
            {
                docRig.CodUm = codUmDoc;
                docRig.Qta = qtaDoc;
                docRig.QtaMag = qtaMag;
                docRig.Prz = prz;
                docRig.Sco1 = sco1;
                docRig.Sco2 = sco2;
                docRig.Sco3 = sco3;
                docRig.Sco4 = sco4;
                docRig.Sco5 = sco5;
                docRig.Sco6 = sco6;
                docRig.Imp = imp;
            }
        }

        private decimal CalcolaImp()
        {
            // Passes zero for both document-level discounts, so only this line's price, discounts
            // and warehouse quantity shape the amount. The net-price output is discarded.
            decimal rettImp = 0;
            decimal retPrzNetto = Prz;
            CalcolaImp(0, 0, Prz, Sco1, Sco2, Sco3, Sco4, Sco5, Sco6, QtaMag, out retPrzNetto, out rettImp);
            return rettImp;
        }

        internal static void CalcolaImp(
                    decimal docScoComm, decimal docSco1, decimal rigPrz, decimal rigSco1, decimal rigSco2,
                    decimal rigSco3, decimal rigSco4, decimal rigSco5, decimal rigSco6, decimal rigQtaMag,
                    out decimal rigPrzNetto, out decimal rigImp)
        {
            // Discounts compound rather than add: price 10, quantity 3, Sco1 10 and Sco2 5 give 30
            // × 0.90 × 0.95 = 25.65. A discount of 100 zeroes the amount, and one above 100 makes
            // it negative.
            decimal impLordo = (rigPrz * rigQtaMag)
                                * (100 - rigSco1) / 100
                                * (100 - rigSco2) / 100
                                * (100 - rigSco3) / 100
                                * (100 - rigSco4) / 100
                                * (100 - rigSco5) / 100
                                * (100 - rigSco6) / 100;

            // The line amount is rounded before the document discounts apply, and the result is
            // rounded again after them.
            impLordo = impLordo.MoneyRound();

            decimal imponibile = impLordo * (100 - docScoComm) / 100
                                         * (100 - docSco1) / 100;

            rigImp = imponibile.MoneyRound();

            // With zero quantity there is nothing to divide by, so the amount itself is returned
            // as the net price. For example, 25.65 over 3 gives a net price of 8.55.
            if (rigQtaMag != 0)
                rigPrzNetto = (rigImp / rigQtaMag).MoneyRound(6);
            else
                rigPrzNetto = rigImp.MoneyRound(6);
        }
    }
}
