/*
 * Keeps rows in an in-memory list so they can be added until Complete and enumerated any number of
 * times. The schema is either passed in ready-made or built by TableSchema.FromDataReader.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Internal.Core.Data.Virtual
{
	public class MemoryDataProvider : DataProvider
	{
		TableSchema schema;
		List<Row> rows;
		Int32 rowCount;
		bool completed;

		/// <summary>
		/// Shared setup that both public constructors chain to, so rows is never null.
		/// </summary>
		MemoryDataProvider()
		{
			rows = new List<Row>();
			rowCount = 0;
		}

		public MemoryDataProvider(DbDataReader reader, String tableName)
			: this()
		{
			schema = TableSchema.FromDataReader(reader, tableName);
		}

		public MemoryDataProvider(TableSchema schema)
			: this()
		{
			this.schema = schema;
		}

		public override void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);			
		}

		/// <summary>
		/// Disposes the schema and empties the row list.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (schema != null)
				{
					schema.Dispose();
				}

				rows.Clear();
			}
		}

		public override TableSchema Schema
		{
			get { return schema; }
		}

		public override int RowCount
		{
			get { return rowCount; }
		}

		public override void Complete()
		{
			completed = true;
		}

		public override bool Completed
		{
			get { return completed; }
		}

		public override void AddRow(Row row)
		{
			if (completed)
			{
				throw new InvalidOperationException("Impossibile chiamare AddRow una volta chiamato il metodo Completed");
			}

			rows.Add(row);
			rowCount++;
		}

		/// <summary>
		/// The collection argument is ignored and enumeration walks the list directly. A List
		/// enumerator fails if rows are added while it is in use.
		/// </summary>
		public override IEnumerator<Row> CreateEnumerator(RowCollection rowColl)
		{
			return rows.GetEnumerator();
		}
	}
}
