/*
 * Base for entities keyed by a short company number Az and a string code Cod. Both are marked as
 * key properties, with Az flagged as the company field. Codes compare without regard to case, and
 * the hash follows the same rule. Keys of different subclasses with equal values compare equal.
 */
using System;
using System.Linq.Expressions;

namespace One.Core.Data
{
    public abstract class CompositeKeyAzCodAsString
    {
        [KeyProperty(IsCompanyField = true)]
        public short Az { get; set; }

        [KeyProperty]
        public string Cod { get; set; }

        public CompositeKeyAzCodAsString(short az, string cod)
        {
            this.Az = az;
            this.Cod = cod;
        }

        public override bool Equals(object obj)
        {
            var other = obj as CompositeKeyAzCodAsString;

            if (other == null)
                return false;

            // string.Compare with ignoreCase uses the current culture, so "ab" equals "AB". Two
            // null codes compare equal, while null and any string do not.
            return this.Az == other.Az && string.Compare(this.Cod, other.Cod, true) == 0;
        }

        public override int GetHashCode()
        {
            // The hash ignores the case of the code, so keys that Equals calls equal hash alike.
            return this.Az.GetHashCode() ^ (this.Cod == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(this.Cod));
        }

        public override string ToString()
        {
            // Puts the runtime subclass name first, for example "[TypeName: Az=1, Cod=AB]".
            return string.Format("[{2}: Az={0}, Cod={1}]", this.Az, this.Cod, this.GetType().Name);
        }
    }
}
