/*
 * Exposes one table's columns inside a wider row by prefixing each name with 'table_', so table
 * Art reads Code as 'Art_Code', the default alias that DataColumns gives.
 */
using LorleTec.Internal.Core.Data.Virtual;

namespace LorleTec.Sync.Common
{
	public class DataRowDependency : IKeyValuePair
	{
		IKeyValuePair row;
		string tableName;
		
		public DataRowDependency (IKeyValuePair row, string tableName)
		{
			this.row = row;
			this.tableName = tableName;
		}
		
		public IKeyValuePair Row 
		{
			get { return row; }
		}
		
		public object this [string columnName] 
		{
			get { return row[tableName + "_" + columnName]; }
		}
		
		public bool HasColumn (string columnName)
		{
			return row.HasColumn(tableName + "_" + columnName);
		}
	}
}
