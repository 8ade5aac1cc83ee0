/*
 * Reads the detail rows of one document, selected by the document header key.
 */
using System.Collections.Generic;
using One.Repositories;
using BriraRa.Entities;
using LorleTec.Core;

namespace BriraRa.Repositories
{
	public class DocRigDetRepository : OneRepository<DocRigDet, DocRigDetKey>
	{
		public DocRigDetRepository(OneStorage storage) : base(storage)
		{
		}
		public IEnumerable<DocRigDet> GetAll(DocTesKey key)
		{
			using (var cmd = GetCommandSelectAll(key.Az))
			{
				// Unlike DocRigDetEntityRepository, sorting is only by Riga then SubRiga.
				cmd.CommandText += $" AND Tipo = {key.Tipo.ToSql()} AND Anno = {((int)key.Anno).ToSql()} AND Serie = {key.Serie.ToSql()} AND Nr = {key.Nr.ToSql()} ORDER BY Riga,SubRiga";
				return GetAll(cmd);
			}
		}
	}
}
