/*
 * Entity made only of its key: company, warehouse code and article code, with no data properties
 * of its own.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo]
    public class ProgrMag : OneEntity
    {
        public ProgrMag() : this(new ProgrMagKey()) { }

        public ProgrMag(ProgrMagKey key)
        {
            Key = key;
        }

        [CompositeKeyProperty]
        public ProgrMagKey Key { get; protected set; }
    }

    public class ProgrMagKey
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public int CodMag { get; set; }

        [KeyProperty]
        public string CodArt { get; set; }

        /// <summary>
        /// Defaults to company 0, warehouse 0 and an empty article code.
        /// </summary>
        public ProgrMagKey() : this(0, 0, "") { }

        public ProgrMagKey(short az, int codMag, string codArt)
        {
            Az = az;
            CodMag = codMag;
            CodArt = codArt;
        }

        /// <summary>
        /// Numbers must match exactly while CodArt is compared ignoring case; null or another type
        /// gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            ProgrMagKey key = obj as ProgrMagKey;
            if (key == null)
                return false;

            return Az == key.Az && CodMag == key.CodMag && string.Compare(CodArt, key.CodArt, true) == 0;
        }

        /// <summary>
        /// The three fields are joined with hyphens and hashed ignoring case, so keys that Equals
        /// treats as equal get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}-{1}-{2}", Az, CodMag, CodArt));
        }
    }
}
