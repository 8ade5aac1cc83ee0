/*
 * A row of column values filled through Add and read by name, with keys matched ignoring case. A
 * missing column read through the indexer throws and names the table when one is set.
 */
namespace LorleTec.Sync.Common
{
	using System;
	using System.Collections.Generic;
	using LorleTec.Internal.Core.Data.Virtual;

	public class DataRow : IKeyValuePair
	{
		private Dictionary<string, object> values;

		public string TableName { get; private set; }

		public DataRow ()
		{
			values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		}

		public DataRow (string tableName) : this ()
		{
			TableName = tableName;
		}
		
		public void Add (string column, object value)
		{
			// Throws on a name already added, even when it differs only in case.
			values.Add(column, value);
		}

		public object this[string columnName] 
		{
			get
			{
				object value;
				if (!values.TryGetValue(columnName, out value))
				{
					// Reading a missing column throws KeyNotFoundException rather than returning
					// null; HasColumn tests for it first.
					string msg = "";
					if (String.IsNullOrEmpty(TableName))
					{
						msg = String.Format("Colonna '{0}' non trovata", columnName);
					}
					else
					{
						msg = String.Format("Colonna '{0}' non trovata in '{1}'", columnName, TableName);
					}
					
					throw new KeyNotFoundException(msg);
				}
				return value;
			}
		}
		
		public bool HasColumn(string columnName)
		{
			return values.ContainsKey(columnName);
		}
	}
}
