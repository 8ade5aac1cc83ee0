/*
 * Scaden is an entity keyed by company, account, year, series, number and instalment, whose
 * payments come from a lazily loaded ScadenPag list. Each constructor binds it to
 * Application.Current.One at once, so the payment list and ImpPag work without a separate BindTo
 * call. ScadenGroupBase is a grouped view model whose subclasses feed running totals and per-type
 * subtotals, from which it builds its header text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using One.Common.Entities;
using One.Core.Data;

using LorleTec.Core.Data;

using BriraRa.Constants;

namespace BriraRa.Entities
{
    [ModelInfo]
    public class Scaden : OneEntity
    {
        private HasManyRelation<ScadenPag> scadenPagsRelation;

        [CompositeKeyProperty]
        public ScadenKey Key { get; private set; }

        [DataProperty]
        public byte Tipo { get; set; }

        [DataProperty]
        public DateTime DataFat { get; set; }

        [DataProperty]
        public decimal TotFat { get; set; }

        [DataProperty]
        public DateTime DataScad { get; set; }

        [DataProperty]
        public decimal Imp { get; set; }

        [DataProperty]
        public string Saldo { get; set; }

        [DataProperty]
        public bool Ins { get; set; }

        [DataProperty]
        public bool Aut { get; set; }

        /// <summary>
        /// Reading this loads ScadenPags on first use and sums their ImpPag; no payments give zero.
        /// </summary>
        public decimal ImpPag
        {
            get
            {
                return ScadenPags.Sum(pag => pag.ImpPag);
            }
        }

        /// <summary>
        /// A settable value kept apart from ImpPag; nothing here fills it from the payments.
        /// </summary>
        public decimal ImpPagSum { get; set; }

        /// <summary>
        /// Relazione scadenze pagamenti.
        /// </summary>
        public IList<ScadenPag> ScadenPags { get { return scadenPagsRelation.Value; } }

        /// <summary>
        /// Example: Aut true, Tipo 3 and Saldo "s" give false, because the comparison ignores case;
        /// a null Saldo counts as not "S".
        /// </summary>
        public bool IsAutorizzazione { get { return Aut && Tipo > 2 && string.Compare(Saldo, "S", true) != 0; } }

        public Scaden() : this(new ScadenKey()) { }

        public Scaden(ScadenKey key)
        {
            Key = key;
            BindTo(Application.Current.One);
        }

        /// <summary>
        /// The relation is rebuilt on every call; its loader passes this entity to
        /// ScadenPagRepository.GetAll and copies the results into a new list.
        /// </summary>
        public override void BindTo(ILocalStorage storage)
        {
            base.BindTo(storage);

            scadenPagsRelation = new HasManyRelation<ScadenPag>(() =>
            {
                List<ScadenPag> lst = new List<ScadenPag>();
                lst.AddRange(new Repositories.ScadenPagRepository((One.Repositories.OneStorage)storage).GetAll(this));
                return lst;
            });
        }

        public override bool Equals(object obj)
        {
            Scaden scad = obj as Scaden;
            if ((object)scad == null)
                return false;

            return Key.Equals(scad.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }

    public class ScadenKey
    {
        public ScadenKey() : this(0, "", 0, 0, "", 0, 0) { }

        public ScadenKey(short Az, string AnaTipo, int AnaCod, short Anno, string Serie, int Num, short Rata)
        {
            this.Az = Az;
            this.AnaTipo = AnaTipo;
            this.AnaCod = AnaCod;
            this.Anno = Anno;
            this.Serie = Serie;
            this.Num = Num;
            this.Rata = Rata;
        }

        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string AnaTipo { get; set; }

        [KeyProperty]
        public int AnaCod { get; set; }

        [KeyProperty]
        public short Anno { get; set; }

        [KeyProperty]
        public string Serie { get; set; }

        [KeyProperty]
        public int Num { get; set; }

        [KeyProperty]
        public short Rata { get; set; }

        /// <summary>
        /// AnaTipo and Serie are compared with ==, so case matters here; null or another type gives
        /// false.
        /// </summary>
        public override bool Equals(object obj)
        {
            ScadenKey key = obj as ScadenKey;

            if (key == null)
                return false;

            return Az == key.Az && AnaTipo == key.AnaTipo && AnaCod == key.AnaCod && Anno == key.Anno && Serie == key.Serie && Num == key.Num && Rata == key.Rata;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}-{6}", Az, AnaTipo, AnaCod, Anno, Serie, Num, Rata).GetHashCode();
        }
    }

    public abstract class ScadenGroupBase<T> : One.Common.ViewModels.GroupedItemsViewModel<T>
    {
        /// <summary>
        /// Running total per TipoScaden; entries exist only for types passed to AddSubtotal.
        /// </summary>
        private Dictionary<TipoScaden, decimal> subTotals = new Dictionary<TipoScaden, decimal>();
        protected void AddSubtotal(TipoScaden tipo, decimal imp)
        {
            if (subTotals.ContainsKey(tipo))
                subTotals[tipo] += imp;
            else
                subTotals.Add(tipo, imp);
        }

        /// <summary>
        /// Types never added are ignored, and an entry brought to zero stays in the dictionary;
        /// Text skips zero entries.
        /// </summary>
        protected void SubtractSubtotal(TipoScaden tipo, decimal imp)
        {
            if (subTotals.ContainsKey(tipo))
                subTotals[tipo] -= imp;
        }

        /// <summary>
        /// Subclasses keep totScad and totPag up to date; Residuo is their difference, so 500 due
        /// and 200 paid leave 300.
        /// </summary>
        protected decimal totScad = 0;
        public decimal TotScad { get { return totScad; } }

        protected decimal totPag = 0;
        public decimal TotPag { get { return totPag; } }

        public decimal Residuo { get { return totScad - totPag; } }

        public int Ord { get; set; }

        /// <summary>
        /// While the stored text is null the header is built anew on each read and not kept: the
        /// key and TotScad, then one part per nonzero subtotal with its short description, all
        /// formatted with Application.Current.MoneyDisplayFormat. Once a text is set it is returned
        /// instead.
        /// </summary>
        public override string Text
        {
            get
            {
                if (text == null)
                {
                    string text = string.Format("{0} | Totale € {1}", Key, TotScad.ToString(Application.Current.MoneyDisplayFormat));
                    if (subTotals.Count > 0)
                        foreach (KeyValuePair<TipoScaden, decimal> t in subTotals)
                            if (t.Value != decimal.Zero)
                                text += string.Format(" | {0} € {1}", t.Key.ShortDescription(), t.Value.ToString(Application.Current.MoneyDisplayFormat));
                    return text;
                }
                return text;
            }
            set
            {
                base.Text = value;
            }
        }

        /// <summary>
        /// Totals and subtotals are reset along with the items so the header starts again from
        /// zero.
        /// </summary>
        public override void Clear()
        {
            totScad = 0;
            totPag = 0;
            subTotals.Clear();
            base.Clear();
        }

        public ScadenGroupBase(string key) : base(key) { }
    }
}
