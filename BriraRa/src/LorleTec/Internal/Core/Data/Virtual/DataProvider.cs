/*
 * Abstract base for the row stores behind a DataTable. Each provider supplies the schema, accepts
 * rows until Complete, reports a count and may enumerate its rows. Dispose does nothing unless a
 * subclass overrides it.
 */
using System;
using System.Collections.Generic;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using System.Data.Common;

namespace LorleTec.Internal.Core.Data.Virtual
{
	public abstract class DataProvider : IDataProvider
	{
		#region IDataProvider Members

		public abstract TableSchema Schema { get; }

		public abstract void AddRow(Row row);

		public abstract IEnumerator<Row> CreateEnumerator(RowCollection rowColl);

		public abstract Int32 RowCount { get; }

		public abstract void Complete();

		public abstract bool Completed { get; }

		#endregion

		public virtual void Dispose() { }
	}
}
