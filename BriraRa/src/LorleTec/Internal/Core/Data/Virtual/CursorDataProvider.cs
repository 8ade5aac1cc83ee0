/*
 * A write-only provider that streams rows straight to a text file instead of holding them. The
 * constructor writes the header and a blank line, and each AddRow writes one data line limited to
 * the filter columns. Complete seeks back to put the final row count in the header's rows:
 * placeholder, then returns to the end. Rows cannot be read back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Serializer;

namespace LorleTec.Internal.Core.Data.Virtual
{
	public class CursorDataProvider : DataProvider
	{
		TableSchema schema;
		StreamWriter writer;
		int rowCount;
		private String[] filterColumns;
		bool completed;

		public CursorDataProvider(TableSchema schema, StreamWriter writer, params String[] filterColumns)
		{
			this.schema = schema;
			this.writer = writer;
			this.filterColumns = filterColumns;
			rowCount = 0;

			// The header is written here, so the writer must be at the start of the file for
			// Complete's offset to land on the placeholder.
			TextFileSerializer.SerializeSchema(writer, this.Schema, filterColumns);
			writer.WriteLine();
		}

		public override void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Disposes the schema it was given but leaves the writer to its owner.
			if (disposing && schema != null)
			{
				schema.Dispose();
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
			// completed is set even when the stream turns out not to be seekable and this method
			// throws.
			completed = true;

			//scrivere rowCount nel datafile
			if (writer.BaseStream.CanSeek)
			{
				// Flushing first pushes buffered rows to the stream, so the saved position is the
				// real end of the data.
				writer.Flush();
				Int64 cursor = writer.BaseStream.Position;

				String buffer = String.Format("ver:1\nname:\"{0}\"\nrows:", schema.Name);

				// Measured in bytes of the writer's encoding, because Seek works in bytes.
				Int32 rowCntOffset = writer.Encoding.GetByteCount(buffer);
				String rc = RowCount.ToString();

				writer.BaseStream.Seek(rowCntOffset, SeekOrigin.Begin);
				writer.Write(rc.PadRight(10 - rc.Length));
				writer.Flush();

				// Returns to the end so that any later writes append after the data.
				writer.BaseStream.Seek(cursor, SeekOrigin.Begin);
			}
			else
			{
				throw new Exception("Unsupported stream type, stream must be Seekable");
			}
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

			//scrivere la riga su output
			writer.WriteLine( TextFileSerializer.SerializaData(schema, row, filterColumns) );
			rowCount++;
		}

		public override IEnumerator<Row> CreateEnumerator(RowCollection rowColl)
		{
			throw new NotImplementedException("Le righe del CursorDataProvider non sono iterabili");
		}
	}
}
