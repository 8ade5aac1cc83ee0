/*
 * One record of a DataTable, storing its values in an array ordered by the schema's columns and
 * looked up by column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Internal.Core.Data.Virtual
{
	public class Row : IKeyValuePair
	{
		private Object[] values;

		public DataTable Table { get; private set; }

		/// <summary>
		/// Returns the array itself, so writes through it change the row.
		/// </summary>
		public Object[] Values
		{
			get { return values; }
		}

		/// <summary>
		/// Looks the column up by name, so any Column object with a matching name works.
		/// </summary>
		public Object this[Column column]
		{
			get { return values[Table.Schema.Columns.GetColumnIndex(column.Name)]; }
			set { values[Table.Schema.Columns.GetColumnIndex(column.Name)] = value; }
		}

		public Object this[String columnName]
		{
			get
			{
				var colIdx = Table.Schema.Columns.GetColumnIndex(columnName);

				// Only this getter checks for a missing column. The setter and the Column indexer
				// pass -1 straight to the array, which throws IndexOutOfRangeException.
				if (colIdx == -1)
				{
					String tableName = null;
					if (Table != null && Table.Schema != null)
						tableName = Table.Schema.Name;

					throw new KeyNotFoundException(String.Format("Colonna '{0}' non trovata in '{1}'", columnName, tableName));
				}
				
				return values[colIdx];
			}
			set { values[Table.Schema.Columns.GetColumnIndex(columnName)] = value; }
		}

		public bool HasColumn(String columnName)
		{
			return Table.Schema.Columns.Contains(columnName);
		}

		public Object SourceObject { get; set; }

		/// <summary>
		/// Creating a row does not add it to the table; pass it to RowCollection.Add.
		/// </summary>
		public Row(DataTable table)
		{
			values = new Object[table.Columns.Count];
			Table = table;
		}

		/// <summary>
		/// Gives output such as 'Id':1|'Name':x|, with a trailing bar.
		/// </summary>
		public override String ToString()
		{
			var buffer = new StringBuilder(Table.Columns.Count);

			foreach (var col in Table.Columns)
			{
				buffer.Append(String.Format("'{0}':{1}|", col.Name, values[Table.Schema.Columns.GetColumnIndex(col.Name)]));
			}
			return buffer.ToString();
		}
	}
}
