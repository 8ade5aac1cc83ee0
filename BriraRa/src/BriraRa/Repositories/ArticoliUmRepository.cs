/*
 * Reads the CodUm codes defined for an article in ArticoliUm, and looks up Conv values for a unit
 * or for a unit tipo through cached commands whose parameters are set on each call.
 */
using One.Core.Data;
using BriraRa.Data;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    public class ArticoliUmRepository : OneRepository<ArticoloUm, ArticoliUmKey>
    {
        #region Constructors

        public ArticoliUmRepository(One.Repositories.OneStorage storage) : base(storage)
        { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns only the CodUm strings, sorted by CodUm, or an empty list when the article has
        /// none; each row is loaded into a full ArticoloUm, but only its Key.CodUm is kept.
        /// </summary>
        public List<string> GetAll(short codAz, string codart)
        {
            List<string> rows = new List<string>();

            string sql = "SELECT Az, CodArt, CodUm, Guid, StaRec, DataIns, DataMod, UidIns, UidMod FROM ArticoliUm";
            sql += " WHERE Az = " + Conversions.ToSql(codAz);
            sql += " AND CodArt = " + Conversions.ToSql(codart);
            sql += " ORDER BY CodUm";
            LoadEntityContext? context = null;

            Storage.ExecuteReader(sql,
            m_ =>
            {
                var articolo = new ArticoloUm();
                LoadProperties(articolo, context);
                rows.Add(articolo.Key.CodUm);
            },
            m_ =>
            {
                context = new LoadEntityContext(typeof(ArticoloUm), m_);
            });

            return rows;
        }
        public string GetArticoliUmConv(short codAz, string codArt, string codUm)
        {
            // The cached command is reused across calls, so its three parameters must be set
            // before every run.
            var command = CommandCache.CommandArticoliUmConv;
            command.Parameters["@p1"].Value = codAz;
            command.Parameters["@p2"].Value = codArt;
            command.Parameters["@p3"].Value = codUm;
            // With no result, the default for string, null, is returned.
            return Storage.ExecuteScalar(command, defaultValue: default(string));
        }
        /// <summary>
        /// Only the first matching row is read; with none, the method returns false and both out
        /// values stay empty strings.
        /// </summary>
        public bool GetArticoliUmConvFromTipo(short codAz, string codArt, byte tipo, out string codUm, out string conv)
        {
            bool result = false;
            conv = "";
            codUm = "";
            try
            {
                var command = CommandCache.CommandArticoliUmConvFromTipo;

                command.Parameters["@p1"].Value = codAz;
                command.Parameters["@p2"].Value = codArt;
                command.Parameters["@p3"].Value = tipo;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        codUm = Conversions.ToString(reader, "CodUm");
                        conv = Conversions.ToString(reader, "Conv");
                        result = true;
                    }
                }
            }
            catch (Exception excep)
            {
                throw excep;
            }
            return result;
        }
        #endregion

    }
}
