/*
 * Reads document headers from the DocTes table and computes amounts over document rows, payment
 * schedules and per-party progress tables, all through the inherited storage object. The list and
 * total methods that take SearchDocumentOptions share one filter built by GetSqlWhereClause, so a
 * document list and its totals cover the same documents. Some queries pass values positionally as
 * @p0..@pN to CreateCommand, others inline values converted by Conversions.ToSql into the SQL
 * text. The per-party total methods from GetTotImportoDocumenti onward catch every exception and
 * report it through Application.Current.Messages, so a failed query reaches the caller as zero, or
 * as partial sums in GetTotRes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using One.Repositories;
using BriraRa.Entities;
using BriraRa.Searches;
using LorleTec.Core.Data;
using LorleTec.Core;

namespace BriraRa.Repositories
{

    /// <summary>
    /// Repository of DocTes entities keyed by DocTesKey, running its queries against the storage
    /// given to the constructor.
    /// </summary>
    public class DocTesRepository : OneRepository<DocTes, DocTesKey>
    {
        #region Constructors
        public DocTesRepository(OneStorage storage) : base(storage)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts from the base select-all command for the agent's Az and appends conditions
        /// beginning with AND, so it relies on the base text already ending in a WHERE condition.
        /// Both date bounds are inclusive and compared as full values: with aData at midnight,
        /// documents dated later that same day are not returned.
        /// </summary>
        public IEnumerable<DocTes> GetAllDocEmessi(TbAgente agente, DateTime daData, DateTime aData)
        {
            var cmd = GetCommandSelectAll(agente.Key.Az);
            cmd.CommandText += string.Format(" AND DocTipo IN ('PV', 'OV', 'BV','FV') AND DocTes.Data >= {0} AND DocTes.Data <= {1} AND ReplUid = {2}", Conversions.ToSql(daData), Conversions.ToSql(aData), Conversions.ToSql(agente.Key.Cod));
            return GetAll(cmd);
        }

        /// <summary>
        /// Collects the distinct Tipo values used by DocTes in an inclusive date range, then looks
        /// each one up as a TbDocTipo. Only types whose lookup reports Exists are returned, so a
        /// Tipo found in DocTes but missing from the type table is dropped.
        /// </summary>
        public List<TbDocTipo> GetDistinctTbDocTipi(DateTime daData, DateTime aData, AnagKey anagKey = null)
        {
            var result = new List<TbDocTipo>();
            TbDocTipoRepository repos = null;
            string strWhere = "Az = @p0 AND Data >= @p1 AND Data <= @p2";

            // The party filter is added only for a non-null key with a non-zero Cod; otherwise
            // every party's documents count.
            if (anagKey != null && anagKey.Cod != 0)
                strWhere += " AND AnaTipo = @p3 AND AnaCod = @p4";
            
            // All five values are always passed; when the party filter is off, @p3 and @p4 are
            // simply absent from the text, and anagKey?. turns a null key into null values.
            using (var cmd = storage.CreateCommand("SELECT DISTINCT Tipo FROM DocTes WHERE " + strWhere, codAz, daData, aData, anagKey?.Tipo, anagKey?.Cod))
            {
                // The per-row callback reads through repos, which is assigned only in the second
                // callback, so each row depends on that callback having run before it.
                storage.ExecuteReader(cmd, (IDataReader reader) =>
                {
                    // ?? replaces a null Tipo with an empty code before the key is built.
                    TbDocTipoKey tbDocTipoKey = new TbDocTipoKey(codAz, reader.GetString(0) ?? "");
                    var tbDocTipo = repos.Read(tbDocTipoKey);
                    if (tbDocTipo.Exists)
                        result.Add(tbDocTipo);
                },
                (reader) =>
                {
                    repos = new TbDocTipoRepository((OneStorage)storage);
                });
            }

            return result;
        }

        /// <summary>
        /// Adds the shared filter as one parenthesised term and sorts by Tipo, then newest Data,
        /// newest Anno, Serie and highest Nr first.
        /// </summary>
        public IEnumerable<DocTes> GetAll(SearchDocumentOptions options)
        {
            using (var cmd = GetCommandSelectAll(codAz))
            {
                cmd.CommandText += string.Format(" AND ({0}) ORDER BY Tipo, Data DESC, Anno DESC, Serie, Nr DESC", GetSqlWhereClause(options));
                return GetAll(cmd);
            }
        }

        /// <summary>
        /// Sums a value over the DocRig rows of one document: rows with evas = 'S' use PrzNetto *
        /// QtaMag, all others PrzNetto * QtaEvas, with NULLs counted as 0. Example: an 'S' row at
        /// 2.5 × QtaMag 4 gives 10, another row at 3 × QtaEvas 2 gives 6, total 16.
        /// </summary>
        public decimal GetTotEvas(DocTesKey docTes)
        {
            var sql = "SELECT SUM(CASE WHEN evas = 'S' THEN COALESCE(PrzNetto, 0.0) * COALESCE(QtaMag, 0.0) ELSE COALESCE(PrzNetto, 0.0) * COALESCE(QtaEvas, 0.0) END) AS TotEvas FROM DocRig WHERE Az = @p0 AND Tipo = @p1 AND Anno = @p2 AND Serie = @p3 AND Nr = @p4";
            using (var cmd = storage.CreateCommand(sql, docTes.Az, docTes.Tipo, docTes.Anno, docTes.Serie, docTes.Nr))
            {
                // Convert.ToDecimal turns the scalar result, or the 0.0 default, into a decimal.
                return Convert.ToDecimal(storage.ExecuteScalar(cmd, 0.0));
            }
        }

        /// <summary>
        /// Same sum as above, over the rows of every document matched by the options through the
        /// header join. The filter qualifies its columns with DocTes., which matters here because
        /// DocRig has Tipo, Anno, Serie and Nr too.
        /// </summary>
        public decimal GetTotEvas(SearchDocumentOptions options)
        {
            var sql = string.Format("SELECT SUM(CASE WHEN DocRig.Evas = 'S' THEN COALESCE(PrzNetto, 0.0) * COALESCE(QtaMag, 0.0) ELSE COALESCE(PrzNetto, 0.0) * COALESCE(QtaEvas, 0.0) END) AS TotEvas FROM DocRig INNER JOIN DocTes ON DocTes.Az = DocRig.Az AND DocTes.Tipo = DocRig.Tipo AND DocTes.Anno = DocRig.Anno AND DocTes.Serie = DocRig.Serie AND DocTes.Nr = docrig.Nr WHERE {0}", GetSqlWhereClause(options));
            using (var cmd = storage.CreateCommand(sql))
            {
                return Convert.ToDecimal(storage.ExecuteScalar(cmd, 0.0));
            }
        }

        /// <summary>
        /// Sums ImpPag, NULL counted as 0, over the headers matched by the shared filter.
        /// </summary>
        public decimal GetTotPag(SearchDocumentOptions options)
        {
            var sql = string.Format("SELECT SUM(COALESCE(ImpPag, 0.0)) AS TotPag FROM DocTes WHERE {0}", GetSqlWhereClause(options));
            using (var cmd = storage.CreateCommand(sql))
            {
                return storage.ExecuteScalar(cmd, Decimal.Zero);
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds the WHERE text shared by the list and total queries. The first condition is
        /// always written, so each later part can start with " AND". Unset options are skipped:
        /// empty strings, numbers not above zero, dates not after SqlDateMin and the Undefined sync
        /// state.
        /// </summary>
        string GetSqlWhereClause(SearchDocumentOptions options)
        {
            var result = new StringBuilder();

            // Sospesi selects rows with SyncDis = 1 or Bozza = 1; otherwise both flags must be
            // NULL or off.
            if (options.Sospesi)
                result.Append("(DocTes.SyncDis = 1 OR DocTes.Bozza = 1)");
            else
                result.Append("(DocTes.SyncDis IS NULL OR DocTes.SyncDis <> 1) AND (DocTes.Bozza IS NULL OR DocTes.Bozza = 0)");

            if (string.IsNullOrEmpty(options.Tipo) == false)
                result.AppendFormat(" AND DocTes.Tipo = {0}", Conversions.ToSql(options.Tipo));

            if (string.IsNullOrEmpty(options.DocTipo) == false)
                result.AppendFormat(" AND DocTes.DocTipo = {0}", Conversions.ToSql(options.DocTipo));

            if (options.Anno > 0)
                result.AppendFormat(" AND DocTes.Anno = {0}", Conversions.ToSql(options.Anno));

            if (string.IsNullOrEmpty(options.Serie) == false)
                result.AppendFormat(" AND DocTes.Serie = {0}", Conversions.ToSql(options.Serie));

            if (options.Nr > 0)
                result.AppendFormat(" AND DocTes.Nr = {0}", Conversions.ToSql(options.Nr));
            
            if (options.DaData > SqlLiterals.SqlDateMin)
                result.AppendFormat(" AND DocTes.Data >= {0}", Conversions.ToSql(options.DaData.Date));
            
            // The upper bound is exclusive midnight of the following day, so every time on AData's
            // day is included: AData at 15:30 gives Data < the next day at 00:00.
            if (options.AData > SqlLiterals.SqlDateMin)
                result.AppendFormat(" AND DocTes.Data < {0}", Conversions.ToSql(options.AData.AddDays(1).Date));
            
            // AnagKey and AnagDestKey are read without a null check, so the options must carry
            // both keys.
            if (options.AnagKey.Cod > 0)
                result.AppendFormat(" AND DocTes.AnaTipo = {0} AND DocTes.AnaCod = {1}", Conversions.ToSql(options.AnagKey.Tipo), Conversions.ToSql(options.AnagKey.Cod));
            
            if (string.IsNullOrEmpty(options.AnagDestKey.Cod) == false)
                result.AppendFormat(" AND DocTes.CodDest = {0}", Conversions.ToSql(options.AnagDestKey.Cod));
            
            if (options.SyncState != DocSyncState.Undefined)
                result.AppendFormat(" AND DocTes.SyncSta = {0}", Conversions.ToSql(options.SyncState));

            // The subquery finds rows of the same document whose Evas is 'C', empty or NULL. Evasi
            // true keeps documents with no such row, which includes documents with no rows at all;
            // false keeps documents with at least one.
            if (options.Evasi.HasValue)
            {
                var strSql = "SELECT Az FROM DocRig WHERE DocTes.Az = DocRig.Az AND DocTes.Tipo = DocRig.Tipo AND DocTes.Anno = DocRig.Anno AND DocTes.Serie = DocRig.Serie AND DocTes.Nr = docrig.Nr AND (DocRig.Evas = 'C' OR DocRig.Evas = '' OR DocRig.Evas IS NULL)";
                if (options.Evasi.Value)
                    result.AppendFormat(" AND NOT EXISTS ({0})", strSql);
                else
                    result.AppendFormat(" AND EXISTS ({0})", strSql);
            }

            // Incassati is a flag set. NonIncassati means Fat not 'S' and ImpPag 0;
            // ParzialmenteIncassati means Fat not 'S' and ImpPag above 0 but below Totale. The
            // selected states are joined with OR.
            if (options.Incassati != StatoIncasso.NessunFiltro)
            {
                string strSql = "";
                if ((options.Incassati & StatoIncasso.NonIncassati) == StatoIncasso.NonIncassati)
                {
                    strSql = " ((DocTes.Fat IS NULL OR DocTes.Fat <> 'S') AND COALESCE(DocTes.ImpPag,0) = 0)";
                }
                if ((options.Incassati & StatoIncasso.ParzialmenteIncassati) == StatoIncasso.ParzialmenteIncassati)
                {
                    if (!string.IsNullOrEmpty(strSql))
                        strSql += " OR ";
                    strSql += " ((DocTes.Fat IS NULL OR DocTes.Fat <> 'S') AND COALESCE(DocTes.ImpPag,0) > 0 AND COALESCE(DocTes.ImpPag,0) < DocTes.Totale)";
                }
                // The paid condition is added only when Incassati is exactly that value, not when
                // it is combined with other flags.
                if (options.Incassati == StatoIncasso.Incassati)
                {
                    if (!string.IsNullOrEmpty(strSql))
                        strSql += " OR ";
                    strSql += " (COALESCE(DocTes.Fat,'') = 'S' OR DocTes.ImpPag >= DocTes.Totale)";
                }

                // Either of the first two states wraps the OR list with Totale > 0, so documents
                // with a zero or negative total never match them. Example: both flags give
                // "DocTes.Totale > 0 AND ( (...) OR (...))".
                if ((options.Incassati & StatoIncasso.NonIncassati) == StatoIncasso.NonIncassati ||
                    (options.Incassati & StatoIncasso.ParzialmenteIncassati) == StatoIncasso.ParzialmenteIncassati)
                    strSql = "DocTes.Totale > 0 AND (" + strSql + ")";
                
                // If no state produced text, the clause is left unchanged.
                if (!string.IsNullOrEmpty(strSql))
                {
                    result.Append(" AND (" + strSql + ")");
                }                
            }
            return result.ToString();
        }

        /// <summary>
        /// Returns 0 for a null or empty anaTipo. Otherwise takes TotBVDaFat - TotBVImpPag from
        /// ProgrAnag, adds the same figure from ProgrAnagTmp and subtracts the ScadenPag payment
        /// balance. Example: 500 - 200 = 300, plus 50 from the Tmp table, minus 120 gives 230.
        /// </summary>
        public decimal GetTotImportoDocumenti(string anaTipo, int anaCod, string codDest)
        {
            if (anaTipo == null || anaTipo=="")
                return 0;

            string strSql = "";
            strSql += "SELECT ";
            strSql += "COALESCE(ProgrAnag.TotBVDaFat, 0) - ";
            strSql += "COALESCE(ProgrAnag.TotBVImpPag, 0)";
            strSql += "FROM ProgrAnag ";
            strSql += "WHERE ProgrAnag.Az = " + Conversions.ToSql(Application.Current.CurrentProfile.CodAz);

            if (!string.IsNullOrEmpty(anaTipo))
                strSql += " AND ProgrAnag.AnaTipo = " + Conversions.ToSql(anaTipo);
            // CodDest is filtered only together with a non-zero anaCod.
            if (anaCod != 0)
            {
                strSql += " AND ProgrAnag.AnaCod = " + Conversions.ToSql(anaCod);
                strSql += " AND ProgrAnag.CodDest = " + Conversions.ToSql(codDest);
            }

            try
            {
                decimal extRes = storage.ExecuteScalar(strSql, 0M);

                // Replace renames every ProgrAnag occurrence, column qualifiers included, so the
                // identical query runs on ProgrAnagTmp.
                strSql = strSql.Replace("ProgrAnag", "ProgrAnagTmp");

                decimal extTmp = storage.ExecuteScalar(strSql, 0M);


                extRes = extRes + extTmp;

                // Counts ImpPag - ImpAbb only for payment rows whose SyncDis, ScaNum and ScaRata
                // are all 0 or NULL.
                strSql = @"
                    SELECT
                        sum(COALESCE(ScadenPag.ImpPag, 0) - COALESCE(ScadenPag.ImpAbb, 0)) as TotPagSosp
                    FROM ScadenPag WHERE 
                    COALESCE(ScadenPag.SyncDis, 0) = 0
                    and COALESCE(ScadenPag.ScaNum,0) = 0
                    and COALESCE(ScadenPag.ScaRata,0) = 0";
                // The company code goes in as parameter @p0, passed to CreateCommand below, while
                // the other values are inlined.
                strSql += " AND ScadenPag.Az = @p0";

                if (!string.IsNullOrEmpty(anaTipo))
                    strSql += " AND ScadenPag.AnaTipo = " + Conversions.ToSql(anaTipo);
                if (anaCod != 0)
                {
                    strSql += " AND ScadenPag.AnaCod = " + Conversions.ToSql(anaCod);
                    // COALESCE makes a NULL CodDest match an empty codDest here, unlike the direct
                    // CodDest comparison in the ProgrAnag query.
                    strSql += " AND COALESCE(ScadenPag.CodDest, '') = " + Conversions.ToSql(codDest);
                }

                // Grouping gives one sum per party type, code and destination.
                strSql += $" group by ScadenPag.AnaTipo,ScadenPag.AnaCod,ScadenPag.CodDest";

                decimal extImpatt;
                using (var cmd = storage.CreateCommand(strSql, Application.Current.CurrentProfile.CodAz))
                {
                    extImpatt = storage.ExecuteScalar(cmd, 0M);
                }

                return extRes - extImpatt;
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
                return 0.0M;
            }

        }

        /// <summary>
        /// Sums Imp over the party's Scaden rows whose Saldo is not 'S'. With ins true only rows
        /// with Ins true count; with false, rows with Ins false or NULL. On an exception the error
        /// is reported and execution falls through to return 0.
        /// </summary>
        public decimal GetTotFatDaPag(string anaTipo, int anaCod, bool ins)
        {
            try
            {
                string strSql = "SELECT COALESCE(SUM(Imp), 0) AS DaPag FROM Scaden WHERE";
                strSql += " Az = " + Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
                strSql += " AND AnaTipo = " + Conversions.ToSql(anaTipo);
                strSql += " AND AnaCod = " + Conversions.ToSql(anaCod);
                strSql += " AND CoalEsce(Saldo, '') <> 'S'";

                if (ins)
                    strSql += " AND Ins = " + Conversions.ToSql(true);
                else
                    strSql += " AND (Ins = " + Conversions.ToSql(false) + " OR Ins IS NULL)";

                return storage.ExecuteScalar(strSql, 0M);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);

            }

            return 0;
        }
        /// <summary>
        /// Returns 0 for a null or empty anaTipo. Sums Imp over Scaden rows of that party whose
        /// Saldo is not 'S' and whose Ins is 0; a NULL Ins is excluded here. An anaCod of 0 drops
        /// the code filter and totals every party of that type.
        /// </summary>
        public decimal GetTotImportoFatturato(string anaTipo, int anaCod)
        {
            if (anaTipo == null || anaTipo == "")
                return 0;

            string strSql = "SELECT COALESCE(SUM(Imp), 0) AS DaPag FROM Scaden WHERE";
            strSql += " Scaden.Az = " + Conversions.ToSql(Application.Current.CurrentProfile.CodAz);

            if (!string.IsNullOrEmpty(anaTipo))
                strSql += " AND Scaden.AnaTipo = " + Conversions.ToSql(anaTipo);
            if (anaCod != 0)
                strSql += " AND Scaden.AnaCod = " + Conversions.ToSql(anaCod);

            strSql += " AND CoalEsce(Scaden.Saldo, '') <> 'S'";
            strSql += " AND Ins = 0";

            try
            {
                return storage.ExecuteScalar(strSql, 0M);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
                return 0.0M;
            }
        }

        /// <summary>
        /// Same query as GetTotImportoFatturato, restricted to rows with Ins = 1.
        /// </summary>
        public decimal GetTotImportoFatturatoInsoluto(string anaTipo, int anaCod)
        {
            if (anaTipo == null || anaTipo == "")
                return 0;

            string strSql = "SELECT COALESCE(SUM(Imp), 0) AS DaPag FROM Scaden WHERE";
            strSql += " Scaden.Az = " + Conversions.ToSql(Application.Current.CurrentProfile.CodAz);

            if (!string.IsNullOrEmpty(anaTipo))
                strSql += " AND Scaden.AnaTipo = " + Conversions.ToSql(anaTipo);
            if (anaCod != 0)
                strSql += " AND Scaden.AnaCod = " + Conversions.ToSql(anaCod);

            strSql += " AND CoalEsce(Scaden.Saldo, '') <> 'S'";
            strSql += " AND Ins = 1";

            try
            {
                return storage.ExecuteScalar(strSql, 0M);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
                return 0.0M;
            }
        }

        /// <summary>
        /// Sums payment amounts over the party's open Scaden rows with Ins = 0, matching ScadenPag
        /// by company, party, year, series, number and instalment. The LEFT JOIN keeps schedules
        /// without payments; their NULL ImpPag is ignored by SUM, and COALESCE yields 0 when
        /// nothing was paid.
        /// </summary>
        public decimal GetTotImportoPagato(string anaTipo, int anaCod)
        {
            if (anaTipo == null || anaTipo == "")
                return 0;

            string strSql = "SELECT COALESCE(SUM(ScadenPag.ImpPag), 0) ";
            strSql += "FROM Scaden LEFT JOIN ScadenPag ON ";
            strSql += "Scaden.Az = ScadenPag.Az AND ";
            strSql += "Scaden.AnaTipo = ScadenPag.AnaTipo AND ";
            strSql += "Scaden.AnaCod = ScadenPag.AnaCod AND ";
            strSql += "Scaden.Anno = ScadenPag.ScaAnno AND ";
            strSql += "Scaden.Serie = ScadenPag.ScaSerie AND ";
            strSql += "Scaden.Num = ScadenPag.ScaNum AND ";
            strSql += "Scaden.Rata = ScadenPag.ScaRata ";
            strSql += "WHERE";
            strSql += " Scaden.Az = " + Conversions.ToSql(Application.Current.CurrentProfile.CodAz);

            if (!string.IsNullOrEmpty(anaTipo))
                strSql += " AND Scaden.AnaTipo = " + Conversions.ToSql(anaTipo);
            if (anaCod != 0)
                strSql += " AND Scaden.AnaCod = " + Conversions.ToSql(anaCod);

            strSql += " AND CoalEsce(Scaden.Saldo, '') <> 'S'";
            strSql += " AND Scaden.Ins = 0";

            try
            {
                return storage.ExecuteScalar(strSql, 0M);
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
                return 0.0M;
            }
        }

        /// <summary>
        /// Adds the ResTotFatPrec, ResTotBVDaFatPrec and ResUti values of ProgrAnag and
        /// ProgrAnagTmp for one party, destination and ResMeseRif. Only the first row of each query
        /// is read.
        /// </summary>
        public void GetTotRes(string anaTipo, int anaCod, string codDest, int meseRif, out decimal resTotFat, out decimal resTotBVDaFat, out decimal resUti)
        {
            // The outputs are zeroed first so they hold values even when a query throws; after a
            // failure they keep whatever was added before it, for example the ProgrAnag figures if
            // the ProgrAnagTmp query fails.
            resTotFat = 0;
            resTotBVDaFat = 0;
            resUti = 0;

            try
            {
                string strSql = "SELECT ResTotFatPrec, ResTotBVDaFatPrec, ResUti FROM ProgrAnag";
                strSql += " WHERE Az = " + Conversions.ToSql(Application.Current.CurrentProfile.CodAz);
                strSql += " AND AnaTipo = " + Conversions.ToSql(anaTipo);
                strSql += " AND AnaCod = " + Conversions.ToSql(anaCod);
                strSql += " AND CodDest = " + Conversions.ToSql(codDest);
                strSql += " AND ResMeseRif = " + Conversions.ToSql(meseRif);

                using (var cmd = storage.CreateCommand())
                {
                    cmd.CommandText = strSql;
                    using (var rs = cmd.ExecuteReader())
                    {
                        if (rs.Read())
                        {
                            resTotFat = resTotFat + Conversions.ToDecimal(rs, "ResTotFatPrec");
                            resTotBVDaFat = resTotBVDaFat + Conversions.ToDecimal(rs, "ResTotBVDaFatPrec");
                            resUti = resUti + Conversions.ToDecimal(rs, "ResUti");
                        }
                    }
                }
                // Only "FROM ProgrAnag" needs replacing because the selected columns are
                // unqualified.
                strSql = strSql.Replace("FROM ProgrAnag", "FROM ProgrAnagTmp");
                using (var cmd = storage.CreateCommand())
                {
                    cmd.CommandText = strSql;
                    using (var rs = cmd.ExecuteReader())
                    {
                        if (rs.Read())
                        {
                            resTotFat = resTotFat + Conversions.ToDecimal(rs, "ResTotFatPrec");
                            resTotBVDaFat = resTotBVDaFat + Conversions.ToDecimal(rs, "ResTotBVDaFatPrec");
                            resUti = resUti + Conversions.ToDecimal(rs, "ResUti");

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.Messages.Error(ex);
            }
        }

        #endregion


    }
}
