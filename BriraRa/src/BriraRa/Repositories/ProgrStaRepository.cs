/*
 * Reads per-warehouse stock rows (ProgrSta) for an article or for a warehouse, joining warehouse
 * details from TbMag and adding local quantities from ProgrMagTmp where a query includes it. Each
 * method builds the SQL into a command and hands it to the base GetAll, which maps the rows to
 * entities.
 */
namespace BriraRa.Repositories
{
    using System;
    using LorleTec.Core;
    using BriraRa.Constants;
    using BriraRa.Entities;
    using One.Repositories;
    using System.Data.Common;
    using System.Collections;
    using System.Collections.Generic;

    class ProgrStaRepository : OneRepository<ProgrSta, ProgrStaKey>
    {
        public ProgrStaRepository(OneStorage storage) : base(storage)
        {

        }

        /// <summary>
        /// Returns every warehouse row of the article with TbMag description and data, ordered by
        /// description. Only committed ProgrSta quantities are included.
        /// </summary>
        public IEnumerable<ProgrSta> GetAll(ArticoloKey articolo)
        {
            using(var cmd = this.storage.CreateCommand())
            {
                cmd.CommandText = String.Format("SELECT ProgrSta.*, TbMag.Des, TbMag.Disp,TbMag.AnaTipo,TbMag.AnaCod,TbMag.CodDest FROM TbMag INNER JOIN ProgrSta ON ProgrSta.Az = TbMag.Az AND ProgrSta.CodMag = TbMag.Cod WHERE ProgrSta.Az = {0} AND ProgrSta.CodArt = {1} ORDER BY TbMag.Des", Conversions.ToSql(articolo.Az), Conversions.ToSql(articolo.Cod));
                return GetAll(cmd);
            }
        }

        /// <summary>
        /// Returns all articles of one warehouse. The committed and temporary rows are combined
        /// with UNION ALL and then grouped with their Esis summed, so an article present only in
        /// ProgrMagTmp still appears. Example: ProgrSta 8 plus a temporary -3 gives 5.
        /// </summary>
        public IEnumerable<ProgrSta> GetAll(short az, int codMag, bool? esistono = null)
        {
            using(var cmd = this.storage.CreateCommand())
            {
                string sql = " SELECT Az, CodMag, CodArt, Esis FROM ProgrSta WHERE ProgrSta.Az = " +
                              Conversions.ToSql(az) +
                              " AND ProgrSta.CodMag = " +
                              Conversions.ToSql(codMag) +
                              " ";

                sql += " UNION ALL ";

                sql += " SELECT Az, CodMag, CodArt, Esis FROM ProgrMagTmp WHERE ProgrMagTmp.Az = " +
                      Conversions.ToSql(az) +
                      " AND ProgrMagTmp.CodMag = " +
                      Conversions.ToSql(codMag);


                // The derived table reuses the alias ProgrSta, so the outer column names resolve
                // against the union. Columns the union lacks are filled with null or 0, and
                // ArtEsisDisp repeats the summed Esis.
                sql = "SELECT " +
                "ProgrSta.Az,  " +
                "ProgrSta.CodMag, " +
                "ProgrSta.CodArt, " +
                "null as DataIns, " +
                "null as DataMod, " +
                "null as UidIns, " +
                "null as UidMod, " +
                "null as Guid, " +
                "0 as StaRec, " +
                "0 as VerRec, " +
                "SUM(Coalesce(Esis,0)) as Esis, " +
                "0 as TotOrdVen, " +
                "0 as TotOrdAcq, " +
                "SUM(Coalesce(Esis,0)) as ArtEsisDisp FROM (" + sql + ") ProgrSta GROUP BY ProgrSta.Az, ProgrSta.CodMag, ProgrSta.CodArt";

                // esistono true keeps articles with a positive sum, false keeps those with zero or
                // less, and null keeps all.
                if(esistono != null)
                {
                    if(esistono.Value == true)
                    {
                        sql += " HAVING SUM(Coalesce(Esis,0)) > 0";
                    }
                    else
                    {
                        sql += " HAVING SUM(Coalesce(Esis,0)) <= 0";
                    }
                }

                cmd.CommandText = sql;
                return GetAll(cmd);
            }
        }

        public IEnumerable<ProgrSta> GetAllByMagDisp(ArticoloKey articolo)
        {
            const string sql = "SELECT ProgrSta.Az ,ProgrSta.CodMag,ProgrSta.CodArt,ProgrSta.Guid,ProgrSta.StaRec,ProgrSta.VerRec,ProgrSta.DataIns,ProgrSta.DataMod,ProgrSta.UidIns,ProgrSta.UidMod,ROUND(ProgrSta.Esis + coalesce(ProgrMagTmp.Esis, 0), 6) AS Esis,ROUND(ProgrSta.TotOrdVen + coalesce(ProgrMagTmp.TotOrdVen, 0), 6) AS TotOrdVen,ProgrSta.TotOrdAcq,ProgrSta.ArtEsisDisp,TbMag.Des ,TbMag.Disp ,TbMag.AnaTipo ,TbMag.AnaCod ,TbMag.CodDest FROM TbMag INNER JOIN ProgrSta ON ProgrSta.Az = TbMag.Az AND ProgrSta.CodMag = TbMag.Cod LEFT JOIN ProgrMagTmp ON ProgrSta.Az = ProgrMagTmp.Az AND ProgrSta.CodMag = ProgrMagTmp.CodMag AND ProgrSta.CodArt = ProgrMagTmp.CodArt WHERE ProgrSta.Az = @p0 AND ProgrSta.CodArt = @p1";
            using(var cmd = this.storage.CreateCommand(sql, articolo.Az, articolo.Cod))
            {
                cmd.CommandText = sql;

                return GetAll(cmd);
            }
        }
    }
}
