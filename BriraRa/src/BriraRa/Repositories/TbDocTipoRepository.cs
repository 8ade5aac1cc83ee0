/*
 * Keeps only the document types whose IsAcq is false, IdIcona is non-zero and AnaCod is 0, which
 * the current profile's agent allows and which are licensed, ordered by IdIcona. HasTentataVendita
 * reports whether any of these types is neither OV nor PR.
 */
using One.Repositories;
using BriraRa.Entities;
using System.Collections.Generic;
using System.Linq;

namespace BriraRa.Repositories
{
	public class TbDocTipoRepository : OneRepository<TbDocTipo, TbDocTipoKey>
	{
		public TbDocTipoRepository(OneStorage storage) : base(storage)
		{ }
        

		public List<TbDocTipo> GetTipiDocAbilitati()
		{
			return this.GetAll().Where(item => !item.IsAcq() &&
                  item.IdIcona != 0 &&
                  item.AnaCod == 0 &&
                  Application.Current.CurrentProfile.TbAgente.IsTipoDocAllowed(item.Key.Cod) &&
                  Application.Current.IsTipoDocLicensed(item.DocTipo))                  
                .OrderBy(item => item.IdIcona).ToList();
		}

		public bool HasTentataVendita()
		{
			return GetTipiDocAbilitati().Any(x => x.DocTipo != "OV" && x.DocTipo != "PR");
		}
		
	}
}
