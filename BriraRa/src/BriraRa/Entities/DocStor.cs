/*
 * Adds a TbDocTipo lookup, keyed by the key's Az and Tipo, to the stored document row; it works
 * only after BindTo.
 */
using One.Core.Data;
using BriraRa.Repositories;

namespace BriraRa.Entities
{
    public class DocStor : DocStorEntity
    {
        HasOneRelation<TbDocTipo> tbDocTipo;

        public DocStor() { }

        public DocStor(DocStorKey key) : base(key) { }

        public TbDocTipo TbDocTipo { get { return this.tbDocTipo.Value; } }

        public override void BindTo(ILocalStorage storage)
        {
            // The relation is created before base.BindTo; until then tbDocTipo is null, so
            // TbDocTipo must not be read.
            this.tbDocTipo = new HasOneRelation<TbDocTipo>(() => new TbDocTipoRepository((One.Repositories.OneStorage)storage).Read(new TbDocTipoKey(this.Key.Az, this.Key.Tipo)));
            base.BindTo(storage);
        }
    }
}
