/*
 * Lists the current company's TbPaga rows allowed for an Anag, filtered by rating and optionally
 * by a description substring.
 */
using One.Core;
using One.Repositories;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using LorleTec.Core;

namespace BriraRa.Repositories
{
	public class TbPagaRepository : OneRepository<TbPaga, TbPagaKey>
	{
		public TbPagaRepository(OneStorage storage) : base(storage)
		{ }

		public IEnumerable<TbPaga> GetAll(Anag anag)
		{
			return GetAll(anag, "");
		}

		public IEnumerable<TbPaga> GetAll(Anag anag, string searchDes)
		{
			var cmd = GetCommandSelectAll(codAz);

			//Eventuale filtro su fido-security
			string filtroFido = String.Format("coalesce(Rating,0) <= coalesce({0},0)", anag.Rating.ToSql());
			if (!string.IsNullOrEmpty(anag.CodPag))
			{
				// The Anag's own CodPag is admitted whatever its rating, but the description
				// filter still applies to it.
				filtroFido = string.Format("({0} or Cod={1})", filtroFido, anag.CodPag.ToSql());
			}

			//Eventuale filtro su desrizione
			if (!string.IsNullOrEmpty(searchDes))
			{
				filtroFido = filtroFido + string.Format(" AND Des like {0}", ("%" + searchDes + "%").ToSql());
			}

			cmd.CommandText = cmd.CommandText + " AND " + filtroFido;
			return GetAll(cmd);
		}
	}
}
