/*
 * Base for entities keyed by a short company number Az and a short code Cod. Both are marked as
 * key properties, with Az flagged as the company field. Equals tests only for this base type, so
 * keys of different subclasses with the same values compare equal.
 */
using System.Linq.Expressions;

namespace One.Core.Data
{
    public abstract class CompositeKeyAzCodAsShort
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public short Cod { get; set; }

        public CompositeKeyAzCodAsShort(short az, short cod)
        {
            this.Az = az;
            this.Cod = cod;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CompositeKeyAzCodAsShort;

            if (other == null)
                return false;

            // Both parts must match; for example (1, 7) equals (1, 7) but not (1, 8).
            return this.Az == other.Az && this.Cod == other.Cod;
        }

        public override int GetHashCode()
        {
            // Hashes the text "Az-Cod", for example "1-7", so keys that are equal produce the same
            // string.
            return string.Format("{0}-{1}", this.Az, this.Cod).GetHashCode();
        }

        public override string ToString()
        {
            // Puts the runtime subclass name first, for example "[TypeName: Az=1, Cod=7]".
            return string.Format("[{2}: Az={0}, Cod={1}]", this.Az, this.Cod, this.GetType().Name);
        }
    }
}
