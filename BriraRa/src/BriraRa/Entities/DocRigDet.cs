/*
 * A document line whose two quantities stay in step: Qta is in the line unit CodUm and QtaMag is
 * in the stock unit CodUmMag. Setting either one converts it into the other through ArticoloUm for
 * the parent's article. The QtaMag-to-Qta direction runs only when CalcFormulaInv is 0. Either
 * setter then refreshes CodUmAnag and QtaAnag. No conversion runs while Initializing is true. The
 * decimal places come from the parent document's options, or -1 when the parent, document or
 * options is missing.
 */
using LorleTec.Core.Data;
using BriraRa;
using BriraRa.Entities;

namespace BriraRa.Entities
{
    public class DocRigDet : DocRigDetEntity
    {
        public DocRigDet()
        {
            parent = null;
            propQta = false;
        }

        /// <summary>
        /// Stays null after the parameterless constructor, yet the conversions read parent.CodArt,
        /// so it must be set before a quantity changes outside initialization.
        /// </summary>
        private DocRig parent;
        public DocRig Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        private bool propQta;

        public DocRigDet(DocRig parent, DocRigDetKey key, bool propQta = false) : base(key)
        {
            this.parent = parent;
            this.propQta = propQta;
        }

        public override decimal Qta
        {
            get
            {
                return base.Qta;
            }
            set
            {
                // An unchanged value skips every conversion.
                if (value != this.Qta)
                {
                    base.Qta = value;
                    if (!this.Initializing)
                    {
                        // This writes base.QtaMag, not QtaMag, so the QtaMag setter's conversion
                        // back into Qta does not run.
                        base.QtaMag = ArticoloUm.ConvertToUm1(Key.Az, parent.CodArt, this.CodUmMag, this.CodUm,
                                                            Qta, QtaMag, Parent?.Documento?.Options?.DefaultQtyNrDec ?? -1);
                        ConvertQtaToAnag();
                    }
                }
            }
        }

        public override decimal QtaMag
        {
            get
            {
                return base.QtaMag;
            }
            set
            {
                if (value != this.QtaMag)
                {
                    base.QtaMag = value;
                    if (!this.Initializing)
                    {
                        // With any other setting, Qta keeps its value, but the anag fields are
                        // still refreshed from it.
                        if (Application.Current.Options.CalcFormulaInv == 0)
                            base.Qta = ArticoloUm.ConvertToUm2(Key.Az, parent.CodArt, this.CodUm, this.CodUmMag,
                                                                QtaMag, Qta, Parent?.Documento?.Options?.DefaultQtyNrDec ?? -1);
                        ConvertQtaToAnag();
                    }
                }
            }
        }

        private void ConvertQtaToAnag()
        {
            string codUmAnag;
            decimal qtaAnag;
            codUmAnag = "";
            qtaAnag = 0m;
            // A nonzero TipoUm with a successful conversion from QtaMag gives the anag unit. In
            // every other case the line unit and Qta are copied. Documento and Anag are read here
            // without null checks.
            if (parent.Documento.Anag.TipoUm != 0
                && ArticoloUm.ConvertToUmAnag(Key.Az, parent.CodArt, parent.Documento.Anag.TipoUm, this.QtaMag, Parent?.Documento?.Options?.DefaultQtyNrDec ?? -1, out codUmAnag, out qtaAnag))
            {
                this.CodUmAnag = codUmAnag;
                this.QtaAnag = qtaAnag;
            }
            else
            {
                this.CodUmAnag = this.CodUm;
                this.QtaAnag = this.Qta;
            }
        }
    }
}
