/*
 * Writes a table to a text stream as a schema header, a blank line, and then one comma-separated
 * line per row. Both public Serialize overloads write the header through SerializeSchema first.
 * They then hand the rows, taken from an IDataReader or a row sequence, to a SerializaData
 * overload, which formats each value through the per-column Serialize. The header holds a
 * fixed-width "rows:" placeholder, which UpdateSchemaRowCount can overwrite in place once the
 * count is known, but only on a seekable stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LorleTec.Core.Data.DatabaseSchema;
using System.IO;
using LorleTec.Core.Data.Virtual;

namespace LorleTec.Core.Data.Serializer
{
	/// <summary>
	///   Porta lo schema sul file di testo indicato
	///&lt;pre&gt;
	///ver:1
	///name:"Customers"
	///rows:123456
	///Columns: "Id","Contact","Name"
	///"Id": type=Integer nullable=false auto=true
	///"Contact": type=String length=50
	///"Name": type=String key="Primario" length=50
	///key:"Primario"
	///indexes:
	///&lt;/pre&gt;
	///</summary>
	public class TextFileSerializer
	{
		public static int Serialize(TableSchema schema, System.Data.IDataReader reader, StreamWriter writer)
		{
			SerializeSchema(writer, schema);
			// The empty line ends the header; TextReaderEnumerator.SkipHeader reads lines up to
			// the first empty one before it parses records.
			writer.Write("\n");
			return SerializaData(writer, schema, reader);
		}

		/// <summary>
		///     Serializza la tabella passata sullo stream indicato
		///</summary>
		public static int Serialize(LorleTec.Core.Data.Virtual.DataTable table, StreamWriter writer)
		{
			SerializeSchema(writer, table.Schema);
			writer.Write("\n");
			return SerializaData(writer, table.Schema, table.Rows);
		}

		/// <summary>
		/// Aggiorna il numero di righe riportato nell'intestazione dello schema
		/// </summary>
		internal static void UpdateSchemaRowCount(StreamWriter writer, TableSchema schema, int rowCount)
		{
			if (writer.BaseStream.CanSeek)
			{
				// The offset is the character length of the header prefix; for name "Customers" it
				// is 6 + 17 + 5 = 28, so the count is written from position 28 onward.
				string value = string.Format("ver:1\nname:\"{0}\"\nrows:", schema.Name);
				int startRow = value.Length;

				writer.BaseStream.Seek(startRow, SeekOrigin.Begin);
				// PadRight(10) fills exactly the ten characters that SerializeSchema reserves, and
				// an int has at most ten digits, so the overwrite never reaches the newline.
				writer.Write(rowCount.ToString().PadRight(10));
			}
			else
			{
				throw new Exception("Unsupported stream type, stream must be Seekable");
			}

		}

		/// <summary>
		///     Salva lo schema di una tabella in un file
		/// </summary>
		internal static void SerializeSchema(StreamWriter writer, TableSchema schema, params string[] filterColumns)
		{
			writer.Write("ver:1\n");
			writer.Write(string.Format("name:\"{0}\"\n", schema.Name));
			// "n/a" plus seven spaces gives the ten-character slot that UpdateSchemaRowCount
			// overwrites.
			writer.Write("rows:n/a       \n");

			string colList = "";
			string colSchema = "";
			IEnumerable<Column> columns = schema.Columns;
			// With no filter names, all schema columns are written.
			if (filterColumns.Length != 0)
				columns = FilterColumns(columns, filterColumns);
			foreach (Column column in columns)
			{
				colList += string.Format("\"{0}\",", column.Name);
				colSchema += Serialize(column) + "\n";
			}
			// se si aggiunge un carattere nulla cambia (non e` una feature)
			writer.Write(string.Format("columns:{0}\n", colList.TrimEnd(',')));
			writer.Write(colSchema);


			colList = "";
			// Primary key columns are written as column="..." pairs; a key with no columns gives a
			// bare "key:" line.
			foreach (IndexColumn column in schema.PrimaryKey.Columns)
			{
				colList += string.Format("column=\"{0}\",", column.Column.Name);
			}
			// se si aggiunge un carattere nulla cambia (non e` una feature)
			writer.Write(string.Format("key:{0}\n", colList.TrimEnd(',')));

			colList = "";
			colSchema = "";
			foreach (LorleTec.Core.Data.DatabaseSchema.Index index in schema.Indexes)
			{
				colList += string.Format("\"{0}\",", index.Name);
				colSchema += Serialize(index) + "\n";
			}
			writer.Write(string.Format("indexes:{0}\n", colList.TrimEnd(',')));
			writer.Write(colSchema);
		}

		/// <summary>
		/// Keeps the schema order and matches names without regard to case; a name given twice in
		/// filterColumns adds its column twice.
		/// </summary>
		private static List<Column> FilterColumns(IEnumerable<Column> columns, string[] filterColumns)
		{
			List<Column> filtered = new List<Column>();
			foreach (Column column in columns)
			{
				foreach (string name in filterColumns)
				{
					if (string.Compare(name, column.Name, true) == 0)
						filtered.Add(column);
				}
			}
			return filtered;
		}

		internal static string SerializaData(TableSchema schema, Row row, params string[] filterColumns)
		{
			var sb = new StringBuilder();
			int colCount = 0;
			IEnumerable<Column> columns = schema.Columns;
			if (filterColumns.Length != 0)
				columns = FilterColumns(columns, filterColumns);
			// The filtered sequence is counted first, so the last written column can be found and
			// gets no trailing comma.
			int totalColumns = new List<Column>(columns).Count;
			foreach (LorleTec.Core.Data.DatabaseSchema.Column column in columns)
			{
				object value = row[column];
				Serialize(column, value, ref sb);
				colCount++;
				// The comma test uses the count of the columns actually written.
				if (colCount < totalColumns)
					sb.Append(',');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes each row as one line, reusing one buffer that is cleared after each write, and
		/// returns the number of rows written.
		/// </summary>
		private static int SerializaData(StreamWriter writer, TableSchema schema, IEnumerable<Row> rows)
		{
			var sb = new StringBuilder();
			int i = 0;
			foreach (var row in rows)
			{
				int colCount = 0;
				i++;
				foreach (LorleTec.Core.Data.DatabaseSchema.Column column in schema.Columns)
				{
					object value = row[column];
					Serialize(column, value, ref sb);
					colCount++;
					if (colCount < schema.Columns.Count)
						sb.Append(',');
				}
				writer.Write(sb.ToString());
				writer.Write("\n");

				sb.Length = 0;
			}
			return i;
		}

		private static int SerializaData(StreamWriter writer, TableSchema schema, System.Data.IDataReader reader)
		{
			int[] ords = new int[schema.Columns.Count];
			int rowCount = 0;
			int j = 0;
			foreach (LorleTec.Core.Data.DatabaseSchema.Column column in schema.Columns)
			{
				// Ordinals are looked up once by name, so the reader's column order does not need
				// to match the schema's.
				ords[j] = reader.GetOrdinal(column.Name);
				j++;
			}

			var sb = new StringBuilder();

			while (reader.Read())
			{
				int colCount = 0;
				rowCount++;
				foreach (LorleTec.Core.Data.DatabaseSchema.Column column in schema.Columns)
				{
					// colCount doubles as the index into ords, because both follow the order of
					// schema.Columns.
					object value = reader.GetValue(ords[colCount]);
					Serialize(column, value, ref sb);
					colCount++;
					if (colCount < schema.Columns.Count)
						sb.Append(',');
				}
				writer.Write(sb.ToString());
				writer.Write("\n");
				sb.Length = 0;
			}
			return rowCount;
		}

		private static void Serialize(Column col, object value, ref StringBuilder buffer)
		{
			// Writing nothing leaves an empty, unquoted field, which ReadColumnValue turns back
			// into null.
			if (value == null || value == DBNull.Value)
				return; // empty

			try
			{
				if ((col.StorageType == StorageType.String) ||
					(col.StorageType == StorageType.AnsiString) ||
					(col.StorageType == StorageType.Char) ||
					(col.StorageType == StorageType.Unknown) ||
					(col.StorageType == StorageType.LongText) ||
					(col.StorageType == StorageType.AnsiLongText))
				{
					// Strings are quoted and inner quotes are doubled, so a"b becomes "a""b"; an
					// empty string becomes "", which the reader keeps apart from null.
					buffer.Append('"');
					buffer.Append(((string)value).Replace("\"", "\"\""));
					buffer.Append('"');
				}
				else if (col.StorageType == StorageType.Double)
				{
					// The invariant culture keeps '.' as the decimal separator whatever the
					// machine's locale.
					buffer.Append(Convert.ToDouble(value).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.Single)
				{
					buffer.Append(Convert.ToSingle(value).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.Decimal)
				{
					buffer.Append(Convert.ToDecimal(value).ToString(System.Globalization.NumberFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.DateTime)
				{

					// FFFFFFF drops trailing zero fractions, so half a second prints as .5, and
					// whole seconds print with no fraction and no dot.
					buffer.Append(Convert.ToDateTime(value).ToString("MM/dd/yyyy HH:mm:ss.FFFFFFF", System.Globalization.DateTimeFormatInfo.InvariantInfo));
				}
				else if (col.StorageType == StorageType.Guid)
				{
					// A Guid given as bytes, as a Guid or as a string is always written as sixteen
					// hyphen-separated hex byte pairs, in ToByteArray order.
					if (value.GetType() == typeof(byte[]))
					{
						Guid g = new Guid((byte[])value);
						buffer.Append(BitConverter.ToString(g.ToByteArray()));
					}
					else if (value.GetType() == typeof(Guid))
					{
						Guid g = (Guid)value;
						buffer.Append(BitConverter.ToString(g.ToByteArray()));
					}
					else
					{
						Guid g = new Guid((string)value);
						buffer.Append(BitConverter.ToString(g.ToByteArray()));
					}
				}
				else if (col.StorageType == StorageType.Binary)
				{
					buffer.Append(Conversions.EncodeData((byte[])value));
				}
				else
				{
					// Any other storage type is written through the value's ToString with the
					// current culture.
					buffer.Append(value);
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		private static string Serialize(LorleTec.Core.Data.DatabaseSchema.Index index)
		{
			string indexDef = "";
			foreach (IndexColumn indCol in index.Columns)
			{
				indexDef += string.Format("column=\"{0}\"", indCol.Column.Name);
				// Only descending order is written, so a column with no order attribute reads as
				// ascending.
				if (indCol.Order == Order.Desc)
					indexDef += " order=desc";
				indexDef += ","; // coppia multipla dello stesso attributo
			}
			return indexDef.TrimEnd(',');
		}

		private static string Serialize(Column col)
		{
			string field = string.Format("\"{0}\":", col.Name);
			field += string.Format("type={0} ", StorageTypeExtensions.ToTypeId(col.StorageType));
			// The nullable attribute is written only when it is true.
			if (col.Nullable)
				field += string.Format("nullable={0} ", col.Nullable ? "true" : "false");
			// Length and scale are left out when they are zero.
			if (col.Length != 0)
				field += string.Format("length={0} ", col.Length);
			if (col.Scale != 0)
				field += string.Format("scale={0} ", col.Scale);
			return field.TrimEnd(' ');
		}
	}
}
