/*
 * Writes a table as a line-based text file: a header of ver, name, rows, columns, key and indexes
 * lines, then a blank line, then one comma-separated line per row. The public Serialize overloads
 * call SerializeSchema and then one SerializaData overload, fed either by a data reader or by a
 * DataTable's rows, and return the number of rows written. The rows: field is first written as a
 * ten-character placeholder so that UpdateSchemaRowCount or CursorDataProvider.Complete can
 * overwrite it in place once the count is known. Every value passes through the per-column
 * Serialize, which picks its text form from the column's StorageType.
 */
using System;
using System.Text;
using System.Linq;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using Index = LorleTec.Internal.Core.Data.DatabaseSchema.Index;
using System.Data.Common;
using LorleTec.Core;
using LorleTec.Internal.Core.Data.Virtual;


namespace LorleTec.Internal.Core.Data.Serializer
{
	public class TextFileSerializer
	{
		/// <summary>
		/// Reads the reader to its end. The header's rows: field keeps its placeholder, because
		/// nothing here writes the count back.
		/// </summary>
		public static int Serialize(TableSchema schema, System.Data.IDataReader reader, StreamWriter writer)
		{
			SerializeSchema(writer, schema);
			// SerializeSchema already ends its last line, so this adds an empty line between the
			// header and the data.
			writer.Write("\n");

			return SerializaData(writer, schema, reader);
		}

		public static int Serialize(DataTable table, StreamWriter writer)
		{
			SerializeSchema(writer, table.Schema);
			writer.Write("\n");

			return SerializaData(writer, table.Schema, table.Rows);
		}

		/// <summary>
		/// Overwrites the rows: placeholder with the count padded to ten characters, the same width
		/// as the placeholder, so nothing after it shifts. The offset is the character length of
		/// the header prefix: for a table named T, the prefix ver:1, name:"T", rows: comes to 6 + 9
		/// + 5 = 20. Throws on a stream that cannot seek.
		/// </summary>
		internal static void UpdateSchemaRowCount(StreamWriter writer, TableSchema schema, int rowCount)
		{
			if (writer.BaseStream.CanSeek)
			{
				String buffer = String.Format("ver:1\nname:\"{0}\"\nrows:", schema.Name);

				Int32 rowCntOffset = buffer.Length;

				writer.BaseStream.Seek(rowCntOffset, SeekOrigin.Begin);

				writer.Write(rowCount.ToString().PadRight(10));
			}
			else
			{
				throw new Exception("Unsupported stream type, stream must be Seekable");
			}
		}

		/// <summary>
		/// When filterColumns are given, only the matching columns appear in the columns list and
		/// the column lines. The key and index lines are still built from the full schema.
		/// </summary>
		internal static void SerializeSchema(StreamWriter writer, TableSchema schema, params String[] filterColumns)
		{
			writer.Write("ver:1\n");
			writer.Write(String.Format("name:\"{0}\"\n", schema.Name));
			// Ten characters after rows:, which is the width the row-count writers overwrite.
			writer.Write("rows:n/a       \n");

			var scolBuff = "";
			var colBuff = "";

			IEnumerable<Column> columns = schema.Columns;

			if (filterColumns.Length > 0)
			{
				columns = FilterColumns(columns, filterColumns);
			}

			foreach (var col in columns)
			{
				scolBuff += String.Format("\"{0}\",", col.Name);
				colBuff += Serialize(col) + "\n";
			}

			writer.Write(String.Format("columns:{0}\n", scolBuff.TrimEnd(',')));
			writer.Write(colBuff);

			scolBuff = "";

			// Key columns come out as column="A",column="B". An empty primary key gives a bare
			// key: line.
			foreach (IndexColumn col in schema.PrimaryKey.Columns)
				scolBuff += String.Format("column=\"{0}\",", col.Column.Name);

			writer.Write(String.Format("key:{0}\n", scolBuff.TrimEnd(',')));

			scolBuff = "";
			colBuff = "";

			// Each index gets its name in the indexes: list and one following line of its columns,
			// in the same order.
			foreach (var index in schema.Indexes)
			{
				scolBuff += String.Format("\"{0}\",", index.Name);
				colBuff += Serialize(index) + "\n";
			}

			writer.Write(String.Format("indexes:{0}\n", scolBuff.TrimEnd(',')));
			writer.Write(colBuff);
		}

		/// <summary>
		/// Keeps schema order, not filter order, and matches names ignoring case. A name listed
		/// twice in the filter adds the column twice.
		/// </summary>
		private static List<Column> FilterColumns(IEnumerable<Column> columns, String[] filterColumns)
		{
			List<Column> res = new List<Column>();

			foreach (Column col in columns)
			{
				foreach (String fcol in filterColumns)
				{
					if (String.Compare(fcol, col.Name, true) == 0)
						res.Add(col);
				}
			}
			return res;
		}

		/// <summary>
		/// Builds one data line without a line end. CursorDataProvider.AddRow calls it for each
		/// row.
		/// </summary>
		internal static String SerializaData(TableSchema schema, Row row, params String[] filterColumns)
		{
			var buffer = new StringBuilder();

			int colCount = 0;

			IEnumerable<Column> columns = schema.Columns;

			if (filterColumns.Length > 0)
			{
				columns = FilterColumns(columns, filterColumns);
			}

			foreach (var col in columns)
			{
				Serialize(col, row[col], ref buffer);

				colCount++;

				// The separator count compares against the filtered set of columns, so the line
				// never ends with a trailing comma.
				if (colCount < columns.Count())
					buffer.Append(',');
			}

			return buffer.ToString();
		}

		/// <summary>
		/// One buffer is reused across rows and emptied after each line is written. Returns the
		/// number of rows enumerated.
		/// </summary>
		static Int32 SerializaData(StreamWriter writer, TableSchema schema, IEnumerable<Row> rows)
		{
			var buffer = new StringBuilder();

			int count = 0;

			foreach (var row in rows)
			{
				int colIdx = 0;

				count++;

				foreach (var col in schema.Columns)
				{
					Serialize(col, row[col], ref buffer);

					colIdx++;

					if (colIdx < schema.Columns.Count)
						buffer.Append(',');
				}

				writer.Write(buffer.ToString());
				writer.Write("\n");
				buffer.Length = 0;
			}

			return count;
		}

		/// <summary>
		/// Ordinals are looked up by column name once, before reading, so the reader's column order
		/// need not match the schema's. A schema column missing from the reader fails here, before
		/// any row is written.
		/// </summary>
		static Int32 SerializaData(StreamWriter writer, TableSchema schema, System.Data.IDataReader reader)
		{
			var ordinals = new Int32[schema.Columns.Count];

			Int32 rowCount = 0, idx = 0;

			foreach (var col in schema.Columns)
			{
				ordinals[idx++] = reader.GetOrdinal(col.Name);
			}

			var buffer = new StringBuilder();

			while (reader.Read())
			{
				int colIdx = 0;
				rowCount++;

				foreach (var col in schema.Columns)
				{
				  Serialize(col, reader.GetValue(ordinals[colIdx]), ref buffer);

				  colIdx++;

				  if (colIdx < schema.Columns.Count)
					 buffer.Append(',');
				}

				writer.Write(buffer.ToString());
				writer.Write("\n");
				buffer.Length = 0;
			}

			return rowCount;
		}

		/// <summary>
		/// Appends nothing for null or DBNull, so such a field is empty between its commas, as in
		/// 1,,"x".
		/// </summary>
		static void Serialize(Column col, Object value, ref StringBuilder buffer)
		{
			if (value == null || value == DBNull.Value)
				return;

			try
			{
				// Text-like and Unknown types are quoted, with inner quotes doubled: ab"c becomes
				// "ab""c". A non-string value in such a column fails the cast.
				if (col.StorageType == StorageType.String || col.StorageType == StorageType.AnsiString || col.StorageType == StorageType.Char || col.StorageType == StorageType.Unknown ||
					 col.StorageType == StorageType.LongText || col.StorageType == StorageType.AnsiLongText)
				{
					buffer.Append('"');
					buffer.Append(((String)value).Replace("\"", "\"\""));
					buffer.Append('"');
				}
				else if (col.StorageType == StorageType.Double)
				{
					// Numbers use the invariant culture, so the decimal separator is always '.'
					// and never a comma that would split the field.
					buffer.Append(Convert.ToDouble(value).ToString(NumberFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.Single)
				{
					buffer.Append(Convert.ToSingle(value).ToString(NumberFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.Decimal)
				{
					buffer.Append(Convert.ToDecimal(value).ToString(NumberFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.DateTime)
				{
					// Month comes first, and FFFFFFF drops trailing zeros of the fraction, so a
					// time of 10:00:00.5000000 is written as 10:00:00.5.
					buffer.Append(Convert.ToDateTime(value).ToString("MM/dd/yyyy HH:mm:ss.FFFFFFF", DateTimeFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.Guid)
				{
					// A Guid given as 16 bytes, as a Guid or as a string ends up as its
					// ToByteArray bytes, written as 16 hyphen-separated hex pairs.
					if (value.GetType() == typeof(byte[]))
					{
						buffer.Append(BitConverter.ToString(new Guid((Byte[])value).ToByteArray()));
					}
					else if (value.GetType() == typeof(Guid))
					{
						buffer.Append(BitConverter.ToString(((Guid)value).ToByteArray()));
					}
					else
					{
						buffer.Append(BitConverter.ToString(new Guid((String)value).ToByteArray()));
					}
				}
				else if ( col.StorageType == StorageType.Binary )
				{
					buffer.Append( ((byte[])value).EncodeData() );
				}
				else
				{
					// Any other type is appended through its own ToString.
					buffer.Append(value);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Produces column="A" order=desc,column="B"; ascending order is left implicit.
		/// </summary>
		static String Serialize(Index index)
		{
			String buffer = "";

			foreach (IndexColumn col in index.Columns)
			{
				buffer += String.Format("column=\"{0}\"", col.Column.Name);

				if (col.Order == Order.Desc)
					buffer += " order=desc";

				buffer += ",";
			}

			return buffer.TrimEnd(',');
		}

		/// <summary>
		/// Produces the quoted name and a colon, then type, then nullable=true only when the column
		/// is nullable, and length and scale only when they are nonzero, all separated by spaces.
		/// </summary>
		static String Serialize(Column col)
		{
			String buffer = String.Format("\"{0}\":", col.Name);

			buffer += String.Format("type={0} ", col.StorageType.ToTypeId());

			if (col.Nullable)
				buffer += String.Format("nullable={0} ", col.Nullable ? "true" : "false");

			if (col.Length != 0)
				buffer += String.Format("length={0} ", col.Length);

			if (col.Scale != 0)
				buffer += String.Format("scale={0} ", col.Scale);

			return buffer.TrimEnd(' ');
		}
	}
}
