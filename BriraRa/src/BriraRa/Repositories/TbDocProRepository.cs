/*
 * Loads the current company's TbDocPro rows by narrowing the base select-all command with optional
 * series, document type and class filters. Null or empty filters add nothing, and read errors come
 * back wrapped in a ReadEntityException.
 */
using One.Core;
using One.Core.Data;
using One.Repositories;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using LorleTec.Core;

namespace BriraRa.Repositories
{
	public class TbDocProRepository : OneRepository<TbDocPro, TbDocProKey>
	{
		public TbDocProRepository(OneStorage storage) : base(storage)
		{ }


		public virtual IEnumerable<TbDocPro> GetAll(string docTipo, string codClsDocPro)
			=> GetAll(docTipo, codClsDocPro, null);


		public virtual IEnumerable<TbDocPro> GetAll(string docTipo, string codClsDocPro, string serie)
		{
			try
			{
				using (DbCommand cmd = GetCommandSelectAll(codAz))
				{
					if (!string.IsNullOrEmpty(serie))
						cmd.CommandText += " AND DocSerie like " + ("%\"" + serie + "\"%").ToSql();

					if (!string.IsNullOrEmpty(docTipo))
						cmd.CommandText += " AND (DocTipo = " + docTipo.ToSql() + " OR coalesce(DocTipo, '') = '')";

					if (!string.IsNullOrEmpty(codClsDocPro))
						cmd.CommandText += " AND CodClsDocPro = " + codClsDocPro.ToSql();

                    return GetAll(cmd);
				}
			}
			catch (Exception ex)
			{
				throw new ReadEntityException(typeof(TbDocPro), ex);
			}
		}
	}
}
