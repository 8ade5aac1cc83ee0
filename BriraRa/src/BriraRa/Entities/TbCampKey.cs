/*
 * Key made of a company and an integer code; the default constructor sets both to 0.
 */
using One.Core.Data;

namespace BriraRa.Entities
{
    public class TbCampKey : CompositeKeyAzCodAsInt
    {
        public TbCampKey() : this(0, 0) { }
        public TbCampKey(short codAz, int cod) : base(codAz, cod) { }
    }
}
