/*
 * Stat is an entity keyed by company and integer code with text fields, an agent code and an
 * update date, plus a lazily loaded list of StatVista rows. Its constructors do not bind it, so
 * BindTo must run before StatViste is read.
 */
using System;
using System.Collections.Generic;

using One.Common.Entities;
using One.Core.Data;

using BriraRa.Repositories;

namespace BriraRa.Entities
{
    public class Stat : OneEntity
    {
        private HasManyRelation<StatVista> statVisteRelation;

        [CompositeKeyProperty]
        public StatKey Key { get; protected set; }

        [DataProperty]
        public string Des { get; set; }

        [DataProperty]
        public string Note { get; set; }

        [DataProperty]
        public string CodAge { get; set; }

        [DataProperty]
        public DateTime DataAgg { get; set; }

        public Stat() : this(new StatKey()) { }

        public Stat(StatKey key)
        {
            Key = key;
        }

        public IList<StatVista> StatViste { get { return statVisteRelation.Value; } }

        public override void BindTo(ILocalStorage storage)
        {
            base.BindTo(storage);

            // The loader passes this entity to StatVisteRepository.GetAll and copies the rows into
            // a new list on first read.
            statVisteRelation = new HasManyRelation<StatVista>(() =>
            {
                List<StatVista> lst = new List<StatVista>();
                lst.AddRange(new StatVisteRepository((One.Repositories.OneStorage)storage).GetAll(this));
                return lst;
            });
        }

        public override bool Equals(object obj)
        {
            // Two Stat instances are equal when their keys are equal; any other object is
            // compared with the key directly.
            Stat other = obj as Stat;
            return other != null ? Key.Equals(other.Key) : Key.Equals(obj);
        }

        /// <summary>
        /// Delegates to the key so equal Stats share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }
    }

    public class StatKey : CompositeKeyAzCodAsInt
    {
        /// <summary>
        /// Defaults to company 0 and code 0.
        /// </summary>
        public StatKey() : this(0, 0) { }

        public StatKey(short az, int cod) : base(az, cod) { }
    }
}
