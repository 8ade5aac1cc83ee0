/*
 * A key for one document line, built from company, type, year, series, number and line number.
 * Each of these is marked as a key property, with Az flagged as the company field. Equals compares
 * the numbers exactly and Tipo and Serie without regard to case. GetHashCode matches that, so the
 * key can be used in hashed collections.
 */
namespace BriraRa.Entities
{
    public class DocRigKey
    {
        /// <summary>
        /// Leaves Tipo and Serie null and the numbers zero.
        /// </summary>
        public DocRigKey() { }
        public DocRigKey(short az, string tipo, short anno, string serie, int nr, int riga)
        {
            Az = az;
            Tipo = tipo;
            Anno = anno;
            Serie = serie;
            Nr = nr;
            Riga = riga;
        }

        [One.Core.Data.KeyPropertyAttribute(IsCompanyField=true)]
        public short Az
        { get; set; }

        [One.Core.Data.KeyPropertyAttribute]
        public string Tipo
        { get; set; }

        [One.Core.Data.KeyPropertyAttribute]
        public short Anno
        { get; set; }

        [One.Core.Data.KeyPropertyAttribute]
        public string Serie
        { get; set; }

        [One.Core.Data.KeyPropertyAttribute]
        public int Nr
        { get; set; }

        [One.Core.Data.KeyPropertyAttribute]
        public int Riga
        { get; set; }

        // Override
        public override bool Equals(object obj)
        {
            // Any object that is not a DocRigKey, and null, compares unequal.
            DocRigKey other = obj as DocRigKey;

            if (other == null)
            {
                return false;
            }

            // string.Compare with ignoreCase uses the current culture. Two null strings compare
            // equal, and null against text compares unequal.
            return (((
                this.Riga == other.Riga &&
                this.Nr == other.Nr &&
                this.Anno == other.Anno &&
                this.Az == other.Az &&
                string.Compare(this.Tipo, other.Tipo, true) == 0 &&
                string.Compare(this.Serie, other.Serie, true) == 0)));
        }

        // Override
        public override int GetHashCode()
        {
            // Hash is built from the same six fields as Equals. The string is hashed without regard
            // to case, so keys that Equals treats as equal hash alike.
            return System.StringComparer.CurrentCultureIgnoreCase.GetHashCode(string.Format("{0}.{1}.{2}.{3}.{4}.{5}", Riga, Nr, Serie, Anno, Tipo, Az));
        }
    }
}
