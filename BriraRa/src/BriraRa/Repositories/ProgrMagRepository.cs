/*
 * Computes warehouse stock for an article by adding the committed progressive to the local
 * movements in ProgrMagTmp, and maintains that temporary table. UpdateMobEsis accumulates
 * existence and sales-order quantities into it, ClearProgrTmp zeroes them for a company, and
 * GetEsisMag reads both sources. The public getters choose warehouses from the document type, a
 * list or the agent's warehouse. They then either sum the per-warehouse figures or return one
 * figure per warehouse, optionally net of outstanding sales orders at the head-office warehouse.
 */
namespace BriraRa.Repositories
{
    using BriraRa.Entities;
    using BriraRa.Constants;
    using One.Repositories;
    using System;
    using LorleTec.Core;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data.Common;
    using Xamarin.Forms.Internals;
    using System.Transactions;
    using BriraRa.Data;

    public class ProgrMagRepository : OneRepository<ProgrMag, ProgrMagKey>
    {
        public ProgrMagRepository(OneStorage storage) : base(storage)
        {

        }

        /// <summary>
        /// Adds qta to Esis and qtaOV to TotOrdVen. The SET list holds only the nonzero terms,
        /// joined by a comma when both are present: with qta 0 and qtaOV 2 it reads "SET TotOrdVen
        /// = ...". When no row exists, the INSERT writes both values, including a zero.
        /// </summary>
        public void UpdateMobEsis(short codAz, string codArt, int codMag, decimal qta, decimal qtaOV)
        {
            if(!string.IsNullOrEmpty(codArt) && (codMag != 0) && ((qta != 0) || (qtaOV != 0)))
            {
                string sql = "UPDATE ProgrMagTmp SET";
                if(qta != 0)
                {
                    sql += " Esis = (coalesce(Esis, 0) + " + Conversions.ToSql(qta) + ")";
                }
                if(qtaOV != 0)
                {
                    if(qta != 0)
                    {
                        sql += ",";
                    }

                    sql += " TotOrdVen = (coalesce(TotOrdVen, 0) + " + Conversions.ToSql(qtaOV) + ")";
                }
                sql += " WHERE Az = " + Conversions.ToSql(codAz);
                sql += " AND CodMag = " + Conversions.ToSql(codMag);
                sql += " AND CodArt = " + Conversions.ToSql(codArt);

                if(storage.ExecuteNonQuery(sql) == 0)
                {
                    sql = "INSERT INTO ProgrMagTmp (Az, CodMag, CodArt, Esis, TotOrdVen)";
                    sql += " VALUES(" + Conversions.ToSql(codAz) + ", ";
                    sql += Conversions.ToSql(codMag) + ", ";
                    sql += Conversions.ToSql(codArt) + ", ";
                    sql += Conversions.ToSql(qta) + ", ";
                    sql += Conversions.ToSql(qtaOV) + ")";

                    this.storage.ExecuteNonQuery(sql);
                }
            }
        }

        /// <summary>
        /// Uses the ShowDispCodMags option split on commas, with empty entries dropped, and sums
        /// net availability over those warehouses. It returns 0 when no warehouse is resolved.
        /// </summary>
        public decimal GetDispEffettiva(short codAz, string docTipo, string codArt)
        {
            decimal[] ret = GetDispEffettiva(codAz, docTipo, codArt, Application.Current.Options.ShowDispCodMags.Split(',', StringSplitOptions.RemoveEmptyEntries));
            if(ret.Length == 0)
            {
                return 0;
            }

            return ret.Sum();
        }

        public decimal[] GetDispEffettiva(short codAz, string docTipo, string codArt, string[] codMags)
        {
            return GetEsisOrDispEffettiva(codAz, docTipo, codArt, codMags, true);
        }

        /// <summary>
        /// Same warehouse selection as GetDispEffettiva, but returns gross existence without
        /// subtracting sales orders.
        /// </summary>
        public decimal GetEsistenza(short codAz, string docTipo, string codArt)
        {
            decimal[] ret = GetEsisOrDispEffettiva(codAz, docTipo, codArt, Application.Current.Options.ShowDispCodMags.Split(',', StringSplitOptions.RemoveEmptyEntries), false);
            if(ret.Length == 0)
            {
                return 0;
            }

            return ret.Sum();
        }

        /// <summary>
        /// Fills all outputs with zero first and returns true if either query produced a row. Only
        /// Esis and TotOrdVen receive temporary contributions; ArtEsisDisp and TotOrdAcq come only
        /// from the committed query. If the committed query returns several rows, the values of the
        /// last one are kept.
        /// </summary>
        public bool GetEsisMag(short codAz, int codMag, string codArt, out decimal esis, out decimal artEsisDisp, out decimal artQtaOA, out decimal artQtaOV)
        {
            esis = 0;
            artEsisDisp = 0;
            artQtaOA = 0;
            artQtaOV = 0;

            decimal tmpEsis = 0;
            decimal tmpArtEsisDisp = 0;
            decimal tmpArtQtaOA = 0;
            decimal tmpArtQtaOV = 0;

            try
            {
                bool res = false;
                var cmd = BriraRa.Data.CommandCache.CommandProgrMag;
                cmd.Parameters["@p1"].Value = codMag;
                cmd.Parameters["@p2"].Value = codArt;

                this.storage.ExecuteReader(cmd, dr =>
                    {
                        tmpEsis = Conversions.ToDecimal(dr, "Esis");
                        tmpArtEsisDisp = Conversions.ToDecimal(dr, "ArtEsisDisp");
                        tmpArtQtaOA = Conversions.ToDecimal(dr, "TotOrdAcq");
                        tmpArtQtaOV = Conversions.ToDecimal(dr, "TotOrdVen");

                        res = true;
                    });

                cmd = BriraRa.Data.CommandCache.CommandProgrMagTmp;
                cmd.Parameters["@p1"].Value = codMag;
                cmd.Parameters["@p2"].Value = codArt;

                this.storage.ExecuteReader(cmd, dr =>
                {
                    tmpEsis += Conversions.ToDecimal(dr, "Esis");
                    tmpArtQtaOV += Conversions.ToDecimal(dr, "TotOrdVen");

                    res = true;
                });

                // The outputs are assigned only after both queries succeed, so an exception leaves
                // them at zero.
                esis = tmpEsis;
                artEsisDisp = tmpArtEsisDisp;
                artQtaOA = tmpArtQtaOA;
                artQtaOV = tmpArtQtaOV;

                return res;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The quantities are zeroed rather than deleted, so the rows remain and later calls to
        /// UpdateMobEsis update them instead of inserting.
        /// </summary>
        public void ClearProgrTmp(short codAz)
        {
            string sql = "UPDATE ProgrMagTmp SET Esis = 0, TotOrdVen = 0";
            sql += " WHERE Az = " + Conversions.ToSql(codAz);

            storage.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// For each resolved warehouse the head-office warehouse (CodMagSede) reports ArtEsisDisp,
        /// and every other warehouse reports Esis. With dispNetta, positive outstanding sales
        /// orders are subtracted only at head office. Example: ArtEsisDisp 20 with artQtaOV 5 gives
        /// 15; with artQtaOV -2, Math.Max yields 0 and the result stays 20.
        /// </summary>
        decimal[] GetEsisOrDispEffettiva(short codAz, string docTipo, string codArt, string[] codMags, bool dispNetta)
        {
            var ret = new List<decimal>();

            if(codAz != 0 && !string.IsNullOrEmpty(codArt))
            {
                bool isManualProf = (codMags != null) && (codMags.Length >= 1);

                bool useCodMagAge = (docTipo == "BV" || docTipo == "FV" || docTipo == "MM");

                string[] codMagsToUse = null;

                if(useCodMagAge)
                {
                    codMagsToUse = new string[] { Application.Current.CurrentProfile.TbAgente.CodMag.ToString() };
                }
                else  if(isManualProf)
                {
                    codMagsToUse = codMags;
                }

                if((codMagsToUse == null) || (codMagsToUse.Length == 0))
                {
                    codMagsToUse = new string[] { Application.Current.CurrentProfile.TbAgente.CodMag.ToString() };
                }

                if(codMagsToUse != null)
                {
                    foreach(var codMagToUseStr in codMagsToUse)
                    {
                        int codMagToUse = 0;

                        if(string.Compare(codMagToUseStr, "@MagAge", true) == 0)
                        {
                            codMagToUse = Application.Current.CurrentProfile.TbAgente.CodMag;
                        }
                        else
                        {
                            int.TryParse(codMagToUseStr, out codMagToUse);
                        }

                        if(codMagToUse != 0)
                        {
                            decimal esis, artEsisDisp, artQtaOA, artQtaOV, esisToReturn = 0;
                            this.GetEsisMag(codAz, codMagToUse, codArt, out esis, out artEsisDisp, out artQtaOA, out artQtaOV);

                            if(codMagToUse == Application.Current.Options.CodMagSede)
                            {
                                esisToReturn = artEsisDisp;
                            }
                            else
                            {
                                esisToReturn = esis;
                            }

                            if(dispNetta && (codMagToUse == Application.Current.Options.CodMagSede))
                            {
                                esisToReturn -= Math.Max(artQtaOV, 0);
                            }

                            ret.Add(esisToReturn);
                        }
                    }
                }
            }

            return ret.ToArray();
        }
    }
}
