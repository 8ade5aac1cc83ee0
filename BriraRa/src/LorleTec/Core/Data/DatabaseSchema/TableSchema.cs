/*
 * Describes a table's columns, primary key and indexes, built from entity metadata or from a data
 * reader's fields and schema table. It turns that description into SELECT, INSERT, UPDATE and
 * DELETE commands on a given connection. Command texts name the table and columns directly and
 * refer to values as @name parameters. When no WHERE text is passed, they match every primary-key
 * column joined by AND. Parameters get names only, so the caller sets their values before running
 * a command.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using One.Core.Data;

namespace LorleTec.Core.Data.DatabaseSchema
{
	public class TableSchema: IDisposable
	{
		/// <summary>
		/// Shared by every instance and every call: CreateUpdateCommand always skips these fields,
		/// and fields passed by a caller apply to that call only.
		/// </summary>
		private static readonly List<string> defaultNoUpdateFields = new List<string> { "Guid", "VerRec", "UidIns", "DataIns" };        
        /// <summary>
        /// Primary-key fields go into Columns and PrimaryKey first, then each entry of Fields is
        /// appended to Columns. Storage types come from each property's .NET type, Indexes stays
        /// empty, and a repeated name makes Columns.Add throw.
        /// </summary>
        public static TableSchema FromEntity(Type entityType, string name)
        {
            TableSchema tableSchema = new TableSchema() { Name = name };
            EntityMetadata metadata = EntityMetadata.GetMetadata(entityType);

            if (metadata.PrimaryKeyFields.Count > 0)
            {
                foreach (FieldMetadata fieldMetadata in metadata.PrimaryKeyFields)
                {
                    Column column = new Column(fieldMetadata.FieldName, StorageTypeFactory.FromNetType(fieldMetadata.PropertyInfo.PropertyType));
                    IndexColumn indexColumn = new IndexColumn(column);

                    tableSchema.Columns.Add(column);
                    tableSchema.PrimaryKey.Columns.Add(indexColumn);
                }
            }

            foreach (FieldMetadata fieldMetadata in metadata.Fields)
            {
                Column column = new Column(fieldMetadata.FieldName, StorageTypeFactory.FromNetType(fieldMetadata.PropertyInfo.PropertyType));
                tableSchema.Columns.Add(column);
            }

            return tableSchema; 

        }
        public int Version { get; internal set; }

        public string Name { get; internal set; }

        public ColumnCollection<Column> Columns { get; private set; }

        public Index PrimaryKey { get; protected set; }

        public ColumnCollection<Index> Indexes { get; private set; }

        /// <summary>
        /// Internal, so code outside the assembly gets a schema from FromEntity or FromDataReader;
        /// the key index is named "primary-key".
        /// </summary>
        internal TableSchema()
        {
            this.Name = "";
            this.Columns = new ColumnCollection<Column>();
            this.PrimaryKey = new Index("primary-key");
            this.Indexes = new ColumnCollection<Index>();
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release managed resources
                if (this.Columns != null)
                {
                    this.Columns.Dispose();
                }

                if (this.Indexes != null)
                {
                    this.Indexes.Dispose();
                }
            }
        }

        #endregion
        //clausola where predefinita dalla chiave primaria -> where PK = @PK
        string GetWherePk()
        {
            // Builds one "name = @name" term per key column joined by AND, so Id and Code give "Id
            // = @Id AND Code = @Code"; a key with no columns gives an empty string.
            string _where = "";
            foreach (IndexColumn indexColumn in PrimaryKey.Columns)
            {
                if (_where != "") _where += " AND ";
                _where += string.Format("{0} = @{0}", indexColumn.Name);
            }
            return _where;
        }
        //inserisce in command parameters quelli che ho calcolato e creato
        void CreateParams(ref DbCommand command , List<string> fields)
        {
            if (fields == null)
                fields = new List<string>();

            //recupero i parametri della chiave primaria, poichè nella pagina sono stati posti non readonly
            foreach (IndexColumn index in PrimaryKey.Columns)
            {
               // Key names are appended to the list passed in, so a caller's list comes back with
               // them added; the default WHERE refers to these parameters.
               if (!fields.Contains(index.Name))
               {
                   fields.Add(index.Name);
               }
            }
            foreach (string field in fields)
            {
				string fieldParamName = $@"@{field}";

                // A name already among the command's parameters is not added again, so each name
                // yields one parameter, carrying only its name.
                if (!command.Parameters.Contains(fieldParamName))
                {
                    DbParameter param = command.CreateParameter();
                    param.ParameterName = "@" + field;
                    command.Parameters.Add(param);
                }
            }
        }
        //crea una query di select generica ad hoc (left join lo gestisco sulla vista in database)
        public DbCommand CreateSelectCommand(DbConnection connection)
        {
            return CreateSelectCommand(connection, null);
        }
        public DbCommand CreateSelectCommand(DbConnection connection, string where)
        {
            return CreateSelectCommand(connection, where, null);
        }
        public DbCommand CreateSelectCommand(DbConnection connection, string where, List<string> paramFields)
        {
            where = !string.IsNullOrEmpty(where) ? where : GetWherePk();

            // A null or empty where falls back to the key match. A caller's where text is inserted
            // as it is, and paramFields names the extra parameters it uses.
            string sqlCommandText = string.Format("SELECT * FROM {0} WHERE {1}", Name, where);
            DbCommand command = connection.CreateCommand();
            command.CommandText = sqlCommandText;

            CreateParams(ref command, paramFields);

            return command;
        }
        //crea una query di insert generica
        public DbCommand CreateInsertCommand(DbConnection connection)
        {
            return CreateInsertCommand(connection, null);
        }
        public DbCommand CreateInsertCommand(DbConnection connection, string[] excludedFields)
        {
            List<Column> columns = new List<Column>();
            // Excluded names are compared case-sensitively here, unlike the case-insensitive
            // checks used for updates.
            foreach (Column column in Columns)
            {
                bool columnIsExcluded = false;
                if (excludedFields != null)
                {
                    foreach (string excludedField in excludedFields)
                    {
                        if (string.Compare(excludedField, column.Name) == 0)
                        {
                            columnIsExcluded = true;
                            break;
                        }
                    }
                }
                if (!columnIsExcluded)
                {
                    columns.Add(column);
                }
            }

            string fields = "";
            string values = "";
            List<string> args = new List<string>();

            // For table T with columns Id, Name and Guid and Guid excluded, this gives "INSERT
            // INTO T (Id, Name) VALUES (@Id, @Name)".
            foreach (Column column in columns)
            {
                if (fields != "") fields += ", ";
                if (values != "") values += ", ";

                fields += column.Name;
                values += "@" + column.Name;
                args.Add(column.Name);
            }

            string sqlCommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Name, fields, values);

            DbCommand command = connection.CreateCommand();
            command.CommandText = sqlCommandText;

            // Key columns get a parameter even when excluded from the insert, since CreateParams
            // always adds them.
            CreateParams(ref command, args);

            return command;
        }

        //crea una query di update generica
        public DbCommand CreateUpdateCommand(DbConnection connection)
        {
            return CreateUpdateCommand(connection, null, null);
        }
        public DbCommand CreateUpdateCommand(DbConnection connection, string[] noUpdateFields)
        {
            return CreateUpdateCommand(connection, noUpdateFields, null);
        }
        public DbCommand CreateUpdateCommand(DbConnection connection, string where)
        {
            return CreateUpdateCommand(connection, null, where);
        }
        public DbCommand CreateUpdateCommand(DbConnection connection, string[] noUpdateFields, string where)
        {
            //aggiungo quelli nuovi a una lista locale
            List<string> excludedFields = new List<string>();
            if (noUpdateFields != null && noUpdateFields.Length > 0)
                excludedFields.AddRange(noUpdateFields);

            List<string> paramFields = new List<string>();
            string fields = "";
            foreach (Column column in Columns)
            {
                // Key columns never appear in SET. With Id as key plus Name and VerRec, this gives
                // "UPDATE T SET Name = @Name WHERE Id = @Id" with parameters @Name and @Id.
                if (!PrimaryKeyContainsColumn(column))
                {
                    // The defaults, Guid, VerRec, UidIns and DataIns, are skipped, plus any
                    // fields passed to this call.
                    if (IsNoUpdateColumn(column) || excludedFields.Exists(f => string.Compare(f, column.Name, true) == 0)) continue;

                    if (fields != "") fields += ",";
                    paramFields.Add(column.Name);
                    fields += string.Format("{0} = @{0}", column.Name);
                }
            }

            where = !string.IsNullOrEmpty(where) ? where : GetWherePk();

            string sqlCommandText = string.Format("UPDATE {0} SET {1} WHERE {2}", Name, fields, where);

            DbCommand command = connection.CreateCommand();
            command.CommandText = sqlCommandText;

            CreateParams(ref command, paramFields);

            return command;
        }

        private bool PrimaryKeyContainsColumn(Column column)
        {
            bool pkcolumn = false;
            foreach (IndexColumn indexcolumn in PrimaryKey.Columns)
            {
                // Names are compared ignoring case, so "ID" and "Id" count as the same column.
                if (string.Compare(column.Name ,indexcolumn.Column.Name, true) == 0)
                {
                    pkcolumn = true; break;
                }           
            }
            return pkcolumn;
        }

        private bool IsNoUpdateColumn(Column column)
        {
            bool noUpdateColumn = false;
            foreach (string fieldName in defaultNoUpdateFields)
            {
                // Case is ignored, so "guid" is skipped just like "Guid".
                if (string.Compare(fieldName, column.Name, true) == 0)
                {
                    noUpdateColumn = true; break;
                }
            }
            return noUpdateColumn;
        }

        //crea una query di delete generica
        public DbCommand CreateDeleteCommand(DbConnection connection)
        {
            return CreateDeleteCommand(connection, null);
        }
        public DbCommand CreateDeleteCommand(DbConnection connection, string where)
        {
            where = !string.IsNullOrEmpty(where) ? where : GetWherePk();

            // Unlike the other builders, this adds no parameters, so the caller creates every
            // @name the where text uses, key ones included.
            string sqlCommandText = string.Format("DELETE FROM {0} WHERE {1}", Name, where);
            DbCommand command = connection.CreateCommand();
            command.CommandText = sqlCommandText;

            return command;
        }

        //crea una tableschema dal nome della tabella, dalla select fatta in base alla tabella ed il risultato della query
        public static TableSchema FromDataReader(DbDataReader reader)
        {
            // The resulting schema has an empty name.
            return FromDataReader(reader, "");
        }
        //crea una tableschema dal nome della tabella, dalla select fatta in base alla tabella ed il risultato della query
        //con alias ossia "come"
        public static TableSchema FromDataReader(DbDataReader reader, string alias)
        {
            // The alias only becomes Name; columns come from the reader's visible fields, and key
            // membership comes from its schema table.
            TableSchema result = new TableSchema() { Name = alias };

            for (int fieldIndex = 0; fieldIndex < reader.VisibleFieldCount; fieldIndex++)
            {
                string columnName = reader.GetName(fieldIndex);
                // A repeated name is skipped, so only its first occurrence is added.
                if (!HasColumn(result.Columns, columnName))
                {
                    // The case-insensitive check above keeps Columns.Add from throwing on names
                    // that differ only in case, which the collection treats as equal.
                    Column column = new Column(columnName, StorageTypeFactory.FromNetType(reader.GetFieldType(fieldIndex)));
                    result.Columns.Add(column);
                }
            }

            foreach (System.Data.DataRow row in reader.GetSchemaTable().Rows)
            {
                // Only rows whose IsKey is true mark key columns. A key column not among the
                // visible fields is skipped, and each key column is added once.
                if ((row["IsKey"] != null) && (row["IsKey"] != DBNull.Value) && (bool)row["IsKey"])
                {
                    string columnName = (string)row["ColumnName"] ?? "";
                    if (!HasColumnIndex(result.PrimaryKey.Columns, columnName))
                    {
                        Column column = FirstColumnOrDefault(result.Columns, columnName);
                        if (column != null)
                        {
                            result.PrimaryKey.Columns.Add(new IndexColumn(column));
                        }
                    }
                }
            }

            return result;
        }

        private static bool HasColumn(IEnumerable<Column> columns, string name)
        {
            return FirstColumnOrDefault(columns, name) != null;
        }

        private static Column FirstColumnOrDefault(IEnumerable<Column> columns, string name)
        {
            Column result = null;
            foreach (Column column in columns)
            {
                // Linear scan ignoring case; returns the first match or null.
                if (string.Compare(column.Name, name, true) == 0)
                {
                    result = column; break;
                }
            }
            return result;
        }

        private static bool HasColumnIndex(IEnumerable<IndexColumn> columns, string name)
        {
            bool result = false;
            foreach (IndexColumn column in columns)
            {
                // Same case-insensitive test against index column names, used to keep duplicate
                // key entries out.
                if (string.Compare(column.Name, name, true) == 0)
                {
                    result = true; break;
                }
            }
            return result;
        }
    }
}
