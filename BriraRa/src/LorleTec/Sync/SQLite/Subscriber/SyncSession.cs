using System;
using System.Data.Common;
using LorleTec.Sync.Common;
using Mono.Data.Sqlite;

namespace LorleTec.Sync.SQLite.Subscriber
{
    /// <summary>
    /// The sync session of a device: its SQLite database, reached through Mono.Data.Sqlite.
    /// </summary>
    public class SyncSession : SyncSessionBase
    {
        public SyncSession(int proto, string id, string rootPath, string connectionString, PublicationMetadata meta, NamesResolverBase namesResolver)
            : base(proto, id, rootPath, connectionString, meta, namesResolver)
        {
        }

        public override SQLTypeEnum SQLType
        {
            get { return SQLTypeEnum.SQLite; }
        }

        public override DbConnection CreateConnection(string connectionString)
        {
            return new SqliteConnection(connectionString);
        }

        public override DbCommand CreateCommand(string sql, DbConnection cn)
        {
            return new SqliteCommand(sql, (SqliteConnection)cn);
        }

        protected override DbCommand CreateCommand(string sql, DbConnection cn, DbTransaction trans)
        {
            DbCommand cmd = CreateCommand(sql, cn);
            cmd.Transaction = trans;
            return cmd;
        }

        public override bool IsDuplicateKeyException(Exception dbex)
        {
            return dbex is SqliteException sqliteEx && sqliteEx.ErrorCode == SQLiteErrorCode.Constraint;
        }

        public override bool IsInvalidColumnNameException(Exception dbex)
        {
            return dbex.Message.IndexOf("no such column", StringComparison.InvariantCultureIgnoreCase) != -1;
        }

        /// <summary>
        /// Closes the session's connection, so that the database file can be deleted and made anew.
        /// </summary>
        public void ReleaseDatabase()
        {
            CloseConnection();
        }

        /// <summary>
        /// True when the table exists in the database (the system tables are missing before the first sync).
        /// </summary>
        public bool ExistsTable(string name)
        {
            using (var cmd = CreateCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE"))
            {
                var parameter = cmd.CreateParameter();
                parameter.ParameterName = "@name";
                parameter.Value = name;
                cmd.Parameters.Add(parameter);
                return Convert.ToInt64(cmd.ExecuteScalar()) != 0;
            }
        }
    }
}
