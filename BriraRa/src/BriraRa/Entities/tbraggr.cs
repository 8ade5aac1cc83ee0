/*
 * Defines an entity under a key of Az, a byte Tipo and a string Cod, with a description, a CodCol
 * column and an order number. These data properties are plain auto-properties with no change
 * notification. The entity's equality and hash come from the key. The key compares Cod without
 * regard to case and hashes it to match.
 */
using One.Common.Entities;
using One.Core.Data;
using System;


namespace BriraRa.Entities
{
    [ModelInfo("TbRaggr")]
    public class TbRaggr : OneEntity
    {
        public TbRaggr() : this(new TbRaggrKey()) { }

        public TbRaggr(TbRaggrKey key)
        {
            Key = key;
        }

        [CompositeKeyProperty]
        public TbRaggrKey Key { get; protected set; }

        [DataProperty] public string Des { get; set; }
        /// <summary>
        /// CodCol and Ord are auto-properties, so setting them raises no notification.
        /// </summary>
        [DataProperty] public string CodCol { get; set; }
        [DataProperty] public int Ord { get; set; }

        public override string ToString()
        {
            // For example, Tipo 2, Cod "X" and Des "Y" give "2-X-Y".
            return string.Format("{0}-{1}-{2}", Key.Tipo, Key.Cod, Des);
        }

        public override bool Equals(object obj)
        {
            TbRaggr other = obj as TbRaggr;
            if ((object)other == null)
                return false;
            return Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }

    public class TbRaggrKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public byte Tipo { get; set; }

        [KeyProperty]
        public string Cod { get; set; }

        public TbRaggrKey() : this(0, 0, "")
        {
        }

        public TbRaggrKey(short az, byte tipo, string cod)
        {
            Az = az;
            Tipo = tipo;
            Cod = cod;
        }

        public override bool Equals(object obj)
        {
            TbRaggrKey other = obj as TbRaggrKey;
            if (other == null)
                return false;
            // Tipo is compared as a number. Cod is compared with the current culture, ignoring
            // case.
            return (Az == other.Az) && (Tipo == other.Tipo) && (string.Compare(Cod, other.Cod, true) == 0);
        }

        /// <summary>
        /// For example, Az 1 and Tipo 2 hash the text "1-2", and the result is XORed with the
        /// case-insensitive hash of Cod. A null Cod adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash is built from the text form of Az and Tipo. It ignores case on Cod,
            // as Equals does.
            return string.Format("{0}-{1}", Az, Tipo).GetHashCode()
                ^ (Cod == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Cod));
        }

        /// <summary>
        /// One shared instance equal to a default-constructed key, with Az 0, Tipo 0 and Cod "".
        /// </summary>
        public static readonly TbRaggrKey Empty = new TbRaggrKey();
    }
}
