/*
 * Entity marked with a ModelInfo attribute that gives no name, keyed by TbGMercKey and carrying
 * only a description.
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    /// <summary>
    /// Goods group, keyed by company and code.
    /// </summary>
    [ModelInfo]
    public class TbGMerc : OneEntity
    {
        /// <summary>
        /// Parameterless construction starts from a new TbGMercKey.
        /// </summary>
        public TbGMerc() : this(new TbGMercKey()) { }

        public TbGMerc(TbGMercKey key)
        {
            Key = key;
        }

        [CompositeKeyProperty]
        public TbGMercKey Key { get; protected set; }

        [DataProperty]
        public string Des { get; set; }
    }
}
