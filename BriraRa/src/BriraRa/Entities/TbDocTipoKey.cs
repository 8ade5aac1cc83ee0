/*
 * Key made of a company and a string code; the default is company 0 with an empty code.
 */
using One.Core.Data;

namespace BriraRa.Entities
{
    public class TbDocTipoKey : CompositeKeyAzCodAsString
    {
        public TbDocTipoKey() : this(0, "") { }
        public TbDocTipoKey(short az, string cod) : base(az, cod) { }
    }
}
