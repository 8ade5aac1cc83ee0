/*
 * Defines a sales-opportunity entity whose identity rests only on a two-part key built from a
 * company code and an integer code. Des and Ord keep their values in protected backing fields, and
 * every write goes through SetAndNotifyIfChanged. Equality and hashing both delegate to the key.
 */
using Newtonsoft.Json;
using One.Common.Entities;
using One.Core.Data;
using BriraRa.Repositories;
using System;

namespace BriraRa.Entities
{
    public class OpportKey : CompositeKeyAzCodAsInt
    {
        /// <summary>
        /// The parameterless form builds a key with both parts zero, and the parameterless Opport
        /// constructor uses it.
        /// </summary>
        public OpportKey()
            : this(0, 0)
        {
        }

        public OpportKey(Int16 codAz, Int32 cod)
            : base(codAz, cod)
        {
        }
    }

    /// <summary>
    /// Sales opportunity with a description and an order value.
    /// </summary>
    [ModelInfo("Opport")]
    public class Opport : OneEntity
    {
        public Opport()
            : this(new OpportKey())
        {
        }

        protected string des = "";
        protected int ord;

        /// <summary>
        /// Key must not be null, because Equals and GetHashCode call methods on it; its protected
        /// setter leaves this constructor as the way outside code sets the key.
        /// </summary>
        public Opport(OpportKey key)
        {
            this.Key = key;
        }

        [CompositeKeyProperty]
        public OpportKey Key { get; protected set; }

        [DataProperty]
        public string Des
        {
            get { return des; }
            set { this.SetAndNotifyIfChanged(ref des, value); }
        }
        [DataProperty]
        public int Ord
        {
            get { return ord; }
            set { this.SetAndNotifyIfChanged(ref ord, value); }
        }
        public override string ToString()
        {
            return $"{Des}";
        }

        public override bool Equals(object obj)
        {
            var a = obj as Opport;
            if (a == null)
                return false;

            // Two opportunities are equal when their keys match, whatever Des or Ord hold.
            return a.Key.Equals(Key);
        }

        /// <summary>
        /// Hashing only the key matches Equals, so two instances with the same key but different
        /// Des or Ord values get the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

    }
}
