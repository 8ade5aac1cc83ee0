/*
 * Holds a keyed record with lot, serial, unit and CodAlt codes and three quantities (Qta, QtaMag,
 * QtaAnag). DocRigDetKey compares and hashes its seven parts, Tipo and Serie regardless of case.
 * The entity's equality and hash come from its key, so two entities are equal when their keys are.
 * Each data property raises change notification through SetAndNotifyIfChanged when it is set.
 */
using One.Common.Entities;
using One.Core.Data;
using System;

namespace BriraRa.Entities
{
    public class DocRigDetKey
    {
        /// <summary>
        /// Leaves every part at its default, with Tipo and Serie null; Equals and GetHashCode both
        /// accept null strings.
        /// </summary>
        public DocRigDetKey()
        {
        }

        public DocRigDetKey(short az, string tipo, short anno, string serie, int nr, int riga, int subRiga)
        {
            this.Az = az;
            this.Tipo = tipo;
            this.Anno = anno;
            this.Serie = serie;
            this.Nr = nr;
            this.Riga = riga;
            this.SubRiga = subRiga;
        }

        [KeyProperty(IsCompanyField = true)]
        public Int16 Az { get; set; }
        [KeyProperty]
        public string Tipo { get; set; }
        [KeyProperty]
        public Int16 Anno { get; set; }
        [KeyProperty]
        public string Serie { get; set; }
        [KeyProperty]
        public Int32 Nr { get; set; }
        [KeyProperty]
        public Int32 Riga { get; set; }
        [KeyProperty]
        public Int32 SubRiga { get; set; }

        public override bool Equals(object obj)
        {
            DocRigDetKey key = obj as DocRigDetKey;
            if (key == null)
            {
                return false;
            }
            // Tipo and Serie compare case-insensitively in the current culture. Two nulls are
            // equal, while a null never matches a non-null string.
            return this.SubRiga == key.SubRiga && this.Riga == key.Riga && this.Nr == key.Nr && this.Anno == key.Anno && this.Az == key.Az && string.Compare(this.Tipo, key.Tipo, true) == 0 && string.Compare(this.Serie, key.Serie, true) == 0;
        }

        public override int GetHashCode()
        {
            // Joins the seven parts into one text, with each string replaced by its
            // case-insensitive hash (0 for null), then hashes that text. Keys that Equals calls
            // equal because they differ only in case therefore hash alike.
            return string.Format("{0}.{1}.{2}.{3}.{4}.{5}.{6}", SubRiga, Riga, Nr, Serie == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Serie), Anno, Tipo == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Tipo), Az).GetHashCode();
        }
    }

    [ModelInfo("DocRigDet")]
    public class DocRigDetEntity : OneEntity, IOriginalValues<DocRigDetEntity>
    {
        /// <summary>
        /// Created lazily by OriginalValue as an empty entity with an empty key. Nothing in this
        /// class copies values into it.
        /// </summary>
        private DocRigDetEntity originalValue;
        protected DocRigDetKey key;
        private decimal qta;
        private decimal qtaMag;
        private decimal qtaAnag;

        public virtual DocRigDetEntity OriginalValue
        {
            get
            {
                if (originalValue == null)
                {
                    originalValue = new DocRigDetEntity();
                }
                return originalValue;
            }
        }

        /// <summary>
        /// Starts with a key whose parts are all defaults.
        /// </summary>
        public DocRigDetEntity()
            : this(new DocRigDetKey())
        {

        }

        /// <summary>
        /// Codes start empty rather than null, so a new record carries empty strings until they are
        /// set.
        /// </summary>
        private string codMatr = "";
        private string codLotto = "";
        private string codUm = "";
        private string codUmMag = "";
        private string codUmAnag = "";
        private string codAlt = "";

        public DocRigDetEntity(DocRigDetKey key)
        {
            this.key = key;

        }

        [CompositeKeyProperty]
        public virtual DocRigDetKey Key
        {
            get { return key; }
            // Only this class and its subclasses can replace the key object; ChangeDocNr edits the
            // existing object in place instead.
            protected set { key = value; }
        }

        [DataProperty]
        public virtual string CodLotto
        {
            get { return codLotto; }
            set { this.SetAndNotifyIfChanged(ref codLotto, value); }
        }
        [DataProperty]
        public virtual string CodMatr
        {
            get { return codMatr; }
            set { this.SetAndNotifyIfChanged(ref codMatr, value); }
        }
        [DataProperty]
        public virtual string CodUm
        {
            get { return codUm; }
            set { this.SetAndNotifyIfChanged(ref codUm, value); }
        }
        [DataProperty]
        public virtual decimal Qta
        {
            get { return qta; }
            set { this.SetAndNotifyIfChanged(ref qta, value); }
        }
        [DataProperty]
        public virtual string CodUmMag
        {
            get { return codUmMag; }
            set { this.SetAndNotifyIfChanged(ref codUmMag, value); }
        }
        [DataProperty]
        public virtual decimal QtaMag
        {
            get { return qtaMag; }
            set { this.SetAndNotifyIfChanged(ref qtaMag, value); }
        }
        [DataProperty]
        public virtual string CodUmAnag
        {
            get { return codUmAnag; }
            set { this.SetAndNotifyIfChanged(ref codUmAnag, value); }
        }
        [DataProperty]
        public virtual decimal QtaAnag
        {
            get { return qtaAnag; }
            set { this.SetAndNotifyIfChanged(ref qtaAnag, value); }
        }
        [DataProperty]
        public virtual string CodAlt
        {
            get { return codAlt; }
            set { this.SetAndNotifyIfChanged(ref codAlt, value); }
        }

        /// <summary>
        /// Changes only Nr inside the current key object. Equality and hash come from the key, so
        /// the entity compares and hashes differently afterwards. Any other holder of the same key
        /// object also sees the new number.
        /// </summary>
        public void ChangeDocNr(int newDocNr)
        {
            key.Nr = newDocNr;
        }

        public override int GetHashCode()
        {
            return this.key.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            DocRigDetEntity e = obj as DocRigDetEntity;
            if (e == null)
            {
                return false;
            }
            return this.key.Equals(e.Key);
        }
    }
}
