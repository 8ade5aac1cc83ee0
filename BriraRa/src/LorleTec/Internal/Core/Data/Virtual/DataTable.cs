/*
 * A table that hands its schema and row storage to an IDataProvider and exposes rows through a
 * RowCollection bound to itself.
 */
using System;
using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Internal.Core.Data.Virtual
{
	public class DataTable : IDisposable
	{
		RowCollection rows;
		IDataProvider dataProvider;

		public virtual IColumnCollection<Column> Columns
		{
			get { return dataProvider.Schema.Columns; }
		}

		public virtual IRowCollection<Row> Rows
		{
			get { return rows; }
		}

		public virtual TableSchema Schema
		{
			get { return dataProvider.Schema; }
		}

		public DataTable(IDataProvider dataProvider)
		{
			rows = new RowCollection(this);
			this.dataProvider = dataProvider;
		}

		internal IDataProvider DataProvider
		{
			get { return dataProvider; }
			// Replacing the provider disposes the old one first, and both providers shown here
			// also dispose their schema when disposed.
			set
			{
				if (dataProvider != null)
				{
					dataProvider.Dispose();
				}

				dataProvider = value;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Disposes only the provider, because the rows live in the provider and not here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && dataProvider != null)
			{
				dataProvider.Dispose();
			}
		}

		#endregion
	}
}
