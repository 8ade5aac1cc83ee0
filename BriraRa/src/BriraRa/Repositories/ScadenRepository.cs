/*
 * Reads payment-schedule rows (Scaden), each joined to its Anag record and to the summed ImpPag
 * and combined Saldo of its ScadenPag rows, and builds the queries and report data sets around
 * them. The shared SELECT text in SQL_P1 has no WHERE clause. The single-row and whole-company
 * commands, and the larger open-item builder, each begin their text with " WHERE ..." and add
 * their own conditions. The open-item builder writes every value into the SQL as a literal
 * produced by Conversions.ToSql and uses no parameters. Its text is then executed as entities,
 * wrapped in a SUM for a balance, or extended with ORDER BY for a report. The receipt data set is
 * built only from in-memory lists passed by the caller and runs no query.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data;
using System.Linq;
using One.Core.Data;
using One.Core.Extensions;
using One.Repositories;
using BriraRa.Entities;
using BriraRa.Constants;
using System.Text;
using System.Numerics;
using System.Data.Common;
using LorleTec.Core;
using LorleTec.Core.Data;
using BriraRa.Repositories;
using Xamarin.Forms;

namespace BriraRa.Repositories
{
    /// <summary>
    /// Repository for Scaden entities keyed by ScadenKey, with seven key parts: company, customer
    /// type and code, year, series, number and installment. It executes its commands through the
    /// inherited storage and GetAll.
    /// </summary>
    public class ScadenRepository : OneRepository<Scaden, ScadenKey>
    {
        /// <summary>
        /// The derived subquery groups ScadenPag by the same seven key parts, so each Scaden row
        /// joins at most one aggregate row. With the LEFT join, a Scaden row with no payments gets
        /// NULL in ImpPagSum. The CASE gives 'S' when Scaden.Saldo is 'S' or when the largest Saldo
        /// among its payments is 'S', and 'C' otherwise. The INNER join to Anag drops any Scaden
        /// row that has no matching Anag.
        /// </summary>
        private string SQL_P1 = @"SELECT
Scaden.DataIns, Scaden.DataMod, Scaden.UidIns, Scaden.UidMod, Scaden.Guid, Scaden.AnaTipo, Scaden.AnaCod, Anag.RagSoc, Scaden.Rata, Scaden.Serie, Scaden.Num, Scaden.Tipo,
 ROUND(Scaden.Imp, 4) AS Imp, 
    ROUND(ScadenPag.ImpPagSum, 4) as ImpPagSum, Scaden.Ins, Scaden.Aut,
    Scaden.StaRec, Scaden.DataScad, Scaden.DataFat, ROUND(Scaden.TotFat, 4) as TotFat, Scaden.Anno, 
    CASE WHEN coalesce(Scaden.Saldo,'') = 'S' OR coalesce(ScadenPag.Saldo,'') = 'S' THEN 'S' ELSE 'C' END AS Saldo, 
    Scaden.Az
FROM Scaden INNER JOIN Anag ON 
    Scaden.Az = Anag.Az AND 
    Scaden.AnaTipo = Anag.Tipo AND 
    Scaden.AnaCod = Anag.Cod LEFT OUTER JOIN
        (SELECT 
        Az, ScaAnno, ScaRata, ScaNum, ScaSerie, AnaTipo, AnaCod,
        COALESCE (SUM(ScadenPag.ImpPag), 0) AS ImpPagSum,
        MAX(COALESCE(Saldo, '')) AS Saldo
        FROM ScadenPag GROUP BY
        Az, ScaAnno, ScaRata, ScaNum, ScaSerie, AnaTipo, AnaCod) ScadenPag ON 
    Scaden.Az = ScadenPag.Az AND 
    Scaden.Anno = ScadenPag.ScaAnno AND 
    Scaden.Serie = ScadenPag.ScaSerie AND 
    Scaden.Num = ScadenPag.ScaNum AND 
    Scaden.Rata = ScadenPag.ScaRata AND 
    Scaden.AnaCod = ScadenPag.AnaCod AND 
    Scaden.AnaTipo = ScadenPag.AnaTipo ";

        public ScadenRepository(OneStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// Binds all seven ScadenKey parts as typed parameters, so the command matches at most the
        /// one row with that key.
        /// </summary>
        protected override DbCommand GetCommandSelectFirst(ScadenKey key)
        {
            var cmd = storage.CreateCommand();
            cmd.CommandText = SQL_P1 +
                @" WHERE Scaden.Az = @Az AND Scaden.AnaTipo = @AnaTipo AND Scaden.AnaCod = @AnaCod AND Scaden.Anno = @Anno AND Scaden.Serie = @Serie AND Scaden.Num = @Num AND Scaden.Rata = @Rata";
            cmd.AddParameter("Az", System.Data.DbType.Int16).Value = key.Az;
            cmd.AddParameter("AnaTipo", System.Data.DbType.String).Value = key.AnaTipo;
            cmd.AddParameter("AnaCod", System.Data.DbType.Int32).Value = key.AnaCod;
            cmd.AddParameter("Anno", System.Data.DbType.Int16).Value = key.Anno;
            cmd.AddParameter("Serie", System.Data.DbType.String).Value = key.Serie;
            cmd.AddParameter("Num", System.Data.DbType.Int32).Value = key.Num;
            cmd.AddParameter("Rata", System.Data.DbType.Int16).Value = key.Rata;
            return cmd;
        }

        /// <summary>
        /// The only condition is the company. Callers such as GetAllOpenScaden append further
        /// conditions beginning with " AND".
        /// </summary>
        protected override DbCommand GetCommandSelectAll(short codAz)
        {
            var cmd = storage.CreateCommand();
            cmd.CommandText = SQL_P1 +
                @" WHERE Scaden.Az = @Az";
            cmd.AddParameter("Az", System.Data.DbType.Int16).Value = codAz;
            return cmd;
        }


        public IEnumerable<Scaden> GetAllOpenScaden()
        {
            // Uses the company of the current profile. Here, open means Saldo is not 'S', with
            // NULL treated as an empty string. This overload adds no agent filter and no grace
            // window for settled rows.
            var cmd = this.GetCommandSelectAll(Application.Current.CurrentProfile.CodAz);
            cmd.CommandText += string.Format(@" AND coalesce(Scaden.Saldo,'') <> 'S'");
            return this.GetAll(cmd);
        }

        public IEnumerable<Scaden> GetAllOpenScaden(Anag anag, FiltroScadenze filtroScad = FiltroScadenze.SoloAgente,
            int limit = 0, FiltraStatoPagamento filtraStatoPagamento = FiltraStatoPagamento.Tutte)
        {
            // Passes the customer's company, type and code from the Anag key. The other arguments
            // are unchanged.
            return GetAllOpenScaden(anag.Key.Az, anag.Key.Tipo, anag.Key.Cod, filtroScad, limit, filtraStatoPagamento);
        }

        public IEnumerable<Scaden> GetAllOpenScaden(short codAz, string anaTipo, int anaCod,
                FiltroScadenze filtroScad = FiltroScadenze.SoloAgente, int limit = 0,
                FiltraStatoPagamento filtraStatoPagamento = FiltraStatoPagamento.Tutte)
        {
            // Passes the SqlLiterals min and max dates as the due-date bounds and no type list. An
            // empty tipi adds no Tipo condition.
            return GetAllOpenScaden(codAz, anaTipo, anaCod, SqlLiterals.SqlDateMin, SqlLiterals.SqlDateMax, filtroScad, limit, filtraStatoPagamento);
        }
        public IEnumerable<Scaden> GetAllOpenScaden(short codAz, string anaTipo, int anaCod, DateTime daDataScad, DateTime aDataScad,
            FiltroScadenze filtroScad, int limit, FiltraStatoPagamento filtraStatoPagamento, params TipoScaden[] tipi)
        {
            // GetAll runs the literal SQL built by GetAllOpenScadenCommandText and maps each row
            // through LoadProperties.
            return this.GetAll(this.GetAllOpenScadenCommand(codAz, anaTipo, anaCod, daDataScad, aDataScad, filtroScad, limit, filtraStatoPagamento, tipi));
        }

        private DbCommand GetAllOpenScadenCommand(short codAz, string anaTipo, int anaCod, DateTime daDataScad, DateTime aDataScad,
            FiltroScadenze filtroScad, int limit, FiltraStatoPagamento filtraStatoPagamento, params TipoScaden[] tipi)

        {
            // The command carries only text and no parameters, because the builder writes every
            // value inline.
            var cmd = this.storage.CreateCommand(this.GetAllOpenScadenCommandText(codAz, anaTipo, anaCod, daDataScad, aDataScad, filtroScad, limit, filtraStatoPagamento, tipi));
            return cmd;
        }

        /// <summary>
        /// The conditions are appended in this order: company, the open-or-recently-settled rule,
        /// customer, due-date bounds, types, payment state, agent filter, then LIMIT. Each later
        /// piece starts with " AND" and relies on the WHERE written first.
        /// </summary>
        public string GetAllOpenScadenCommandText(short codAz, string anaTipo, int anaCod, DateTime daDataScad, DateTime aDataScad,
            FiltroScadenze filtroScad, int limit, FiltraStatoPagamento filtraStatoPagamento, params TipoScaden[] tipi)
        {
            string whereSQL = this.SQL_P1 + string.Format(" WHERE Scaden.Az = {0}", LorleTec.Core.Conversions.ToSql(codAz));
            // Open rows pass. Settled rows also pass while they are Tipo below 3, not marked Ins,
            // and due no earlier than GGEsposEntro days ago. For example, with GGEsposEntro 30, a
            // settled Tipo 1 row due 10 days ago stays, and one due 40 days ago is dropped.
            whereSQL += string.Format(" AND (coalesce(Scaden.Saldo,'') <> 'S' OR (coalesce(Scaden.Saldo, '') = 'S' AND Scaden.Tipo < 3 AND Scaden.DataScad >= {0} AND coalesce(Scaden.Ins,0) = 0))",
                            LorleTec.Core.Conversions.ToSqlDateOnly(DateTime.Now.AddDays(-Application.Current.Options.GGEsposEntro)));

            // An anaCod of 0 skips the customer condition, so every customer of the company is
            // included. In that case anaTipo is ignored.
            if (anaCod != 0)
            {
                whereSQL += string.Format(" AND Scaden.AnaTipo = {0} AND Scaden.AnaCod = {1}", LorleTec.Core.Conversions.ToSql(anaTipo), LorleTec.Core.Conversions.ToSql(anaCod));
            }

            // Each bound is added only when SqlLiterals.IsValidDate accepts it, so the two bounds
            // work independently.
            if (SqlLiterals.IsValidDate(daDataScad))
                whereSQL += string.Format(" AND Scaden.DataScad >= {0}", LorleTec.Core.Conversions.ToSql(daDataScad));
            if (SqlLiterals.IsValidDate(aDataScad))
                whereSQL += string.Format(" AND Scaden.DataScad <= {0}", LorleTec.Core.Conversions.ToSql(aDataScad));

            // The types are joined with OR inside one set of parentheses so they don't mix with
            // the surrounding ANDs. For example, two types with values 1 and 3 give " AND
            // (Scaden.Tipo = 1 OR Scaden.Tipo = 3)".
            if (tipi != null && tipi.Length > 0)
            {
                StringBuilder sbTipo = new StringBuilder();
                foreach (var tipo in tipi)
                {
                    if (sbTipo.Length > 0)
                        sbTipo.Append(" OR ");
                    sbTipo.Append(string.Format("Scaden.Tipo = {0}", LorleTec.Core.Conversions.ToSql((int)tipo)));
                }
                whereSQL += string.Format(" AND ({0})", sbTipo.ToString());
            }



            // Each flag set in filtraStatoPagamento adds one alternative, and the alternatives are
            // joined with OR. If none of the three flags is set, the string stays empty and no
            // payment-state condition is added.
            string sqlInAssenza = "";
            if (filtraStatoPagamento.HasFlag(FiltraStatoPagamento.InEssere))
            {
                // InEssere keeps rows of Tipo 2 or lower that are not marked Ins, and rows of Tipo
                // 3 or higher due today or later.
                string sqlConsegne = string.Format("((Scaden.Tipo <= 2 AND coalesce(Ins, 0) = 0) OR (Scaden.Tipo >= 3 AND DataScad >= {0}))", LorleTec.Core.Conversions.ToSql(DateTime.Now.Date));
                sqlInAssenza += sqlConsegne;
            }

            if (filtraStatoPagamento.HasFlag(FiltraStatoPagamento.Insolute))
            {
                // Insolute keeps rows whose Ins is 1. A NULL Ins counts as 0.
                string sqlRicevute = string.Format(
                    "(coalesce(Ins, 0) = 1)");
                // The " OR " separator is added only when an earlier alternative exists, so the
                // group never starts with OR.
                if (!string.IsNullOrEmpty(sqlInAssenza))
                    sqlInAssenza += " OR ";
                sqlInAssenza += sqlRicevute;
            }

            if (filtraStatoPagamento.HasFlag(FiltraStatoPagamento.RDScadute))
            {
                // RDScadute keeps rows of Tipo 3 or higher whose due date is before today. This is
                // the complement of the second InEssere branch.
                string strRDScadute = string.Format(
                    "(Scaden.Tipo >= 3 AND DataScad < {0})", LorleTec.Core.Conversions.ToSql(DateTime.Now.Date));
                if (!string.IsNullOrEmpty(sqlInAssenza))
                    sqlInAssenza += " OR ";
                sqlInAssenza += strRDScadute;
            }


            // The parentheses keep the ORed alternatives from binding with the other ANDed
            // conditions.
            if (!string.IsNullOrEmpty(sqlInAssenza))
                whereSQL += string.Format(" AND ({0})", sqlInAssenza);

            // The agent condition, if any, already starts with " AND", so it is appended as it is.
            string wherePrivilleggio = GetWhereAgenScad(filtroScad);
            if (!string.IsNullOrEmpty(wherePrivilleggio))
                whereSQL += wherePrivilleggio;

            // LIMIT is added only for a positive limit. Zero and negative values, such as the -1
            // passed by GetReportData, leave the query unlimited.
            if (limit > 0)
                whereSQL = whereSQL + " LIMIT " + limit.ToString();
            return whereSQL;
        }

        /// <summary>
        /// For SoloAgente, returns an " AND EXISTS" clause on ScadenAge. For any value other than
        /// SoloAgente and AgenteESubAgente, it returns an empty string and the query has no agent
        /// filter.
        /// </summary>
        private string GetWhereAgenScad(FiltroScadenze filtroScad)
        {
            string where = "";

            // per Scaden, se il livello è 0, applico il filtro per agente della riga Scaden (legacy)
            if (filtroScad == BriraRa.Constants.FiltroScadenze.SoloAgente)
            {
                // The ScadenAge match uses the document's company, customer, year, series and
                // number but not Rata. An agent linked to the document therefore sees every
                // installment of it.
                string filterScad = @" AND EXISTS (SELECT * FROM ScadenAge WHERE 
    ScadenAge.Az = Scaden.Az AND 
    ScadenAge.AnaCod = Scaden.AnaCod AND 
    ScadenAge.AnaTipo = Scaden.AnaTipo AND 
    ScadenAge.Anno = Scaden.Anno AND 
    ScadenAge.Serie = Scaden.Serie AND 
    ScadenAge.Num = Scaden.Num AND 
    ScadenAge.CodAge = {0})";
                string codAgente = null;
                // When GesSuperAgente is "2", the parent agent's code is used first. If that code
                // is missing or empty, the profile's own agent code is used. If both are missing,
                // the code is an empty string.
                if (Application.Current.Options.GesSuperAgente == "2")
                {
                    codAgente = Application.Current.CurrentProfile.TbAgentePadre?.Key?.Cod ?? "";
                }
                if (String.IsNullOrEmpty(codAgente))
                {
                    codAgente = Application.Current.CurrentProfile.TbAgente?.Key.Cod ?? "";
                }
                
                where = string.Format(filterScad, LorleTec.Core.Conversions.ToSql(codAgente));
            }
            else if (filtroScad == FiltroScadenze.AgenteESubAgente)
            {
                throw new NotImplementedException("Filtro scadenze per agente/subagente non implementato");
            }

            return where;
        }

        public bool HasInsoluti(Anag anag)
        {
            // LIMIT 1 stops the scan at the first match. The caller only needs to know whether any
            // row exists.
            string sql = string.Format(
                "SELECT Az FROM Scaden WHERE Ins = 1 AND coalesce(Scaden.Saldo,'') <> 'S' AND Scaden.Az = {0} AND Scaden.AnaTipo = {1} AND Scaden.AnaCod = {2} LIMIT 1",
                Conversions.ToSql(anag.Key.Az), Conversions.ToSql(anag.Key.Tipo), Conversions.ToSql(anag.Key.Cod));
            using (var cmd = this.storage.CreateCommand(sql))
            using (var dr = cmd.ExecuteReader())
            {
                // Read returns true only if the reader has at least one row.
                return dr.Read();
            }
        }

        public bool HasInsolutiOrRDScadute(Anag anag)
        {
            // Looks for open rows that are either marked Ins or are Tipo exactly 3, past due
            // before today's date and with a positive Imp. Placeholder {3} is the date, and it
            // comes last in the argument list.
            string sql = string.Format(
                "SELECT Az FROM Scaden WHERE (Ins = 1 OR (Tipo = 3 AND DataScad < {3} AND Imp > 0)) AND coalesce(Scaden.Saldo,'') <> 'S' AND Scaden.Az = {0} AND Scaden.AnaTipo = {1} AND Scaden.AnaCod = {2} LIMIT 1",
                Conversions.ToSql(anag.Key.Az), Conversions.ToSql(anag.Key.Tipo), Conversions.ToSql(anag.Key.Cod), Conversions.ToSqlDateOnly(DateTime.Now));
            using (var cmd = this.storage.CreateCommand(sql))
            using (var dr = cmd.ExecuteReader())
            {
                return dr.Read();
            }
        }

        public bool HasScaden(Anag anag)
        {
            // Reports whether the customer has any Scaden row not settled with 'S'. It ignores
            // type, Ins and due date.
            string sql = string.Format(
                "SELECT Az FROM Scaden WHERE coalesce(Scaden.Saldo,'') <> 'S' AND Scaden.Az = {0} AND Scaden.AnaTipo = {1} AND Scaden.AnaCod = {2} LIMIT 1",
                Conversions.ToSql(anag.Key.Az), Conversions.ToSql(anag.Key.Tipo), Conversions.ToSql(anag.Key.Cod));
            using (var cmd = this.storage.CreateCommand(sql))
            using (var dr = cmd.ExecuteReader())
            {
                return dr.Read();
            }
        }

        public decimal GetTotOpenScaden(Anag anag, FiltraStatoPagamento filtraStatoPag)
        {
            // The agent filter comes from the profile agent's PrivVisSca, cast to FiltroScadenze.
            // TbAgente must be set on the profile, because it is dereferenced without a null
            // check.
            var filterScad = (BriraRa.Constants.FiltroScadenze)Application.Current.CurrentProfile.TbAgente.PrivVisSca;
            using (var cmd = this.GetAllOpenScadenCommand(anag.Key.Az, anag.Key.Tipo, anag.Key.Cod, SqlLiterals.SqlDateMin, SqlLiterals.SqlDateMax, filterScad, 0, filtraStatoPag))
            {
                // Wraps the whole open-item query as a subquery. Each sum is rounded to 2 decimals
                // before subtracting. For example, an Imp sum of 150.004 and a paid sum of 50.006
                // give 150.00 - 50.01 = 99.99. IFNULL turns a row with no payments into 0 paid.
                cmd.CommandText = "SELECT ROUND(SUM(Imp),2) - ROUND(SUM(IFNULL(ImpPagSum,0)),2) as Total FROM (" + cmd.CommandText + ") Scad";
                return cmd.ExecuteScalar<decimal>();
            }
        }

        protected override void LoadProperties(Scaden entity, LoadEntityContext context)
        {
            base.LoadProperties(entity, context);
            // The base call loads the mapped fields. ImpPagSum is then read separately from the
            // computed alias defined in SQL_P1.
            entity.ImpPagSum = context.Reader.ToDecimal("ImpPagSum");
        }

        /// <summary>
        /// Returns a DataSet with three tables: Anag for the customer, Scaden for the open items in
        /// report order, and Totali with one row of sums.
        /// </summary>
        public System.Data.DataSet GetReportData(ScadenType filter, FiltroScadenze filtroAgente,
            Anag anag, FiltraStatoPagamento filtraStatoPagamento, params TipoScaden[] tipi)
        {
            System.Data.DataSet dsReport = new System.Data.DataSet();
            // Unlike Tipo and Cod, Az is written into the SQL by string.Format without
            // Conversions.ToSql.
            string sql = string.Format("SELECT * FROM Anag WHERE Az = {0} AND Tipo = {1} AND Cod = {2}", anag.Key.Az, LorleTec.Core.Conversions.ToSql(anag.Key.Tipo), LorleTec.Core.Conversions.ToSql(anag.Key.Cod));
            dsReport.Tables.Add(storage.Execute(sql, "Anag"));

            using (var cmd = this.GetAllOpenScadenCommand(anag.Key.Az, anag.Key.Tipo, anag.Key.Cod, SqlLiterals.SqlDateMin, SqlLiterals.SqlDateMax, filtroAgente, -1, filtraStatoPagamento, tipi))
            {
                // ORDER BY goes after the agent filter. This works only because the -1 limit left
                // no LIMIT clause for it to follow.
                cmd.CommandText += " ORDER BY Scaden.Aut, Scaden.Tipo, Scaden.DataScad, Scaden.Num, Scaden.Rata";
                var tbl = storage.Execute(cmd, "Scaden");
                dsReport.Tables.Add(tbl);
                System.Data.DataTable tblTotals = new System.Data.DataTable("Totali");
                tblTotals.Columns.Add(new System.Data.DataColumn("TotImpSca", typeof(decimal)));
                tblTotals.Columns.Add(new System.Data.DataColumn("TotFat", typeof(decimal)));
                tblTotals.Columns.Add(new System.Data.DataColumn("TotImpPag", typeof(decimal)));
                System.Data.DataRow rowTot = tblTotals.NewRow();
                decimal totImpSca = 0;
                decimal totTotFat = 0;
                decimal totImpPag = 0;
                // Totals are summed in C# over the fetched rows. A NULL ImpPagSum from the LEFT
                // join, or a NULL Imp or TotFat, counts as zero. Each value is converted to
                // decimal whatever numeric type the provider returned.
                foreach (System.Data.DataRow dr in tbl.Rows)
                {
                    var imp = dr["Imp"];
                    if (imp == null || imp == System.DBNull.Value)
                        imp = decimal.Zero;
                    totImpSca += (decimal)Convert.ChangeType(imp, typeof(decimal));
                    var totFat = dr["TotFat"];
                    if (totFat == null || totFat == System.DBNull.Value)
                        totFat = decimal.Zero;
                    totTotFat += (decimal)Convert.ChangeType(totFat, typeof(decimal));
                    var impPag = dr["ImpPagSum"];
                    if (impPag == null || impPag == System.DBNull.Value)
                        impPag = decimal.Zero;
                    totImpPag += (decimal)Convert.ChangeType(impPag, typeof(decimal));
                }
                rowTot["TotImpSca"] = totImpSca;
                rowTot["TotFat"] = totTotFat;
                rowTot["TotImpPag"] = totImpPag;
                tblTotals.Rows.Add(rowTot);
                dsReport.Tables.Add(tblTotals);
            }
            return dsReport;
        }

        /// <summary>
        /// Builds receipt data from the edited lists without querying. The result holds a Header
        /// table, one Anag row, one Scaden row per ScadenPag, and a Totali row.
        /// </summary>
        public System.Data.DataSet GetReceiptData(List<ScadenPag> editedScadenPag, List<Scaden> editedScaden, List<DocTes> editedDocs, Anag anag)
        {
            System.Data.DataSet dsReport = new System.Data.DataSet();
            //// Intestazione
            DataTable tblHeader = new DataTable("Header");
            tblHeader.Columns.Add("DataPag");
            DataRow rHeader = tblHeader.NewRow();
            // The payment date comes from the first payment only. An empty list leaves DataPag
            // null.
            rHeader["DataPag"] = editedScadenPag.FirstOrDefault()?.DataPag.ToShortDateString();
            tblHeader.Rows.Add(rHeader);
            dsReport.Tables.Add(tblHeader);

            /// Anagrafica
            var metaAnag = EntityMetadata.GetMetadata(typeof(Anag));
            var tblAnag = new DataTable("Anag");
            // Columns follow the Anag entity metadata, key fields first. Only RagSoc, ParIva and
            // CodFis plus the extra IndirizzoCompleto are filled. The metadata must expose those
            // field names, or the DataRow indexer throws.
            foreach (var field in metaAnag.PrimaryKeyFields)
                tblAnag.Columns.Add(field.FieldName, field.PropertyInfo.PropertyType);
            foreach (var field in metaAnag.Fields)
                tblAnag.Columns.Add(field.FieldName, field.PropertyInfo.PropertyType);
            tblAnag.Columns.Add("IndirizzoCompleto", typeof(string));
            var rAnag = tblAnag.NewRow();
            rAnag["RagSoc"] = anag.RagSoc;
            rAnag["IndirizzoCompleto"] = anag.IndirizzoCompleto;
            rAnag["ParIva"] = anag.ParIva;
            rAnag["CodFis"] = anag.CodFis;
            tblAnag.Rows.Add(rAnag);
            dsReport.Tables.Add(tblAnag);


            // The Scaden columns come from the entity metadata plus extra columns for the payment,
            // the referenced document, and the source type of each row.
            var metaScaden = EntityMetadata.GetMetadata(typeof(Scaden));
            var tblScaden = new DataTable("Scaden");
            // aggiungo i campi della chiave primaria + gli altri campi + i campi calcolati
            foreach (var field in metaScaden.PrimaryKeyFields)
                tblScaden.Columns.Add(field.FieldName, field.PropertyInfo.PropertyType);
            foreach (var field in metaScaden.Fields)
                tblScaden.Columns.Add(field.FieldName, field.PropertyInfo.PropertyType);
            tblScaden.Columns.Add("ImpPag", typeof(decimal));
            tblScaden.Columns.Add("DataPag", typeof(DateTime));
            tblScaden.Columns.Add("DocRifTipo", typeof(string));
            tblScaden.Columns.Add("DocRifAnno", typeof(short));
            tblScaden.Columns.Add("DocRifSerie", typeof(string));
            tblScaden.Columns.Add("DocRifNr", typeof(int));
            tblScaden.Columns.Add("ProvTipo", typeof(string));
            tblScaden.Columns.Add("DesProvTipo", typeof(string));
            decimal totImpSca = 0;
            decimal totTotFat = 0;
            decimal totImpPag = 0;
            // Each payment is matched to an edited Scaden by rebuilding a ScadenKey from the
            // payment's own fields. If there is no match, it is matched to an edited document
            // through DocTesKey.
            foreach (var scaden in editedScadenPag)
            {
                var source = editedScaden.FirstOrDefault(x => x.Key.Equals(
                    new ScadenKey(scaden.Key.Az, scaden.AnaTipo, scaden.AnaCod, scaden.ScaAnno, scaden.ScaSerie, scaden.ScaNum, scaden.ScaRata)));
                var rScaden = tblScaden.NewRow();
                if (source != null)
                {
                    rScaden["DataScad"] = source.DataScad;
                    rScaden["Imp"] = source.Imp;
                    rScaden["DataFat"] = source.DataFat;
                    rScaden["TotFat"] = source.TotFat;

                    rScaden["Rata"] = source.Key.Rata;
                    rScaden["Anno"] = source.Key.Anno;
                    rScaden["Serie"] = source.Key.Serie;
                    rScaden["Num"] = source.Key.Num;
                    // "S" marks a row filled from an installment, and "D" below marks one filled
                    // from a document.
                    rScaden["ProvTipo"] = "S";
                    rScaden["DesProvTipo"] = "Scad.";
                    totImpSca += source.Imp;
                    totTotFat += source.TotFat;
                }
                else
                {
                    // è una ricevuta non di acconto
                    var docRif = editedDocs.FirstOrDefault(x => x.Key.Equals(
                        new DocTesKey(scaden.Key.Az, scaden.DocRifTipo, scaden.DocRifAnno, scaden.DocRifSerie, scaden.DocRifNr)));
                    if (docRif != null)
                    {
                        rScaden["DataScad"] = docRif.Data;
                        rScaden["Imp"] = docRif.Totale;
                        rScaden["DataFat"] = docRif.Data;
                        rScaden["TotFat"] = docRif.Totale;
                        rScaden["Rata"] = 0;
                        rScaden["DocRifTipo"] = scaden.DocRifTipo;
                        rScaden["DocRifAnno"] = scaden.DocRifAnno;
                        rScaden["DocRifSerie"] = scaden.DocRifSerie;
                        rScaden["DocRifNr"] = scaden.DocRifNr;
                        rScaden["Anno"] = docRif.Key.Anno;
                        rScaden["Serie"] = docRif.Key.Serie;
                        rScaden["Num"] = docRif.Key.Nr;
                        rScaden["ProvTipo"] = "D";
                        // The short description DesSint is preferred. The full Des is used only
                        // when DesSint is null or empty.
                        rScaden["DesProvTipo"] = string.IsNullOrEmpty(docRif.TbDocTipo.DesSint) ? docRif.TbDocTipo.Des : docRif.TbDocTipo.DesSint;
                        totImpSca += docRif.Totale;
                        totTotFat += docRif.Totale;
                    }
                }
                // ImpPag and DataPag are written for every payment, even one that matched neither
                // list. So TotImpPag counts every payment, while TotImpSca and TotFat count only
                // matched rows.
                rScaden["ImpPag"] = scaden.ImpPag;
                rScaden["DataPag"] = scaden.DataPag;
                tblScaden.Rows.Add(rScaden);
                totImpPag += scaden.ImpPag;
            }
            dsReport.Tables.Add(tblScaden);

            // The totals table has the same three columns as the one in GetReportData, so both
            // data sets share the Totali shape.
            System.Data.DataTable tblTotals = new System.Data.DataTable("Totali");
            tblTotals.Columns.Add(new System.Data.DataColumn("TotImpSca", typeof(decimal)));
            tblTotals.Columns.Add(new System.Data.DataColumn("TotFat", typeof(decimal)));
            tblTotals.Columns.Add(new System.Data.DataColumn("TotImpPag", typeof(decimal)));
            System.Data.DataRow rowTot = tblTotals.NewRow();
            rowTot["TotImpSca"] = totImpSca;
            rowTot["TotFat"] = totTotFat;
            rowTot["TotImpPag"] = totImpPag;
            tblTotals.Rows.Add(rowTot);
            dsReport.Tables.Add(tblTotals);
            return dsReport;
        }
    }
}
