using System;
using System.Collections.Generic;
using System.Linq;

using LorleTec.Core.Data;
using LorleTec.Internal.Core.Data.Virtual;

namespace LorleTec.Sync.Common {
	/// <summary>
	/// Contextual info on record in process of publishing to a replication partner
	/// </summary>
	/// <remarks>
	/// These informations are used by SyncComand implementations to:
	/// <list type="bullet">
	/// <item>manage record conflicts</item>
	/// <item>retrieve extended informations related to the record (ie: record written on detail tables attached to the message)</item>
	/// </list>
	/// </remarks>
	public class ReconcileRowContext {
		public DataSelect DataSelect { get; set; }

		private DataColumn[] columns;
		public DataColumn[] Columns {
			get {
				return columns;
			}
			set {
				// The index cache is reset only when a different array is assigned. Changing
				// elements of the same array in place keeps the old indexes.
				if(columns != value) {
					columns = value;
					rowColumnIndexes = null;
				}
			}
		}

		public Row Row { get; set; }

		public Guid WhereGuid { get; set; }

		public long? PrecVerRec { get; set; }

		public long? VerRec { get; set; }

		private int[] rowColumnIndexes;
		public int[] RowColumnIndexes {
			get {
				// Built on first read. Row, Row.Table.Schema and Columns must be set by then.
				// Entry i holds the row position of Columns[i].
				if(rowColumnIndexes == null) {
					UpdateColumnsIndexes();
				}

				return rowColumnIndexes;
			}
		}

		public ReconcileRowContext() { }

		public ReconcileRowContext(DataSelect dataSelect, IEnumerable<DataColumn> columns, Row row, Guid whereGuid, long? precVerRec, long? verRec) : this() {
			this.DataSelect = dataSelect;
			// ToArray copies the sequence, so later changes to the caller's collection do not
			// reach Columns.
			this.Columns = columns.ToArray();
			this.Row = row;
			this.WhereGuid = whereGuid;
			this.PrecVerRec = precVerRec;
			this.VerRec = verRec;
		}

		private void UpdateColumnsIndexes() {
			rowColumnIndexes = new int[columns.Length];

			int i = 0;
			foreach(var column in columns) {
				rowColumnIndexes[i] = this.Row.Table.Schema.Columns.GetColumnIndex(column.NameWithoutTable);
				i++;
			}
		}
	}
}
