/*
 * Reads all lines of one document as DocRigEntity, selected by company, type, year, series and
 * number from the header key.
 */
using System.Collections.Generic;
using System.Data.Common;
using LorleTec.Core;
using One.Repositories;
using BriraRa.Entities;
using One.Core.Data;
using LorleTec.Core.Data;

namespace BriraRa.Repositories
{
	public class DocRigDetEntityRepository : OneRepository<DocRigEntity, DocRigKey>
	{
		public DocRigDetEntityRepository(OneStorage storage) : base(storage)
		{
		}

		public IEnumerable<DocRigEntity> GetAll(DocTesKey docKey)
		{
			DbCommand cmd = GetCommandSelectAll(docKey.Az);
			// Sorts by Ord first, then Riga and SubRiga; Anno is cast to int before conversion to
			// SQL.
			cmd.CommandText += $" AND Tipo = {docKey.Tipo.ToSql()} AND Anno = {((int)docKey.Anno).ToSql()} AND Serie = {docKey.Serie.ToSql()} AND Nr = {docKey.Nr.ToSql()} ORDER BY Ord,Riga,SubRiga";
			return GetAll(cmd);
		}
	}
}
