/*
 * Entity holding four decimal totals per company, account type, account code and destination code,
 * identified by ProgrAnagKey, whose equality and hash ignore case in the two text fields.
 */
using System;
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    public class ProgrAnag : OneEntity
    {
        [CompositeKeyProperty]
        public ProgrAnagKey Key { get; protected set; }

        [DataProperty]
        public decimal TotBVDaFat { get; set; }

        [DataProperty]
        public decimal TotBVImpPag { get; set; }

        [DataProperty]
        public decimal FidoCon { get; set; }

        [DataProperty]
        public decimal FidoRes { get; set; }

        public ProgrAnag() : this(new ProgrAnagKey()) { }

        public ProgrAnag(ProgrAnagKey key)
        {
            Key = key;
        }
    }

    public class ProgrAnagKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string AnaTipo { get; set; }

        [KeyProperty]
        public int AnaCod { get; set; }

        [KeyProperty]
        public string CodDest { get; set; }

        /// <summary>
        /// Leaves AnaTipo and CodDest null and the numbers zero.
        /// </summary>
        public ProgrAnagKey() { }

        public ProgrAnagKey(short az, string anaTipo, int anaCod, string codDest)
        {
            Az = az;
            AnaTipo = anaTipo;
            AnaCod = anaCod;
            CodDest = codDest;
        }

        /// <summary>
        /// Null or another type gives false; two null text fields compare as equal, since
        /// string.Compare treats them so.
        /// </summary>
        public override bool Equals(object obj)
        {
            ProgrAnagKey key = obj as ProgrAnagKey;
            if (key == null)
                return false;

            return Az == key.Az && AnaCod == key.AnaCod && string.Compare(AnaTipo, key.AnaTipo, true) == 0 && string.Compare(CodDest, key.CodDest, true) == 0;
        }

        /// <summary>
        /// Example: AnaTipo "C" and "c" with the other fields alike give the same hash, just as
        /// Equals calls them equal.
        /// </summary>
        public override int GetHashCode()
        {
            // The hash ignores case in the text, matching Equals.
            return StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}.{1}.{2}.{3}", Az, AnaTipo, AnaCod, CodDest));
        }
    }
}
