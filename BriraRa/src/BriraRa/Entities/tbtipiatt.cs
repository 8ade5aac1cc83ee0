/*
 * Defines an entity keyed by Az and an int code, with a description and an order number that both
 * raise change notifications. It displays as its description, and records are equal and hash alike
 * exactly when their keys match.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    [ModelInfo("TbTipiAtt")]
    public class TbTipiAtt : OneEntity
    {
        /// <summary>
        /// The fields are protected, so subclasses can set them without a notification. des starts
        /// as "".
        /// </summary>
        protected string des = "";
        protected int ord;

        public TbTipiAtt() : this(new TbTipiAttKey()) { }

        public TbTipiAtt(TbTipiAttKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbTipiAttKey Key { get; protected set; }

        [DataProperty] public string Des { get {return des; } set { this.SetAndNotifyIfChanged<string>(ref this.des, value, nameof(Des)); ; } }
        [DataProperty] public int Ord { get {return ord; } set { this.SetAndNotifyIfChanged<int>(ref this.ord, value, nameof(Ord)); } }


        public override string ToString()
        {
            // A null Des prints as "".
            return string.Format("{0}", Des);
        }

        public override bool Equals(object obj)
        {
            TbTipiAtt other = obj as TbTipiAtt;
            if ((object)other == null)
                return false;
            // Des and Ord are ignored, so only the key decides equality.
            return Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }


    /// <summary>
    /// The default key is Az 0 with code 0.
    /// </summary>
    public class TbTipiAttKey : CompositeKeyAzCodAsInt
    {
        public TbTipiAttKey() : this(0, 0) { }
        public TbTipiAttKey(short codAz, int cod) : base(codAz, cod) { }
    }
}
