/*
 * Reads the document headers that belong to one party.
 */
using One.Repositories;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace BriraRa.Repositories
{
    public class DocTesEntityRepository : OneRepository<DocTesEntity, DocTesKey>
    {
        public DocTesEntityRepository(OneStorage storage)
            : base(storage)
        { }

        /// <summary>
        /// Filters the company's headers by the party's AnaTipo and AnaCod, with the newest Data
        /// and Nr first.
        /// </summary>
        public IEnumerable<DocTesEntity> GetAllDocTes(Anag anag)
        {
            DbCommand cmd = GetCommandSelectAll(anag.Key.Az);
            cmd.CommandText += String.Format(
                                        " AND DocTes.AnaTipo = {0} AND DocTes.AnaCod = {1} ORDER BY Data DESC, Nr DESC",
                                          anag.Key.Tipo.ToSql(), anag.Key.Cod.ToSql());

            return GetAll(cmd);

        }
    }
}
