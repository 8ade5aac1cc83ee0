/*
 * Defines an entity keyed by Az and a string code, with a description. Its text form is Des, and
 * two instances are equal exactly when their keys are equal.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo("TbVett")]

    public class TbVett : OneEntity
    {
        public TbVett() : this(new TbVettKey()) { }

        public TbVett(TbVettKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbVettKey Key { get; protected set; }

        [DataProperty] public string Des { get; set; }

        public override string ToString()
        {
            // string.Format turns a null Des into "".
            return string.Format("{0}", Des);
        }
        public override bool Equals(object obj)
        {
            TbVett other = obj as TbVett;
            if ((object)other == null)
                return false;
            // Only the keys are compared, so records that differ only in Des are equal.
            return Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }


    public class TbVettKey : CompositeKeyAzCodAsString
    {
        public TbVettKey() : this(0, "") { }
        public TbVettKey(short codAz, string cod) : base(codAz, cod) { }
    }
}
