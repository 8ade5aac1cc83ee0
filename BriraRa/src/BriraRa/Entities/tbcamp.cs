/*
 * Defines an entity keyed by TbCampKey, with a description and an order number. Both columns raise
 * change notifications through SetAndNotifyIfChanged. The text form is the description, and
 * equality and hashing come from the key.
 */
using One.Common.Entities;
using One.Core.Data;
using System;

namespace BriraRa.Entities
{
    [ModelInfo("TbCamp")]
    public class TbCamp : OneEntity
    {
        /// <summary>
        /// The fields are protected, so subclasses can write them directly without raising a
        /// notification. des starts as "".
        /// </summary>
        protected string des = "";
        protected int ord;

        public TbCamp() : this(new TbCampKey()) { }

        public TbCamp(TbCampKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public TbCampKey Key { get; protected set; }

        [DataProperty] public string Des { get { return des; } set { this.SetAndNotifyIfChanged<string>(ref this.des, value, nameof(Des)) ; } }
        [DataProperty] public int Ord { get { return ord; } set { this.SetAndNotifyIfChanged<int>(ref this.ord, value, nameof(Ord)); } }


        public override string ToString()
        {
            // A null Des gives "".
            return string.Format("{0}", Des);
        }

        public override bool Equals(object obj)
        {
            TbCamp other = obj as TbCamp;
            if ((object)other == null)
                return false;
            // Records with equal keys are equal even when Des or Ord differ.
            return Key.Equals(other.Key);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }
}
