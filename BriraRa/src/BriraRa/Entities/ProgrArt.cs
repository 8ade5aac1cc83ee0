/*
 * Per-article entity keyed by company and article code through ProgrArtKey, holding a date and
 * three decimal values as plain auto-properties that, unlike Matricola's, raise no change
 * notification.
 */
using One.Common.Entities;
using One.Core.Data;
using BriraRa.Repositories;
using System;

namespace BriraRa.Entities
{
    public class ProgrArt : OneEntity
    {
        [CompositeKeyPropertyAttribute]
        public ProgrArtKey Key { get; protected set; }

        [DataPropertyAttribute]
        public DateTime OAPDataCons
        { get; set; }

        [DataPropertyAttribute]
        public decimal OAPQtaMag
        { get; set; }

        [DataPropertyAttribute]
        public decimal CostUlt
        { get; set; }

        [DataPropertyAttribute]
        public decimal CostMed
        { get; set; }

        /// <summary>
        /// The default key has company 0 and an empty article code.
        /// </summary>
        public ProgrArt() : this(new ProgrArtKey()) { }

        public ProgrArt(ProgrArtKey key)
        {
            this.Key = key;
        }
    }
}
