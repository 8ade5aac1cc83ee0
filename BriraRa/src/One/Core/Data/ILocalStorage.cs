/*
 * Describes a local database wrapper around one DbConnection and its connection string. It offers
 * opening and closing the connection, beginning a transaction, creating commands, checking that a
 * table exists, and running SQL as a named DataTable, as per-row reader callbacks, as a typed
 * scalar or as an affected-row count.
 */
using System;
using System.Data;
using System.Data.Common;

namespace One.Core.Data
{
    public interface ILocalStorage
    {
        DbConnection Connection { get; }
        string ConnectionString { get; }
        DataProvider DataProvider { get; }
        string LoginUsername { get; set; }

        DbTransaction BeginTransaction();

        void Close();

        DbCommand CreateCommand();
        /// <summary>
        /// args is a params array, so zero or more values may follow the SQL text.
        /// </summary>
        DbCommand CreateCommand(string sql, params object[] args);

        DataTable Execute(DbCommand command, string tableName);

        DataTable Execute(string sql, string tableName);

        /// <summary>
        /// beginRead and endRead default to null, so callers may pass only the per-row callback.
        /// </summary>
        int ExecuteReader(IDbCommand command, Action<IDataReader> forEachRow, Action<IDataReader> beginRead = null, Action<IDataReader> endRead = null);

        int ExecuteReader(string sql, Action<IDataReader> forEachRow, Action<IDataReader> beginRead = null, Action<IDataReader> endRead = null);

        /// <summary>
        /// defaultValue is returned instead of a converted result when the scalar is null; defaults to
        /// default(T).
        /// </summary>
        T ExecuteScalar<T>(DbCommand command, T defaultValue = default);

        /// <summary>
        /// Same as the DbCommand overload, but takes SQL text; defaultValue again defaults to
        /// default(T).
        /// </summary>
        T ExecuteScalar<T>(string sql, T defaultValue = default);

        bool ExistsTable(string tableName);

        void OpenConnection();

        int ExecuteNonQuery(string sql);

        int ExecuteNonQuery(IDbCommand command);

    }
}
