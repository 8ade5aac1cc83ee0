/*
 * A row-collection view of a DataTable that holds no rows itself: enumeration, Add and Count all
 * go to the table's current provider, so they follow a provider swap. Enumerating a cursor-backed
 * table throws.
 */
using System.Collections.Generic;
using System.Collections;
using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Internal.Core.Data.Virtual
{
	public class RowCollection : IRowCollection<Row>
	{
		DataTable DataTable { get; set; }

		public RowCollection(DataTable table)
		{
			DataTable = table;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IRowCollection<Row> Members

		public IEnumerator<Row> GetEnumerator()
		{
			return DataTable.DataProvider.CreateEnumerator(this);
		}

		public Row New()
		{
			return new Row(DataTable);
		}

		public void Add(Row row)
		{
			DataTable.DataProvider.AddRow(row);
		}

		public int Count
		{
			get { return DataTable.DataProvider.RowCount; }
		}

		#endregion
	}
}
