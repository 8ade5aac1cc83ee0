/*
 * Queries Commessa rows for codAz, returning those open and valid on a given moment (optionally
 * for one AnaTipo/AnaCod, newest DataAper first), or the raw Commesse row for a key as a
 * DataTable.
 */
using One.Core.Data;
using One.Repositories;
using BriraRa.Entities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using LorleTec.Core;

namespace BriraRa.Repositories
{
    public class CommesseRepository :  OneRepository<Commessa, CommessaKey>
    {
        #region Constructor

        public CommesseRepository(OneStorage storage)
            : base(storage)
        { }
        #endregion

        #region Public Methods

        public IEnumerable<Commessa> GetAll(DateTime now, AnagKey? anagKey)
        {
            using (var command = GetCommandSelectAll(codAz))
            {
                // Each clause is appended with AND to the select built for codAz; a row counts as
                // open when DataChius is NULL or equals 1901-01-01.
                command.CommandText += " AND COALESCE(DataChius,'1901-01-01') = '1901-01-01'";
                // now must fall between DataAper and DataScad, both ends included.
                command.CommandText += $" AND DataAper <= {Conversions.ToSql(now)}";
                command.CommandText += $" AND DataScad >= {Conversions.ToSql(now)}";
                if (anagKey != null)
                {
                    command.CommandText += $" AND AnaTipo = {Conversions.ToSql(anagKey?.Tipo)} AND AnaCod = {Conversions.ToSql(anagKey?.Cod)}";
                }
                command.CommandText += " ORDER BY DataAper DESC";
                return GetAll(command);
            }
        }
        public DataTable GetTable(CommessaKey key)
        {
            var tableName = "Commesse";
            // Returns every column of the matching Commesse row in a DataTable named Commesse;
            // zero rows means no match.
            var sql = $"SELECT * FROM {tableName} WHERE Az = {Conversions.ToSql(key?.Az)}";
            sql += $" AND Cod = {Conversions.ToSql(key?.Cod)}";
            return Storage.Execute(sql, tableName);
        }
        #endregion
    }
}
