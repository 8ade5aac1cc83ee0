/*
 * Keeps per-customer credit figures in ProgrAnag and running totals in ProgrAnagTmp, keyed by
 * company, AnaTipo, AnaCod and CodDest. AddMobTot and SubtractMobTot apply a document's amounts
 * with opposite signs through two methods: UpdateMobTot, which updates or inserts the totals row,
 * and UpdateMobTotResi, which keeps month-by-month figures. GetFidoResiduo combines the stored
 * residual credit with these running totals, and ClearProgrTmp zeroes them for a company. Every
 * statement is built by concatenating values formatted with ToSql.
 */
using One.Repositories;
using BriraRa.Data;
using BriraRa.Entities;
using System;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    public class ProgrAnagRepository : OneRepository<ProgrAnag, ProgrAnagKey>
    {
        public ProgrAnagRepository(OneStorage storage) : base(storage)
        {
        }

        /// <summary>
        /// Zeroes every running total for the company but keeps the rows, so later updates in
        /// UpdateMobTot still find them. ResMeseRif 0 also makes the next UpdateMobTotResi call
        /// roll over, whatever month the document has.
        /// </summary>
        public void ClearProgrTmp(short codAz)
        {
            string sql = "UPDATE ProgrAnagTmp SET TotBVDaFat = 0, TotBVImpPag = 0, TotFatImpPag = 0, TotInsImpPag = 0, TotEsp = 0,";
            sql += " ResMeseRif = 0, ResTotFatPrec = 0, ResTotBVDaFatPrec = 0, ResTotFat = 0, ResTotBVDaFat = 0, ResUti = 0";
            sql += " WHERE Az = " + Conversions.ToSql(codAz);
            storage.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Residual credit = FidoRes + TotBVImpPag + TotFatImpPag + TotInsImpPag - TotEsp, each
        /// summed and defaulting to 0. Example: FidoRes 1000, payments 200, 0 and 50, and TotEsp
        /// 400 give 850. A missing ProgrAnagTmp row leaves just FidoRes.
        /// </summary>
        public decimal GetFidoResiduo(short codAz, string anaTipo, int anaCod, string codDest)
        {
            string sql = "SELECT COALESCE(SUM(pr.FidoRes), 0)";

            sql += " + COALESCE(SUM(prt.TotBVImpPag), 0) + COALESCE(SUM(prt.TotFatImpPag), 0) + COALESCE(SUM(prt.TotInsImpPag), 0)";
            sql += " - COALESCE(SUM(prt.TotEsp), 0)";

            sql += " FROM ProgrAnag pr";
            sql += " LEFT JOIN ProgrAnagTmp prt ON";
            sql += "   pr.Az = prt.Az AND";
            sql += "   pr.AnaTipo = prt.AnaTipo AND";
            sql += "   pr.AnaCod = prt.AnaCod AND";
            sql += "   pr.CodDest = prt.CodDest";
            sql += " WHERE pr.Az = " + Conversions.ToSql(codAz);
            sql += "   AND pr.AnaTipo = " + anaTipo.ToSql();
            sql += "   AND pr.AnaCod = " + anaCod.ToSql();
            // Only the ProgrAnag row with a blank or null CodDest counts. The join then picks
            // ProgrAnagTmp rows with the same CodDest, and a null one matches nothing by equality.
            sql += " AND (pr.CodDest = '' or pr.CodDest IS NULL)";

            return storage.ExecuteScalar<decimal>(sql, 0);
        }

        public decimal GetFidoConcesso(short codAz, string anaTipo, int anaCod, string codDest)
        {
            // Returns FidoCon for the customer, with null read as 0.
            string sql = "SELECT COALESCE(pr.FidoCon, 0)";
            sql += " FROM ProgrAnag pr";
            sql += " LEFT JOIN ProgrAnagTmp prt ON";
            sql += "   pr.Az = prt.Az AND";
            sql += "   pr.AnaTipo = prt.AnaTipo AND";
            sql += "   pr.AnaCod = prt.AnaCod AND";
            sql += "   pr.CodDest = prt.CodDest";
            sql += " WHERE pr.Az = " + Conversions.ToSql(codAz);
            sql += "   AND pr.AnaTipo = " + anaTipo.ToSql();
            sql += "   AND pr.AnaCod = " + anaCod.ToSql();

            return storage.ExecuteScalar<decimal>(sql, 0);
        }

        /// <summary>
        /// True when FidoCon is 0 or null, so a zero value is reported as no limit.
        /// </summary>
        public bool UnlimitedFido(short codAz, string anaTipo, int anaCod, string codDest)
        {
            string sql = "SELECT COALESCE(pr.FidoCon, 0)";
            sql += " FROM ProgrAnag pr";
            sql += " WHERE pr.Az = " + Conversions.ToSql(codAz);
            sql += " AND pr.AnaTipo = " + anaTipo.ToSql();
            sql += " AND pr.AnaCod = " + anaCod.ToSql();
            return storage.ExecuteScalar<decimal>(sql, 0) == 0;
        }

        /// <summary>
        /// Adds a document's amounts to the running totals. TotEsp gets totDocDaPag for every type,
        /// TotBVImpPag gets impPag, and TotBVDaFat gets totDocDaPag only for BV and FV. Example: an
        /// OV of 120 with 20 paid adds 0, 20 and 120. When both amounts are zero, nothing changes
        /// and no row is created.
        /// </summary>
        private void UpdateMobTot(short codAz, string docTipo, string anaTipo, int anaCod, string codDest, decimal totDocDaPag, decimal impPag)
        {
            if (totDocDaPag == 0 && impPag == 0) return;

            bool docFatturazione = docTipo == "BV" || docTipo == "FV";

            // A CodDest of "0" is stored as "", matching the blank destination that GetFidoResiduo
            // reads.
            string codDestmp = codDest == "0" ? "" : codDest;
            
            string sql = "UPDATE ProgrAnagTmp SET TotBVDaFat = (coalesce(TotBVDaFat, 0) + " + (docFatturazione ? totDocDaPag : 0m).ToSql() + "),";
            sql += " TotBVImpPag = (coalesce(TotBVImpPag, 0) + " + impPag.ToSql() + "),";
            sql += " TotEsp = (coalesce(TotEsp, 0) + " + totDocDaPag.ToSql() + ")";
            sql += " WHERE Az = " + Conversions.ToSql(codAz);
            sql += " AND AnaTipo = " + anaTipo.ToSql();
            sql += " AND AnaCod = " + anaCod.ToSql();
            sql += " AND CodDest = " + codDestmp.ToSql();

            // No updated row means the row does not exist yet, so it is inserted with the same
            // amounts and zeroed month figures. Columns not listed get the table's defaults.
            if (storage.ExecuteNonQuery(sql) == 0)
            {
                sql = "INSERT INTO ProgrAnagTmp (Az, AnaTipo, AnaCod, CodDest, TotBVDaFat, TotBVImpPag, TotEsp, ResMeseRif, ResTotFat, ResTotBVDaFat, ResUti)";
                sql += " VALUES(" + Conversions.ToSql(codAz) + ", ";
                sql += anaTipo.ToSql() + ", ";
                sql += anaCod.ToSql() + ", ";
                sql += codDestmp.ToSql() + ", ";
                sql += (docFatturazione ? totDocDaPag : 0m).ToSql() + ", ";
                sql += impPag.ToSql() + ", ";
                sql += totDocDaPag.ToSql() + ", ";
                sql += "0, 0, 0, 0)";
                storage.ExecuteNonQuery(sql);
            }
        }

        public void SubtractMobTot(DocTesEntity entity)
        {
            // && binds before ||, so this covers a BV with Evas other than "S", any FV, and any
            // OV. The amount is Totale less TotOmag, negated here and passed unchanged in
            // AddMobTot.
            if (entity.DocTipo == "BV" && entity.Evas != "S" || entity.DocTipo == "FV" || entity.DocTipo == "OV")
                UpdateMobTot(entity.Key.Az, entity.DocTipo, entity.AnaTipo, entity.AnaCod, entity.CodDest, -(entity.Totale - entity.TotOmag), -entity.TotImpPag);

            // UpdateMobTot runs first so that a missing totals row can be inserted before
            // UpdateMobTotResi looks for it; UpdateMobTotResi only updates.
            if (entity.DocTipo == "BV" || entity.DocTipo == "FV")
                UpdateMobTotResi(entity.Key.Az, entity.DocTipo, entity.AnaTipo, entity.AnaCod, entity.CodDest, entity.Data, -entity.TotReso, -entity.TotImp);
        }

        public void AddMobTot(DocTesEntity entity)
        {
            if (entity.DocTipo == "BV" && entity.Evas != "S" || entity.DocTipo == "FV" || entity.DocTipo == "OV")
                UpdateMobTot(entity.Key.Az, entity.DocTipo, entity.AnaTipo, entity.AnaCod, entity.CodDest, entity.Totale - entity.TotOmag, entity.TotImpPag);

            if (entity.DocTipo == "BV" || entity.DocTipo == "FV")
                UpdateMobTotResi(entity.Key.Az, entity.DocTipo, entity.AnaTipo, entity.AnaCod, entity.CodDest, entity.Data, entity.TotReso, entity.TotImp);
        }

        /// <summary>
        /// Keeps month figures: BV amounts go to ResTotBVDaFat, FV amounts to ResTotFat, and ResUti
        /// takes totReso. The Prec columns hold the month before ResMeseRif. Nothing happens when
        /// totImp is 0, or when no row exists, since every branch only updates.
        /// </summary>
        public void UpdateMobTotResi(short codAz, string docTipo, string anaTipo, int anaCod, string codDest, DateTime dataDoc, decimal totReso, decimal totImp)
        {
            if (totImp == 0)
                return;

            bool docFatturazione = docTipo == "BV";
            bool docFatturazioni = docTipo == "FV";
            int mese = dataDoc.Month;

            string codDestmp = codDest == "0" ? "" : codDest;

            string sql = "SELECT COALESCE(ResMeseRif, 0) FROM ProgrAnagTmp";
            sql += " WHERE Az = " + Conversions.ToSql(codAz);
            sql += " AND AnaTipo = " + anaTipo.ToSql();
            sql += " AND AnaCod = " + anaCod.ToSql();
            sql += " AND CodDest = " + codDestmp.ToSql();

            int meseRif = storage.ExecuteScalar<int>(sql, 0);

            // A later month, or January after December, starts a new month. Examples with
            // ResMeseRif 3: month 4 rolls over, month 3 accumulates, month 2 adds to Prec, and
            // month 1 is ignored. With ResMeseRif 12, January rolls over; with ResMeseRif 1,
            // December counts as the previous month. ResMeseRif 0 rolls over for any month.
            if ((mese > meseRif && !((mese == 12) && (meseRif == 1))) || ((mese == 1) && (meseRif == 12)))
            {
                sql = "UPDATE ProgrAnagTmp SET";
                sql += " ResMeseRif = " + mese.ToSql() + ",";
                // The Prec columns take the figures of the month being closed. The current figures
                // are then replaced by this document's amounts rather than added to.
                sql += " ResTotFatPrec = ResTotFat,";
                sql += " ResTotBVDaFatPrec = ResTotBVDaFat,";
                sql += " ResTotFat = " + (docFatturazioni ? totImp : 0m).ToSql() + ",";
                sql += " ResTotBVDaFat = " + (docFatturazione ? totImp : 0m).ToSql() + ",";
                sql += " ResUti = " + totReso.ToSql();
                sql += " WHERE Az = " + Conversions.ToSql(codAz);
                sql += " AND AnaTipo = " + anaTipo.ToSql();
                sql += " AND AnaCod = " + anaCod.ToSql();
                sql += " AND CodDest = " + codDestmp.ToSql();

                storage.ExecuteNonQuery(sql);
                
            }
            else if (mese == meseRif)
            {
                // Same month: the amounts are added to the current figures and to ResUti.
                sql = "UPDATE ProgrAnagTmp SET";
                sql += " ResTotFat = (coalesce(ResTotFat, 0) + " + (docFatturazioni ? totImp : 0m).ToSql() + "),";
                sql += " ResTotBVDaFat = (coalesce(ResTotBVDaFat, 0) + " + (docFatturazione ? totImp : 0m).ToSql() + "),";
                sql += " ResUti = (coalesce(ResUti, 0) + " + totReso.ToSql() + ")";
                sql += " WHERE Az = " + Conversions.ToSql(codAz);
                sql += " AND AnaTipo = " + anaTipo.ToSql();
                sql += " AND AnaCod = " + anaCod.ToSql();
                sql += " AND CodDest = " + codDestmp.ToSql();

                storage.ExecuteNonQuery(sql);
            }
            else if (mese == meseRif - 1 || ((mese == 12) && (meseRif == 1)))
            {
                // Previous month: only the Prec figures grow, and ResUti is left as it is.
                sql = "UPDATE ProgrAnagTmp SET";
                sql += " ResTotFatPrec = (coalesce(ResTotFatPrec, 0) + " + (docFatturazioni ? totImp : 0m).ToSql() + "),";
                sql += " ResTotBVDaFatPrec = (coalesce(ResTotBVDaFatPrec, 0) + " + (docFatturazione ? totImp : 0m).ToSql() + ")";
                sql += " WHERE Az = " + Conversions.ToSql(codAz);
                sql += " AND AnaTipo = " + anaTipo.ToSql();
                sql += " AND AnaCod = " + anaCod.ToSql();
                sql += " AND CodDest = " + codDestmp.ToSql();

                storage.ExecuteNonQuery(sql);
            }
        }

    }
}
