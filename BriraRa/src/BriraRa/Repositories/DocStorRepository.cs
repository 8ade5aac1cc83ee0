/*
 * Reads document rows by article, by party or by linked document, appending SQL to the base select
 * for a company. The purchase and sales queries share one private GetAll, which adds filters,
 * ordering and an optional row limit. GetAllDocCol follows document links recursively.
 */
using One.Core.Data;
using One.Repositories;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using LorleTec.Core;

namespace BriraRa.Repositories
{

    class DocStorRepository : OneRepository<DocStor, DocStorKey>
    {
        public DocStorRepository(OneStorage storage)
            : base(storage)
        { }

        /// <summary>
        /// Returns the earliest DataCons among OA rows for the article, with the query limited to
        /// one row. new DateTime() is passed as the value used when nothing comes back.
        /// </summary>
        public DateTime GetFirstOrdAcq(ArticoloKey articolo)
        {
            string sql = storage.DataProvider.AddClauseLimit(
                1,
                "SELECT DataCons FROM DocStor WHERE Az = @p0 AND CodArt = @p1 AND DocTipo = 'OA' ORDER BY DataCons");

            using (DbCommand cmd = storage.CreateCommand(sql, articolo.Az, articolo.Cod))
            {
                return storage.ExecuteScalar(cmd, new DateTime());
            }
        }

        /// <summary>
        /// Passes a null anag, so no party filter applies. Rows sort by DataCons ascending, then
        /// the newest documents first.
        /// </summary>
        public IEnumerable<DocStor> GetAllAcq(ArticoloKey articolo)
        {
            return GetAll(articolo, null, "'BA', 'FA', 'OA'", 0, "ORDER BY DataCons ASC, DocTipo,Tipo,Data DESC,Nr DESC");
        }

        public IEnumerable<DocStor> GetAllVen(ArticoloKey articolo, AnagKey anag)
        {
            return GetAll(articolo, anag, "'BV', 'FV', 'OV'", 0, "ORDER BY DataCons ASC, DocTipo,Tipo,Data DESC,Nr DESC");
        }

        /// <summary>
        /// A limit of 1 with the newest Data, Anno and Nr first yields the latest sale, or null
        /// when there is none.
        /// </summary>
        public DocStor GetUltVen(ArticoloKey articolo, AnagKey anag)
        {
            return GetAll (articolo, anag, "'BV', 'FV', 'OV'", 1, "ORDER BY Data DESC, Anno DESC, Nr DESC, Tipo, Serie").FirstOrDefault();
        }

        /// <summary>
        /// Collects rows linked either to the given row's Riga or to the whole document (DocColRiga
        /// 0 or null). It then recurses on each found row, so each row in the list is followed by
        /// the rows linked to it. The company filter comes from codAz, not from key.
        /// </summary>
        public IEnumerable<DocStor> GetAllDocCol(DocStorKey key)
        {
            List<DocStor> result = new List<DocStor>();

            using (DbCommand cmd = GetCommandSelectAll(codAz))
            {
                cmd.CommandText +=
                        String.Format(" AND DocColTipo = {0} AND DocColAnno = {1} AND DocColSerie = {2} AND DocColNr = {3} AND (DocColRiga = {4} OR DocColRiga = 0 OR DocColRiga IS NULL)",
                                              key.Tipo.ToSql(), ((int)key.Anno).ToSql(),
                                              key.Serie.ToSql(), key.Nr.ToSql(), key.Riga.ToSql());

                foreach (DocStor docStor in GetAll(cmd))
                {
                    result.Add(docStor);
                    result.AddRange(GetAllDocCol(docStor.Key));
                }
            }

            return result;
        }

        /// <summary>
        /// docTipi is inserted as-is, so it must already be a comma-separated list of quoted codes.
        /// A limit of 0 or less means no limit, and the limit clause wraps the full text, including
        /// ORDER BY.
        /// </summary>
        IEnumerable<DocStor> GetAll (ArticoloKey articolo, AnagKey anag, string docTipi, int limit, string orderBy)
        {
            string clauseWhere = String.Format("CodArt = {0}", articolo.Cod.ToSql());

            if (anag != null)
            {
                clauseWhere += String.Format(" AND AnaTipo = {0} AND AnaCod = {1}", anag.Tipo.ToSql(), anag.Cod.ToSql());
            }

            if (!String.IsNullOrEmpty(docTipi))
            {
                clauseWhere += String.Format(" AND DocTipo IN ({0})", docTipi);
            }

            using (DbCommand cmd = GetCommandSelectAll(articolo.Az))
            {
                cmd.CommandText += string.Format(" AND ({0}) {1}", clauseWhere, orderBy);

                if (limit > 0)
                {
                    cmd.CommandText = storage.DataProvider.AddClauseLimit(limit, cmd.CommandText);
                }

                return GetAll(cmd);
            }
        }

    }

}
