/*
 * Defines a key made of a short Az and a string code, which defaults to 0 and "".
 */
using One.Common.Entities;
using One.Core.Data;

namespace BriraRa.Entities
{
    public class TbGMercKey : CompositeKeyAzCodAsString
    {
        public TbGMercKey() : this(0, "") { }
        public TbGMercKey(short az, string cod) : base(az, cod) { }
    }
}
