/*
 * Reads agent receivable entries (ScadenAge). It overrides the base select-first and select-all
 * commands with parameterized SQL, and extends select-all to filter by customer.
 */
namespace BriraRa.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using BriraRa.Entities;
    using One.Repositories;
    using LorleTec.Core;
    using One.Core.Extensions;
    using System.Data;
    using System.Transactions;

    public class ScadenAgeRepository : OneRepository<ScadenAge, ScadenAgeKey>
    {
        public ScadenAgeRepository(OneStorage storage)
            : base(storage)
        {
        }

        /// <summary>
        /// All seven key fields are bound as typed parameters, so one command identifies a single
        /// entry.
        /// </summary>
        protected override DbCommand GetCommandSelectFirst(ScadenAgeKey key)
        {
            var cmd = storage.CreateCommand();
            cmd.CommandText = @"SELECT * FROM ScadenAge WHERE Az = @Az AND AnaTipo = @AnaTipo AND AnaCod = @AnaCod AND Anno = @Anno AND Serie = @Serie AND Num = @Num AND CodAge = @CodAge";
            var p = cmd.AddParameter("Az", DbType.Int16); p.Value = key.Az;
            p = cmd.AddParameter("AnaTipo", DbType.String); p.Value = key.AnaTipo;
            p = cmd.AddParameter("AnaCod", DbType.Int32); p.Value = key.AnaCod;
            p = cmd.AddParameter("Anno", DbType.Int16); p.Value = key.Anno;
            p = cmd.AddParameter("Serie", DbType.String); p.Value = key.Serie;
            p = cmd.AddParameter("Num", DbType.Int32); p.Value = key.Num;
            p = cmd.AddParameter("CodAge", DbType.String); p.Value = key.CodAge;
            return cmd;
        }

        /// <summary>
        /// Serves as the base for other queries, which append further AND clauses to this text.
        /// </summary>
        protected override DbCommand GetCommandSelectAll(short codAz)
        {
            var cmd = storage.CreateCommand();

            cmd.CommandText = @"SELECT * FROM ScadenAge WHERE Az = @Az";
            var p = cmd.AddParameter("Az", DbType.Int16); p.Value = codAz;
            return cmd;
        }

        public IEnumerable<ScadenAge> GetAll(Anag anag)
        {
            var cmd = this.GetCommandSelectAll(Application.Current.CurrentProfile.CodAz);
            cmd.CommandText += String.Format(" AND AnaTipo = {0} AND AnaCod = {1}",
                Conversions.ToSql(anag.Key.Tipo),
                Conversions.ToSql(anag.Key.Cod)
                );
            return GetAll(cmd);
        }
    }
}
