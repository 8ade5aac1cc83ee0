/*
 * Extension methods for reading and writing virtual-table rows by column or by name, and for
 * loading rows from an IDataReader. Reads replace null and DBNull with a fallback and convert
 * through the shared ChangeType helper. Name-based writes resolve the column through the row's
 * table schema and throw KeyNotFoundException when that gives no column. Loading first maps each
 * table column to a reader ordinal with GetOrdinals, then LoadRow copies the mapped values into a
 * new row, so one ordinal array can serve many reader rows.
 */
using System;
using System.Data;
using System.Collections.Generic;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using VC = LorleTec.Core.Conversions;
using DataTable = LorleTec.Internal.Core.Data.Virtual.DataTable;

namespace LorleTec.Internal.Core.Extensions
{
	public static class VirtualTableExtensions
	{
		/// <summary>
		/// The row as the kind of row it is (a cast).
		/// </summary>
		public static T As<T> (this IKeyValuePair row) where T : IKeyValuePair
		{
			return (T)row;
		}

		public static T Field<T> (this IKeyValuePair row, string columnName)
		{
			return Field<T>(row, columnName, default(T));
		}
		
		/// <summary>
		/// A null value or DBNull.Value is replaced by dbNullValue.
		/// </summary>
		public static T Field<T> (this IKeyValuePair row, string columnName, T dbNullValue)
		{
			object value = row[columnName];
			if ((value == null) || (value == DBNull.Value)) {
				value = dbNullValue;
			}
			// The fallback is converted too, so Field<int>(row, "Qty") on a DBNull value passes
			// the default 0 to ChangeType.
			return VC.ChangeType<T>(value);
		}
		
		public static T Field<T> (this Row row, Column column)
		{
			return Field<T>(row, column, default(T));
		}
		
		public static T Field<T> (this Row row, Column column, T dbNullValue)
		{
			object value = row[column];
			if ((value == null) || (value == DBNull.Value)) {
				value = dbNullValue;
			}
			return VC.ChangeType<T>(value);
		}
		
		public static void SetField<T> (this Row row, Column column, T value)
		{
			row[column] = value;
		}
		
		public static void SetField<T> (this Row row, string columnName, T value)
		{
			Column column = null;
			
			// A row without a table or schema leaves column null and ends in the same exception,
			// with a null table name in the message.
			if ((row.Table != null) && (row.Table.Schema != null)) {
				column = row.Table.Schema.Columns[columnName];
			}
			
			if (column == null) {
				string tableName = null;
				if ((row.Table != null) && (row.Table.Schema != null)) {
					tableName = row.Table.Schema.Name;
				}
				throw new KeyNotFoundException(String.Format("Colonna '{0}' non trovata in '{1}'", columnName, tableName));
			}
			
			row[column] = value;
		}
		
		public static bool IsNull (this Row row, string columnName)
		{
			Column column = null;
			
			if ((row.Table != null) && (row.Table.Schema != null)) {
				column = row.Table.Schema.Columns[columnName];
			}
			
			if (column == null) {
				string tableName = null;
				if ((row.Table != null) && (row.Table.Schema != null)) {
					tableName = row.Table.Schema.Name;
				}
				throw new KeyNotFoundException(String.Format("Colonna '{0}' non trovata in '{1}'", columnName, tableName));
			}

			return (row[column] == null) || (row[column] == DBNull.Value);
		}

		public static Row LoadRow (this DataTable dataTable, IDataReader dr)
		{
			return LoadRow(dataTable, dr, true);
		}
		
		/// <summary>
		/// Returns one ordinal per table column in the table's column order, with -1 where the
		/// reader lacks the column and throwNonExistentColumns is false. Index or argument
		/// out-of-range errors count as a missing column; any other exception from GetOrdinal is
		/// wrapped and rethrown whatever the flag.
		/// </summary>
		public static int[] GetOrdinals (this DataTable dataTable, IDataReader dr, bool throwNonExistentColumns)
		{
			int[] ordinals = new int[dataTable.Columns.Count];
			
			int idx = -1;
			foreach (Column column in dataTable.Columns) {
				try {
					// idx is advanced before GetOrdinal so the catch block writes to the same
					// slot.
					idx ++;
					ordinals[idx] = dr.GetOrdinal(column.Name);
				} catch (Exception ex) {
					ordinals[idx] = -1;
					
					if (ex is IndexOutOfRangeException || ex is ArgumentOutOfRangeException) {
						if (throwNonExistentColumns) {
							throw new KeyNotFoundException(String.Format("Colonna '{0}' non trovata nella query di '{1}'", column.Name, dataTable.Schema.Name));
						}
					} else {
						throw new Exception(String.Format("Colonna '{0}' non trovata nella query di '{1}'", column.Name, dataTable.Schema.Name), ex);
					}
				}
			}
			
			return ordinals;
		}

		public static Row LoadRow (this DataTable dataTable, IDataReader dr, bool throwNonExistentColumns)
		{
			return LoadRow(dataTable, dr, GetOrdinals(dataTable, dr, throwNonExistentColumns));
		}
		
		/// <summary>
		/// The ordinals must follow the table's column order as GetOrdinals builds it, and a -1
		/// slot leaves that field unset in the new row. Each write goes through SetField by name,
		/// so the column is looked up again in the schema.
		/// </summary>
		public static Row LoadRow (this DataTable dataTable, IDataReader dr, int[] ordinals)
		{
			Row row = dataTable.Rows.New();
			
			int idx = -1;
			foreach (Column column in dataTable.Columns) {
				idx ++;
				int ordinal = ordinals[idx];
				
				if (ordinal != -1) {
					row.SetField(column.Name, dr.GetValue(ordinal));
				}
			}
			
			return row;
		}

		public static IEnumerable<Column> Filter (this ColumnCollection<Column> columns, string[] includeList, params string[] excludeList)
		{
			List<Column> filteredColumns = new List<Column>();
			
			foreach (Column column in columns) {
				foreach (string column_included  in includeList) {
					if (string.Compare(column.Name, column_included, true) == 0) {
						filteredColumns.Add(column);
						break;
					}
				}
			}
			
			// Each excluded name removes at most its first match and then breaks, because changing
			// the list while enumerating it would throw. Columns A, B, C with include [c, a] and
			// exclude [A] give [C].
			foreach (string column_excluded in excludeList) {
				foreach (Column col_inserted in filteredColumns) {
					if (string.Compare(col_inserted.Name, column_excluded, true) == 0) {
						filteredColumns.Remove(col_inserted);
						break;
					}
				}
			}

			return filteredColumns;
		}
	}
}
