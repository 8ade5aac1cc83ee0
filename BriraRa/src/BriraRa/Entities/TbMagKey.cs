/*
 * Key made of a company and an integer code; the default constructor sets both to 0.
 */
using One.Core.Data;

namespace BriraRa.Entities
{
    public class TbMagKey : CompositeKeyAzCodAsInt
    {
        public TbMagKey() : this(0, 0) { }
        public TbMagKey(short az, int cod) : base(az, cod) { }
    }
}
