/*
 * Reads and updates per-lot stock quantities of an article in one or more warehouses. Existence is
 * read in two passes: first from the committed lot progressives, then from the ProgrLottiTmp table
 * of local movements. The two passes are merged per lot code, so each lot carries the combined
 * quantity. Document rows feed ProgrLottiTmp through UpdateProgLotto, which turns a causal's sign
 * into a signed quantity and applies it to the row's warehouse and to its counter-warehouse with
 * an update-or-insert. The warehouses to read come from the document type, the caller's list or
 * the current agent's warehouse.
 */
namespace BriraRa.Repositories
{
    using BriraRa.Entities;
    using BriraRa.Constants;
    using One.Repositories;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using LorleTec.Core;
    using System.Data.Common;
    using Xamarin.Forms.Internals;
    using System.Transactions;
    using BriraRa.Data;

    public class ProgrLottiRepository : OneRepository<ProgrLotto, ProgrLottoKey>
    {
        public ProgrLottiRepository(OneStorage storage) : base(storage)
        {

        }

        /// <summary>
        /// Collects the lots of one article in one warehouse into results and returns true if
        /// either query produced at least one row. results is set to an empty list first, so
        /// callers get a list even when nothing is found or a query fails.
        /// </summary>
        bool GetEsisLottiArt(short codAz, int codMag, string codArt, out List<ProgrLotto> results)
        {
            results = new List<ProgrLotto>();
            List<ProgrLotto> progrLotti = new List<ProgrLotto>();

            string codLotto = "";
            decimal esis = 0;
            try
            {
                var res = false;

                var cmd = BriraRa.Data.CommandCache.CommandProgrLotti;
                cmd.Parameters["@p1"].Value = codMag;
                cmd.Parameters["@p2"].Value = codArt;
                this.storage.ExecuteReader(cmd,
                dr =>
                    {
                        codLotto = Conversions.ToString(dr, "CodLotto");
                        esis = Conversions.ToDecimal(dr, "Esis");
                        res = true;

                        progrLotti.Add(new ProgrLotto(new ProgrLottoKey(codAz, codMag, codArt, codLotto))
                        {
                            Esis = esis,
                        });
                    });

                // The second pass reads the temporary movements with the same two parameter values
                // and folds them into the lots already collected.
                cmd = BriraRa.Data.CommandCache.CommandProgrLottiTmp;
                cmd.Parameters["@p1"].Value = codMag;
                cmd.Parameters["@p2"].Value = codArt;
                this.storage.ExecuteReader(cmd,
                dr =>
                    {
                        codLotto = Conversions.ToString(dr, "CodLotto");
                        esis = Conversions.ToDecimal(dr, "Esis");

                        res = true;
                        // Lot codes are matched case-insensitively. A committed lot "A1" with Esis
                        // 10 and a temporary row "a1" with Esis -3 become one lot with Esis 7. A
                        // lot found only in the temporary table is added as a new entry.
                        var tmpItem = progrLotti.FirstOrDefault(item => string.Compare(item.Key.CodLotto, codLotto, true) == 0);
                        if(tmpItem == null)
                        {
                            progrLotti.Add(new ProgrLotto(new ProgrLottoKey(codAz, codMag, codArt, codLotto))
                            {
                                Esis = esis,
                            });
                        }
                        else
                        {
                            tmpItem.Esis += esis;
                        }
                    });

                results = progrLotti;
                return res;
            }    
            catch
            {
                // The exception is rethrown unchanged, so a failure of either query reaches the
                // caller.
                throw;
            }       
        }

        /// <summary>
        /// Returns the lots of the article across the chosen warehouses, concatenated in warehouse
        /// order. It returns an empty array when codAz is 0 or codArt is empty. Merging happens
        /// only within one warehouse, so the same lot code in two warehouses appears twice.
        /// </summary>
        public ProgrLotto[] GetEsisOrDispEffettiva(short codAz, string docTipo, string codArt, string[] codMags)
        {
            var ret = new List<ProgrLotto>();

            if(codAz != 0 && !string.IsNullOrEmpty(codArt))
            {
                bool isManualProf = (codMags != null) && (codMags.Length >= 1);

                // For BV, FV and MM documents the agent's own warehouse takes precedence over any
                // list passed in.
                bool useCodMag = (docTipo == "BV" || docTipo == "FV" || docTipo == "MM");

                string[] codMagsToUse = null;

                if(useCodMag)
                {
                    codMagsToUse = new string[] { Application.Current.CurrentProfile.TbAgente.CodMag.ToString() };
                }
                else if(isManualProf)
                {
                    codMagsToUse = codMags;
                }

                // A null or empty list also falls back to the agent's warehouse, so at least one
                // warehouse is always tried.
                if((codMagsToUse == null) || (codMagsToUse.Length == 0))
                {
                    codMagsToUse = new string[] { Application.Current.CurrentProfile.TbAgente.CodMag.ToString() };
                }

                if(codMagsToUse != null)
                {
                    foreach(var codMagToUseStr in codMagsToUse)
                    {
                        int codMagToUse = 0;

                        // The "@MagAge" token, in any letter case, stands for the agent's
                        // warehouse. An entry that does not parse as an integer leaves codMagToUse
                        // at 0 and is skipped. For example, {"@MagAge","12","x"} with agent
                        // warehouse 3 reads warehouses 3 and 12.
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
                            var progrList = new List<ProgrLotto>();
                            // The boolean result is not used; a warehouse with no lots simply adds
                            // nothing.
                            this.GetEsisLottiArt(codAz, codMagToUse, codArt, out progrList);

                            ret.AddRange(progrList);
                        }
                    }
                }
            }

            return ret.ToArray();
        }

        /// <summary>
        /// Applies a document row's lot quantity to ProgrLottiTmp, once for the row's warehouse and
        /// once for its counter-warehouse. A causal with sign "+" gives QtaMag, "-" gives -QtaMag,
        /// and anything else, including an empty causal, gives 0, which UpdateMobEsis ignores. Any
        /// mode other than Delete or InsertOrUpdate throws InvalidOperationException before
        /// anything is written.
        /// </summary>
        public void UpdateProgLotto(DocRigEntity rig, DocRigDetEntity rigDet, UpdateProgrLottiMode mode, TbCauMagRepository reposTbCauMag)
        {
            decimal esis = 0;

            string codCau = rig.CodCau;
            string cauMod = null;
            if(string.IsNullOrEmpty(codCau))
            {
                cauMod = "";
            }
            else if((cauMod == null) || (cauMod != codCau))
            {
                cauMod = reposTbCauMag.GetSign(new TbCauMagKey(rig.Key.Az, codCau));
            }

            switch(cauMod)
            {
                case "+":
                    esis = rigDet.QtaMag;
                    break;
                case "-":
                    esis = -rigDet.QtaMag;
                    break;
                default:
                    esis = 0;
                    break;
            }

            // Delete negates the quantity and then runs the InsertOrUpdate branch through goto
            // case, so a deletion undoes an earlier insert. Example: causal "-" with QtaMag 5
            // gives -5, and Delete turns it into +5.
            switch(mode)
            {
                case UpdateProgrLottiMode.Delete:
                    esis = -esis;
                    goto case UpdateProgrLottiMode.InsertOrUpdate;

                default:
                    throw new InvalidOperationException(string.Format("UpdateMode {0} non supportato", mode));

                case UpdateProgrLottiMode.InsertOrUpdate:
                    this.UpdateMobEsis(rig.Key.Az, rig.CodArt, rig.CodMag, rigDet.CodLotto, esis);

                    // The counter-causal is evaluated the same way and applied to CodMagContr. A
                    // row without a counter-causal contributes 0 there and leaves the
                    // counter-warehouse unchanged.
                    string codCauContr = rig.CodCauContr;
                    string cauModContr = null;
                    if(string.IsNullOrEmpty(codCauContr))
                    {
                        cauModContr = "";
                    }
                    else if((cauModContr == null) || (cauModContr != codCauContr))
                    {
                        cauModContr = reposTbCauMag.GetSign(new TbCauMagKey(rig.Key.Az, codCauContr));
                    }

                    switch(cauModContr)
                    {
                        case "+":
                            esis = rigDet.QtaMag;
                            break;
                        case "-":
                            esis = -rigDet.QtaMag;
                            break;
                        default:
                            esis = 0;
                            break;
                    }

                    switch(mode)
                    {
                        case UpdateProgrLottiMode.Delete:
                            esis = -esis;
                            goto case UpdateProgrLottiMode.InsertOrUpdate;

                        default:
                            throw new InvalidOperationException(string.Format("UpdateMode {0} non supportato", mode));

                        case UpdateProgrLottiMode.InsertOrUpdate:
                            this.UpdateMobEsis(rig.Key.Az, rig.CodArt, rig.CodMagContr, rigDet.CodLotto, esis);
                            break;
                    }
                    break;
            }

        }

        /// <summary>
        /// Adds qta to the lot's Esis in ProgrLottiTmp and inserts a new row when the UPDATE
        /// matched none. Nothing happens when the article or lot is empty, the warehouse is 0 or
        /// qta is 0. coalesce treats a null Esis as 0. Example: an existing Esis of 4 with qta -1
        /// becomes 3; with no existing row, a row with Esis -1 is inserted.
        /// </summary>
        void UpdateMobEsis(short codAz, string codArt, int codMag, string codLotto, decimal qta)
        {
            if(!string.IsNullOrEmpty(codArt) && !string.IsNullOrEmpty(codLotto) && (codMag != 0) && (qta != 0))
            {
                string sql = "UPDATE ProgrLottiTmp SET";
                if(qta != 0)
                {
                    sql += " Esis = (coalesce(Esis, 0) + " + Conversions.ToSql(qta) + ")";
                }
                sql += " WHERE Az = " + Conversions.ToSql(codAz);
                sql += " AND CodMag = " + Conversions.ToSql(codMag);
                sql += " AND CodArt = " + Conversions.ToSql(codArt);
                sql += " AND CodLotto = " + Conversions.ToSql(codLotto);

                if(storage.ExecuteNonQuery(sql) == 0)
                {
                    sql = "INSERT INTO ProgrLottiTmp (Az, CodMag, CodArt, CodLotto, Esis)";
                    sql += " VALUES(" + Conversions.ToSql(codAz) + ", ";
                    sql += Conversions.ToSql(codMag) + ", ";
                    sql += Conversions.ToSql(codArt) + ", ";
                    sql += Conversions.ToSql(codLotto) + ", ";
                    sql += Conversions.ToSql(qta) + ")";

                    this.storage.ExecuteNonQuery(sql);
                }
            }
        }
    }
}
