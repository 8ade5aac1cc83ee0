/*
 * Builds, in the constructor only, the insert, update and delete commands of a data adapter from
 * its select. The table name is taken from the select text, and every parameter is named after a
 * column and bound to it as source column, so the adapter fills each one from the row it saves.
 * The builder keeps no state: the adapter holds the commands afterwards, on the select's
 * connection.
 */
using One.Core.Data;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace BriraRa.Data
{
    /// <summary>
    /// Gives a data adapter the insert, update and delete commands of the table its select reads,
    /// for the given columns and primary key; each parameter takes its value from the column of
    /// the same name.
    /// </summary>
    public class CommandBuilder
    {
        public CommandBuilder(DataProvider provider, DbDataAdapter adapter, DataColumn[] columns, params string[] primaryKey)
        {
            var select = adapter.SelectCommand;
            // The first word after FROM, with an opening bracket skipped: "SELECT * FROM [DocRig]
            // WHERE ..." gives DocRig. With no FROM the name is empty.
            var table = Regex.Match(select.CommandText, @"\bFROM\s+\[?(\w+)", RegexOptions.IgnoreCase).Groups[1].Value;
            var names = columns.Select(c => c.ColumnName).ToArray();
            // For key Az, Nr this is "Az = @Az AND Nr = @Nr". The update uses the same parameters
            // in SET and WHERE, so both take the row's value for that column.
            var where = string.Join(" AND ", primaryKey.Select(k => string.Format("{0} = @{0}", k)));

            adapter.InsertCommand = Create(provider, select.Connection, columns,
                string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, string.Join(",", names), string.Join(",", names.Select(n => "@" + n))));
            adapter.UpdateCommand = Create(provider, select.Connection, columns,
                string.Format("UPDATE {0} SET {1} WHERE {2}", table, string.Join(",", names.Select(n => string.Format("{0} = @{0}", n))), where));
            adapter.DeleteCommand = Create(provider, select.Connection, columns.Where(c => primaryKey.Contains(c.ColumnName)),
                string.Format("DELETE FROM {0} WHERE {1}", table, where));
        }

        private static DbCommand Create(DataProvider provider, DbConnection connection, System.Collections.Generic.IEnumerable<DataColumn> columns, string sql)
        {
            var command = provider.CreateCommand(sql, connection);
            foreach (var column in columns)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@" + column.ColumnName;
                parameter.SourceColumn = column.ColumnName;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
