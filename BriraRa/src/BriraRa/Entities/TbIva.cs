/*
 * Record keyed by a company and a string code, with a description and a rate Aliq, mapped through
 * the data attributes.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    public class TbIva : OneEntity
    {
        public TbIva()
        {
            Key = new TbIvaKey();
        }

        public TbIva(TbIvaKey key)
        {
            Key = key;
        }

        [CompositeKeyProperty] public TbIvaKey Key { get; protected set; }
        [DataProperty] public string Des { get; set; }
        [DataProperty] public decimal Aliq { get; set; }

        /// <summary>
        /// For example, Des "Std", Aliq 22.00m and Cod "A" give "Std, 22.00% (A)"; the decimal is
        /// formatted with the current culture.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}, {1}% ({2})", Des, Aliq, Key.Cod);
        }
    }

    public class TbIvaKey : CompositeKeyAzCodAsString
    {
        public TbIvaKey() : this(0, "") { }
        public TbIvaKey(short az, string cod) : base(az, cod) { }
    }
}
