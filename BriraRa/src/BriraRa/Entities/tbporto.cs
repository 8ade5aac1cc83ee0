/*
 * Defines an entity keyed by a short Az and a string code, with one description column. The entity
 * shows as its description and is compared and hashed by its key only.
 */
using One.Common.Entities;
using One.Core.Data;


namespace BriraRa.Entities
{
    [ModelInfo("TbPorto")]
    public class TbPorto : OneEntity
    {
        public TbPorto() : this(new TbPortoKey()) { }

        public TbPorto(TbPortoKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbPortoKey Key { get; protected set; }

        [DataProperty] public string Des { get; set; }

        public override string ToString()
        {
            // string.Format maps a null Des to "".
            return string.Format("{0}", Des);
        }

        public override bool Equals(object obj)
        {
            TbPorto other = obj as TbPorto;
            if ((object)other == null)
                return false;
            // The key decides equality, using the Equals inherited from CompositeKeyAzCodAsString.
            return Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }

    public class TbPortoKey : CompositeKeyAzCodAsString
    {
        public TbPortoKey() : this(0, "") { }
        public TbPortoKey(short codAz, string cod) : base(codAz, cod) { }
    }
}
