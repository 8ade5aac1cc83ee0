/*
 * Key made of a company and a string code; the default is company 0 with an empty code.
 */
using One.Core.Data;

namespace BriraRa.Entities
{
    public class TbListinoKey : CompositeKeyAzCodAsString
    {
        public TbListinoKey() : this(0, "") { }
        public TbListinoKey(short codAz, string cod) : base(codAz, cod) { }
    }   
}
