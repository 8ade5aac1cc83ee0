/*
 * Defines a key of Az, Tipo and Cod, and an entity carrying a description under that key. The key
 * ignores case on both strings in Equals and in GetHashCode, so codes that differ only in case
 * refer to the same record. The entity's text form is Des, and its equality and hash come from the
 * key.
 */
using System;
using One.Common.Entities;
using One.Core.Data;


namespace BriraRa.Entities
{
    public class TbClsAnaKey
    {
        /// <summary>
        /// IsCompanyField marks Az as the company part of the key.
        /// </summary>
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string Tipo { get; set; }

        [KeyProperty]
        public string Cod { get; set; }

        /// <summary>
        /// The default key is Az 0 with Tipo and Cod both "".
        /// </summary>
        public TbClsAnaKey() : this(0, "", "")
        {
        }

        public TbClsAnaKey(short az, string tipo, string cod)
        {
            Az = az;
            Tipo = tipo;
            Cod = cod;
        }

        public override bool Equals(object obj)
        {
            TbClsAnaKey other = obj as TbClsAnaKey;
            if (other == null)
                return false;
            // Az is compared first, then Cod, then Tipo. Each string test uses the current culture
            // and ignores case, so "x" matches "X".
            return (Az == other.Az) && (string.Compare(Cod, other.Cod, true) == 0) && (string.Compare(Tipo, other.Tipo, true) == 0);
        }

        public override int GetHashCode()
        {
            // The hash ignores case, so case-only variants that Equals matches
            // land in the same hash bucket.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}", Az, Tipo, Cod));
        }

        public static readonly AnagKey Empty = new AnagKey();
    }

    [ModelInfo("TbClsAna")]
    public class TbClsAna : OneEntity
    {
        public TbClsAna() : this(new TbClsAnaKey())
        {
        }

        public TbClsAna(TbClsAnaKey key)
        {
            Key = key;
        }

        [CompositeKeyProperty]
        public TbClsAnaKey Key { get; protected set; }

        [DataProperty]
        public string Des { get; set; }

        public override string ToString()
        {
            // A null Des prints as "".
            return string.Format("{0}", Des);
        }

        public override bool Equals(object obj)
        {
            TbClsAna other = obj as TbClsAna;
            if ((object)other == null)
                return false;

            // The comparison is the reverse way round, calling other.Key.Equals(Key). For this key
            // type the result is the same.
            return other.Key.Equals(Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
