/*
 * Base for entities keyed by a short company number Az and an int code Cod. Both are marked as key
 * properties, with Az flagged as the company field. Equals tests only for this base type, so keys
 * of different subclasses with the same values compare equal.
 */
using System.Linq.Expressions;

namespace One.Core.Data
{
    public abstract class CompositeKeyAzCodAsInt
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public int Cod { get; set; }

        public CompositeKeyAzCodAsInt(short az, int cod)
        {
            this.Az = az;
            this.Cod = cod;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CompositeKeyAzCodAsInt;

            if (other == null)
                return false;

            // Both parts must match; for example (1, 25) equals (1, 25) but not (2, 25).
            return this.Az == other.Az && this.Cod == other.Cod;
        }

        public override int GetHashCode()
        {
            // Hashes the text "Az-Cod", for example "1-25", so equal keys always hash alike.
            return string.Format("{0}-{1}", this.Az, this.Cod).GetHashCode();
        }

        public override string ToString()
        {
            // Gives, for example, "[TypeName: Az=1, Cod=25]" using the runtime subclass name.
            return string.Format("[{2}: Az={0}, Cod={1}]", this.Az, this.Cod, this.GetType().Name);
        }
    }
}
