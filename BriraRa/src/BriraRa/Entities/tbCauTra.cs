/*
 * Defines an entity keyed by a short Az and a string code, with a single description column. It
 * displays as its description, and equality and hashing are decided by the key alone.
 */
using One.Common.Entities;
using One.Core.Data;


namespace BriraRa.Entities
{
    [ModelInfo("TbCauTra")]
    public class TbCauTra : OneEntity
    {
        public TbCauTra() : this(new TbCauTraKey()) { }

        public TbCauTra(TbCauTraKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbCauTraKey Key { get; protected set; }

        [DataProperty] public string Des { get; set; }

        public override string ToString()
        {
            // A null Des formats as an empty string.
            return string.Format("{0}", Des);
        }

        public override bool Equals(object obj)
        {
            TbCauTra other = obj as TbCauTra;
            if ((object)other == null)
                return false;
            // Equality rests on the key's Equals, inherited from CompositeKeyAzCodAsString. Des
            // plays no part.
            return Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }


    public class TbCauTraKey : CompositeKeyAzCodAsString
    {
        public TbCauTraKey() : this(0, "") { }
        public TbCauTraKey(short codAz, string cod) : base(codAz, cod) { }
    }
}
