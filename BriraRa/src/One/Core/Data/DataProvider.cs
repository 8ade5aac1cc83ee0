/*
 * Declares, as abstract members only, what each database engine must supply: its engine kind,
 * engine-specific SQL text, ADO.NET connections, commands and adapters, database file creation and
 * compaction, and recognition of missing-table and duplicate-key errors.
 */
using System;
using System.Data.Common;

namespace One.Core.Data
{
    public abstract class DataProvider
    {
        public abstract DbEngine EngineType { get; }

        public abstract string AddClauseLimit(int num, string sql);
        public abstract string FunctionLastRowId();
        public abstract string FunctionIsNull(string val1, string val2);

        /// <summary>
        /// Every factory member returns a base System.Data.Common type, so code written against
        /// this class stays independent of the concrete ADO.NET provider a subclass uses.
        /// </summary>
        public abstract DbConnection CreateConnection(string connectionString);
        public abstract DbCommand CreateCommand();
        public abstract DbCommand CreateCommand(DbConnection cn);
        public abstract DbCommand CreateCommand(string commandText, DbConnection cn);
        public abstract DbDataAdapter CreateDataAdapter(string sql, DbConnection cn);
        public abstract DbDataAdapter CreateDataAdapter(DbCommand cmd);

        public abstract bool CompactDatabase(string connectionString, string fileNameTo);
        public abstract bool CreateDatabase(string connectionString);
        public abstract void ClosingDatabase();

        public abstract bool IsNoSuchTableException(Exception dbex);
        public abstract bool IsDuplicateKeyException(Exception dbex);

        public abstract string GetSqlConvertForDecimalField(string field, int decimals);
    }
}
