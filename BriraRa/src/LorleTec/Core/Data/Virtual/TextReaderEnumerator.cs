using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LorleTec.Core.Data.DatabaseSchema;

namespace LorleTec.Core.Data.Virtual
{
	// effettua la lettura del contenuto del file di dati
	internal class TextReaderEnumerator : IEnumerator<Row>
	{
		private System.IO.StreamReader reader;
		private int rowCount;
		private Row currentRow;
		private RowCollection rowCollection;
		private long dataPosition;
		private bool disposed;

		// File path
		public TextReaderEnumerator(RowCollection rowCollection, string path)
		{
			if (!System.IO.File.Exists(path))
				throw new FileNotFoundException(string.Format("File non trovato: {0}", path));

			StreamReader reader = new StreamReader(System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read));
			Initialize(rowCollection, reader);

		}

		public TextReaderEnumerator(RowCollection rowCollection, StreamReader reader)
		{
			this.Initialize(rowCollection, reader);
		}

		private void Initialize(RowCollection rowCollection, StreamReader reader)
		{
			this.reader = reader;
			this.rowCollection = rowCollection;

			// Controllo che il file sia nel corretto formato, dopo il controllo dello Schema deve essere un file
			// corrotto per aver cancellato la riga vuota

			// Reset seeks back to this offset, discards the reader's buffer and skips the header again,
			// since BaseStream.Position counts what StreamReader has buffered.
			this.dataPosition = this.reader.BaseStream.Position;
			SkipHeader();
		}

		private void SkipHeader()
		{
			string line;
			// Skips the header up to and including the first empty line; the data start right
			// after it.
			do
			{
				line = this.reader.ReadLine();
			}
			while (line != null && line != "");
		}

		// Records must be separated by new lines
		public bool MoveNext()
		{
			if (disposed)
				throw new ObjectDisposedException(typeof(TextReaderEnumerator).Name);

			string record;
			bool result = ReadRecord(this.reader, out record);

			// At end of file result is false, but the columns below are still filled from the
			// empty last record before returning.
			if (result)
				rowCount++;

			// Update current
			this.currentRow = rowCollection.New();

			currentRow.SourceObject = record;

			// start
			int start = 0;
			// count the number of columns founded
			int index = 0;
			foreach (var column in currentRow.Table.Columns)
			{
				// Each call returns how many characters it consumed, including the separator; once
				// the record is exhausted, any columns after it read no value.
				start += ReadColumnValue(record, out string value, start);

				if (value == null)
				{
					currentRow.Values[index] = null;
				}
				else
				{
					currentRow.Values[index] = column.StorageType.Parse(value);
				}
				index++;
			}
			return result;
		}

		private static int ReadColumnValue(string data, out string value, int startIndex)
		{
			bool textQualifier = false;
			StringBuilder valueBuffer = new StringBuilder();
			int field1 = 0;
			bool isQualified = false;
			int i = startIndex;
			for (int count = data.Length; i < count; i++)
			{
				char ch = data[i];
				if (textQualifier && ch == '"')
				{
					int num;
					if (data.Length <= (i + 1))
					{
						num = 0;
					}
					else
					{
						num = data[i + 1];
					}
					if (num == '"')
					{
						valueBuffer.Append(ch);
						i++;
					}
					else
					{
						textQualifier = false;
					}
				}
				else if (!textQualifier && ch == '"')
				{
					textQualifier = true;
					isQualified = true;
				}
				else
				{
					if (!textQualifier)
					{
						if (ch == ',' || ch == '\n')
						{
							i++;
							field1 = i - startIndex;
							break;
						}
					}
					if (!textQualifier && ch == '\r')
					{
						valueBuffer.Append(ch);
					}
					else
					{
						valueBuffer.Append(ch);
					}
				}
			}
			field1 = i - startIndex;
			// An unquoted empty field is null, while "" gives an empty string.
			value = (valueBuffer.Length == 0 && !isQualified) ? null : valueBuffer.ToString();
			return field1;
		}

		public void Reset()
		{
			if (disposed)
				throw new ObjectDisposedException(typeof(TextReaderEnumerator).Name);

			// The reader's internal buffer is cleared, so reading starts again after the header.
			rowCount = 0;
			this.reader.BaseStream.Seek(dataPosition, SeekOrigin.Begin);
			this.reader.BaseStream.Position = dataPosition;
			this.reader.DiscardBufferedData();
			SkipHeader();
			currentRow = null;
		}

		public Row Current
		{
			get
			{
				if (disposed)
					throw new ObjectDisposedException(typeof(TextReaderEnumerator).Name);
				return currentRow;
			}
		}

		object IEnumerator.Current => this.Current;


		public void Dispose()
		{
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				currentRow = null;
				reader.Dispose();
			}
			disposed = true;

		}

		private static bool ReadRecord(StreamReader reader, out string record)
		{
			// Legge un record andando a capo

			bool end = false;
			bool isDelimited = false;
			StringBuilder buf = new System.Text.StringBuilder();
			bool eof = false;

			while (!end)
			{
				int num1 = reader.Read();

				if (num1 == -1)
				{
					eof = true;
					end = true;
					continue;
				}

				// Normalizzo gli enterendler
				if (num1 == 13)
				{
					num1 = reader.Peek();
					if (num1 == 10)
						num1 = reader.Read();
					else
						num1 = 10;
				}

				char ch = (char)(num1);

				// A newline inside quotes belongs to the field, so one record can span several
				// lines.
				if ((isDelimited == false) && (ch == '\n'))
				{
					end = true;
					continue;
				}

				buf.Append(ch);

				// Every quote flips the state, so a doubled quote "" flips it twice and leaves it
				// unchanged.
				if (ch == '"')
				{
					isDelimited = (isDelimited == false);
					continue;
				}
			}
			record = buf.ToString();
			return !eof || buf.Length > 0;
		}
	}
}
