/*
 * Holds a table's name, columns, primary key and indexes, and builds SELECT, INSERT, UPDATE and
 * DELETE commands from them on a given DbConnection. Each builder formats the SQL text, and a null
 * or empty WHERE clause falls back to equality on every primary-key column. Apart from DELETE,
 * each builder then lets CreateParams add one DbParameter per field plus each key column; these
 * carry only a name when returned. A schema is filled through FromDataReader, which reads column
 * names, types and key flags from a reader, or by internal code setting Name and adding columns.
 */
namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
	using System;
	using System.Data;
	using System.Collections.Generic;
	using System.Data.Common;

	public class TableSchema : IDisposable
	{
		public int Version { get; internal set; }
		public string Name { get; internal set; }
		
		public ColumnCollection<Column> Columns { get; private set; }
		public Index PrimaryKey { get; protected set; }
		public ColumnCollection<Index> Indexes { get; private set; }
			
		/// <summary>
		/// These audit and identity columns are kept out of every UPDATE SET list, in addition to
		/// any names the caller passes; they are matched ignoring case.
		/// </summary>
		static readonly List<string> defaultNoUpdateFields = new List<string>(new string[] { "Guid", "VerRec", "UidIns", "DataIns" });

		internal TableSchema ()
		{
			Name = "";
			
			Columns = new ColumnCollection<Column>();
			PrimaryKey = new Index("primary-key");
			Indexes = new ColumnCollection<Index>();
		}
		
		public void Dispose ()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes the column and index collections; the PrimaryKey index is not disposed here.
		/// </summary>
		protected virtual void Dispose (bool disposing)
		{
			if (disposing) {
				if (Columns != null) {
					Columns.Dispose();
				}
				
				if (Indexes != null) {
					Indexes.Dispose();
				}
			}
		}

		private string GetWherePk ()
		{
			string where = "";
			
			foreach (IndexColumn ic in PrimaryKey.Columns) {
				if (where != "") {
					where += " AND ";
				}
				
				where += string.Format("{0} = @{0}", ic.Name);
			}
			
			return where;
		}
		
		private void CreateParams (ref DbCommand command, List<string> fields)
		{
			// Usiamo sempre i parametri della chiave primaria
			foreach (IndexColumn ic in PrimaryKey.Columns) {
				if (!fields.Contains(ic.Name)) {
					fields.Add(ic.Name);
				}
			}
			
			foreach (string field in fields) {
				string cn = "@" + field;
				
				if (command.Parameters.Contains(cn)) {
					continue;
				}
				
				DbParameter param = command.CreateParameter();
				param.ParameterName = "@" + field;
				
				command.Parameters.Add(param);
			}
		}
		
		public DbCommand CreateSelectCommand (DbConnection connection)
		{
			return CreateSelectCommand(connection, null);
		}
		
		public DbCommand CreateSelectCommand (DbConnection connection, string where)
		{
			return CreateSelectCommand(connection, where, null);
		}
		
		/// <summary>
		/// Key parameters are added even when a custom where is given, alongside any paramFields.
		/// </summary>
		public DbCommand CreateSelectCommand (DbConnection connection, string where, List<string> paramFields)
		{
			where = !string.IsNullOrEmpty(where) ? where : GetWherePk();
			
			string sql = string.Format("SELECT * FROM {0} WHERE {1}", Name, where);
			
			DbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			
			CreateParams(ref command, paramFields ?? new List<string>());
			
			return command;
		}
		
		public DbCommand CreateInsertCommand (DbConnection connection)
		{
			return CreateInsertCommand(connection, null);
		}
			
		public DbCommand CreateInsertCommand (DbConnection connection, string[] excludedFields)
		{
			List<Column> fields = new List<Column>();
			
			foreach (Column column in Columns) {
				bool excluded = false;
				if (excludedFields != null) {
					foreach (string excluded_item in excludedFields) {
						if (string.Compare(excluded_item, column.Name) == 0) {
							excluded = true;
							break;
						}
					}
				}
				
				if (!excluded)
					fields.Add(column);
			}
			
			string f_string = "";
			string v_string = "";
			List<string> param_fields = new List<string>();
			
			foreach (Column field in fields) {
				if (f_string != "")
					f_string += ", ";
				
				if (v_string != "")
					v_string += ", ";
				
				f_string += field.Name;
				v_string += "@" + field.Name;
				
				param_fields.Add(field.Name);
			}
			
			string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Name, f_string, v_string);
			
			DbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			
			CreateParams(ref command, param_fields);
			
			return command;
		}
		
		public DbCommand CreateUpdateCommand (DbConnection connection)
		{
			return CreateUpdateCommand(connection, null, null);
		}
		
		public DbCommand CreateUpdateCommand (DbConnection connection, string[] noUpdateFields)
		{
			return CreateUpdateCommand(connection, noUpdateFields, null);
		}
		
		public DbCommand CreateUpdateCommand (DbConnection connection, string where)
		{
			return CreateUpdateCommand(connection, null, where);
		}
		
		public DbCommand CreateUpdateCommand (DbConnection connection, string[] noUpdateFields, string where)
		{
			List<string> noUpdateList = new List<string>(defaultNoUpdateFields);
			if (noUpdateFields != null && noUpdateFields.Length > 0) {
				noUpdateList.AddRange(noUpdateFields);
			}
			
			List<string> param_fields = new List<string>();
			string pairs = "";

			foreach (Column column in Columns) {
				if (PrimaryKeyContainsColumn(column) || IsNoUpdateColumn(column, noUpdateList)) {
					// Non possiamo aggiornare la chiave primaria o campi non aggiornabili
					continue;
				}
				
				if (pairs != "") {
					pairs += ",";
				}
				
				param_fields.Add(column.Name);
				
				pairs += string.Format("{0} = @{0}", column.Name);
			}

			where = !string.IsNullOrEmpty(where) ? where : GetWherePk();
			
			string sql = string.Format("UPDATE {0} SET {1} WHERE {2}", Name, pairs, where);
			
			DbCommand command = connection.CreateCommand();
			command.CommandText = sql;

			CreateParams(ref command, param_fields);
			
			return command;
		}
		
		/// <summary>
		/// Matches against the name of each key column's underlying Column, ignoring case.
		/// </summary>
		private bool PrimaryKeyContainsColumn (Column column)
		{
			bool found = false;
			foreach (IndexColumn ic in PrimaryKey.Columns) {
				if (string.Compare(column.Name, ic.Column.Name, true) == 0) {
					found = true;
					break;
				}
			}
			return found;
		}
		
		private bool IsNoUpdateColumn (Column column, List<string> noUpdateFields)
		{
			bool found = false;
			foreach (string noUpdate in noUpdateFields) {
				if (string.Compare(noUpdate, column.Name, true) == 0) {
					found = true;
					break;
				}
			}
			return found;
		}
		
		public DbCommand CreateDeleteCommand (DbConnection connection)
		{
			return CreateDeleteCommand(connection, null);
		}
		
		/// <summary>
		/// Only the command text is set here; no parameters are added to the command.
		/// </summary>
		public DbCommand CreateDeleteCommand (DbConnection connection, string where)
		{
			where = !string.IsNullOrEmpty(where) ? where : GetWherePk();
			
			string sql = string.Format("DELETE FROM {0} WHERE {1}", Name, where);
			
			DbCommand command = connection.CreateCommand();
			command.CommandText = sql;
			
			return command;
		}

		public static TableSchema FromDataReader(DbDataReader reader)
		{
			return FromDataReader(reader, "");
		}
		
		/// <summary>
		/// Columns come from the visible fields, with types mapped from their .NET field types. Key
		/// flags from GetSchemaTable then mark primary-key columns, matched to the added columns
		/// ignoring case. The alias becomes Name, which the generated SQL uses as the table name,
		/// and it is empty by default.
		/// </summary>
		public static TableSchema FromDataReader(DbDataReader reader, string alias)
		{
			TableSchema table = new TableSchema ();
			table.Name = alias;
			
			for (int i = 0; i < reader.VisibleFieldCount; i ++) {
				string col_name = reader.GetName(i);
				
				// A repeated name is skipped, so only its first occurrence is added.
				if (HasColumn(table.Columns, col_name)) {
					
					continue;
				}
				
				Column column = new Column (col_name, 
					StorageTypeFactory.FromNetType(reader.GetFieldType(i)));
				
				table.Columns.Add(column);
			}
			
			foreach (DataRow row in reader.GetSchemaTable().Rows) {
				// IsKey can be DBNull in the schema table, so both null and DBNull count as not a
				// key before the cast.
				if (row["IsKey"] != null && row["IsKey"] != DBNull.Value && (bool)row["IsKey"]) {
					string col_name = (string)row["ColumnName"] ?? "";
					
					// A name already in the key, or one with no matching column, is skipped, so
					// each key column is added once.
					if (!HasColumnIndex(table.PrimaryKey.Columns, col_name)) {
						Column column = FirstColumnOrDefault(table.Columns, col_name);
						if (column != null) {
							table.PrimaryKey.Columns.Add(new IndexColumn(column));
						}
					}
				}
			}
			
			return table;
		}
		
		private static bool HasColumn (IEnumerable<Column> columns, string name)
		{
			return FirstColumnOrDefault(columns, name) != null;
		}
		
		/// <summary>
		/// Linear search ignoring case that returns the first match or null; HasColumn builds on
		/// it.
		/// </summary>
		private static Column FirstColumnOrDefault (IEnumerable<Column> columns, string name)
		{
			Column found = null;
			foreach (Column c in columns) {
				if (string.Compare(c.Name, name, true) == 0) {
					found = c;
					break;
				}
			}
			return found;
		}

		private static bool HasColumnIndex (IEnumerable<IndexColumn> columns, string name)
		{
			bool found = false;
			foreach (IndexColumn c in columns) {
				if (string.Compare(c.Name, name, true) == 0) {
					found = true;
					break;
				}
			}
			return found;
		}
	}
}
