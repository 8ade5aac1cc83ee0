/*
 * Reads the view definitions of statistics. GetAll(Stat) adds a CodStat parameter to the
 * company-scoped select, and GetAllReports filters on Tipo 2. Both fill the Az parameter
 * themselves and wrap any failure in a ReadEntityException for StatVista.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;

using One.Core.Data;
using One.Core.Extensions;
using One.Repositories;

using BriraRa.Entities;

namespace BriraRa.Repositories
{
    /// <summary>
    /// Repository delle Viste di statistiche
    /// </summary>
    public class StatVisteRepository : OneRepository<StatVista, StatVistaKey>
    {
        public StatVisteRepository(OneStorage storage) : base(storage) { }

        /// <summary>
        /// Legge tutte le viste di una statistica
        /// </summary>
        /// <param name="stat">Stat.Key.Az,Stat.Key.Cod</param>
        public IEnumerable<StatVista> GetAll(Stat stat)
        {
            try
            {
                // The select built with CodAzOnly is expected to define the Az parameter that is
                // set below; extra conditions are appended with AND.
                DbCommand command = queryBuilder.GetSelectCommand(storage, typeof(StatVista), WhereClauseTypes.CodAzOnly);
                command.CommandText += " AND CodStat = @CodStat";
                command.AddParameter("CodStat", System.Data.DbType.Int32);

                // Both values come from the statistic's key rather than from the repository's
                // codAz.
                command.Parameters["Az"].Value = stat.Key.Az;
                command.Parameters["CodStat"].Value = stat.Key.Cod;

                return GetAll(command);
            }
            catch (Exception err)
            {
                throw new ReadEntityException(typeof(StatVista), err);
            }
        }

        /// <summary>
        /// Read all the avaible report from azienda
        /// </summary>
        public IEnumerable<StatVista> GetAllReports()
        {
            try
            {
                DbCommand command = queryBuilder.GetSelectCommand(storage, typeof(StatVista), WhereClauseTypes.CodAzOnly);
                command.CommandText += " AND (Tipo = 2)"; // report

                // Here the company value comes from the repository's codAz.
                command.Parameters["Az"].Value = codAz;

                return GetAll(command);
            }
            catch (Exception err)
            {
                throw new ReadEntityException(typeof(StatVista), err);
            }
        }
    }
}
