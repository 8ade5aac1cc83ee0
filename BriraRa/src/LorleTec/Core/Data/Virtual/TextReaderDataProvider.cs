using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LorleTec.Core.Data.DatabaseSchema;
using LorleTec.Core.Errors;
using LorleTec.Core.Data.Serializer;
using System.IO;

namespace LorleTec.Core.Data.Virtual
{

	/// <summary>
	/// Exposes a text table file as a read-only row source: the schema comes from the header, rows
	/// are streamed from the file, and AddRow always throws.
	/// </summary>
	public class TextReaderDataProvider : DataProvider
	{
		private string path;
		private TableSchema schema;
		private int rowCount;
		private bool completed;

		public TextReaderDataProvider(string path)
		{
			this.path = path;
			// -1 means "unknown" and stays so until the header gives a number; a header with
			// "rows:n/a" or no rows keyword leaves it at -1.
			rowCount = -1;
		}

		public override TableSchema Schema
		{
			get
			{
				if (schema == null)
					schema = ParseSchema();
				return schema;
			}
		}

		public override int RowCount
		{
			get
			{
				// Reading Schema is what fills rowCount, because the header is parsed lazily;
				// without this read RowCount would return -1 on a fresh provider.
				var x = Schema ;
				return rowCount;
			}
		}

		public override void Complete()
		{
			completed = true;
		}

		public override bool Completed
		{
			get
			{
				return completed;
			}
		}

		public override void AddRow(Row row)
		{
			if (completed)
				throw new InvalidOperationException("Impossibile chiamare AddRow una volta chiamato il metodo Completed");
			// This provider never accepts rows; even before Complete a call ends here.
			throw new NotSupportedException();
		}

		public override IEnumerator<Row> CreateEnumerator(RowCollection rowColl)
		{
			// A missing file gives an empty sequence rather than an error, while Schema on the
			// same missing file throws from ParseSchema.
			if (System.IO.File.Exists(path))
				return new TextReaderEnumerator(rowColl, path);
			else
				return Enumerable.Empty<Row>().GetEnumerator();
		}

		public override void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (schema != null)
					schema.Dispose();
			}
		}

		/// <summary>
		///     Crea lo schema di tabelle di database richiesto
		///     TableSchema
		///      +-Columns
		///     |   +-Lista di tutte le proprieta di questa colonna
		///     |
		///     +-PrimaryKey
		///     |   +-Nome dell'indice primario
		///     |   +-tipo
		///     |   +-Lista delle colonne su cui viene effettuato l'indice
		///     |
		///     +-Indexes
		///         +-Lista degli indici die questa tabella
		///            +-name       nome dell'indice
		///&lt;pre&gt;
		///ver:1
		///name:"Customers"
		///Columns: "Id","Contact","Name"
		///"Id": type=Integer nullable=false auto=true
		///"Contact": type=String nullable=true length=50
		///"Name": type=String key="Primario" nullable=true length=50
		///key:"Primario"
		///indexes:
		///&lt;/pre&gt;
		///</summary>
		private TableSchema ParseSchema()
		{
			// Rows are counted from 1 and columns from 0, so positions in the ParseException match
			// what an editor shows.
			int row = 1;
			int col = 0;

			try
			{
				TableSchema parsedSchema = new TableSchema();
				char stopChar;

				using (System.IO.FileStream dataFile = System.IO.File.Open(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
				using (System.IO.StreamReader reader = new System.IO.StreamReader(dataFile))
				{
					string keyword;
					// ReadKeyword returns null for a line holding only "\n" (no counted chars), so
					// the blank line between header and data ends the loop; the data rows are
					// never read here.
					while ((keyword = ReadKeyword(reader, ref row, ref col)) != null)
					{
						switch (keyword)
						{
							case "ver":
								SkipSpaces(reader, ref row, ref col);
								parsedSchema.Version = ReadInteger(reader, ref row, ref col);
								break;
							case "name":
								// The quotes are stripped by ReadToken: name:"Customers" gives
								// Customers.
								parsedSchema.Name = ReadToken(reader, ref row, ref col, '"', true, out stopChar, '\n', '\r');
								break;
							case "rows":
								// The writer pads this value with spaces, as in "rows:n/a       ";
								// skipSpaces=true lets those trailing blanks pass.
								string value = ReadToken(reader, ref row, ref col, '"', true, out  stopChar, '\n', '\r');
								if (value == "n/a")
									rowCount = -1;
								else
									rowCount = int.Parse(value);
								break;
							case "columns":
								foreach (string columnName in this.ReadTokenList(reader, ref row, ref col))
								{
									parsedSchema.Columns.Add(new Column(columnName));
								}
								break;
							case "key":
								// A "key:" line with nothing after the colon leaves the primary
								// key with no columns.
								ParseIndexDefinition(parsedSchema, parsedSchema.PrimaryKey, reader, ref row, ref col);
								break;
							case "indexes":
								foreach (string indexName in this.ReadTokenList(reader, ref row, ref col))
								{
									// An empty list such as "indexes:" followed by a newline
									// yields a single null token, which is skipped so no nameless
									// index is added.
									if (indexName != null)
									{
										Index index = new Index();
										index.Name = indexName;
										parsedSchema.Indexes.Add(index);
									}
								}
								break;
							default:
								// potrebbe essere una definizione di colonna o di indice
								Index indexDef = null;
								// A keyword that is not reserved is looked up first as a column,
								// then as an index, so the "columns:" and "indexes:" lines must
								// come before their definition lines; a column name shadows an
								// index with the same name.
								Column column = parsedSchema.Columns[keyword];
								if (column == null)
								{
									indexDef = parsedSchema.Indexes[keyword];
									if (indexDef == null)
										throw new System.Exception(string.Format("parseschema: keyword, column name or index name '{0}' not valid", keyword));
								}

								if (indexDef != null)
									ParseIndexDefinition(parsedSchema, indexDef, reader, ref row, ref col);
								else
									ParseColumnDefinition(column, reader, ref row, ref col);
								break;
						}
					}
				}
				return parsedSchema;
			}
			catch (Exception e)
			{
				// Every failure, including end of stream, is wrapped with the file path and the
				// position reached.
				throw new ParseException(string.Format("Error parsing file {0} at {1},{2}: {3}", path, row, col, e.Message), e);
			}
		}

		private void ParseIndexDefinition(TableSchema parsedSchema, Index index, System.IO.StreamReader reader, ref int row, ref int col)
		{
			// The definition ends when row advances, that is once a token has consumed the line's
			// "\n".
			int readRow = row;
			string token;
			char stopChar;

			IndexColumn iCol = null;

			while (readRow == row)
			{
				token = this.ReadToken(reader, ref row, ref col, '"', true, out stopChar, '=', ' ', '\n');
				if (token == null)
					break;

				switch (token)
				{
					case "column":
						token = ReadString(reader, ref row, ref col);
						Column pi = parsedSchema.Columns[token];
						if (pi == null)
							throw new System.Exception(string.Format("ParseIndexDefinition: column '{0}' not valid for index '{1}'", token, index.Name));
						iCol = new IndexColumn(pi);
						index.Columns.Add(iCol);
						break;
					case "order":
						// order applies to the most recent column= entry, so it must follow one.
						if (iCol == null)
							throw new System.Exception(string.Format("ParseIndexDefinition: unexpected order found for index '{0}'", index.Name));
						token = ReadString(reader, ref row, ref col);
						if (string.Compare(token, "asc", true) == 0)
							iCol.Order = Order.Asc;
						else if (string.Compare(token, "desc", true) == 0)
							iCol.Order = Order.Desc;
						else
							throw new System.Exception(string.Format("ParseIndexDefinition: invalid order '{0}' for index '{1}'", token, index.Name));
						break;
					default:
						throw new System.Exception(string.Format("ParseIndexDefinition: invalid token '{0}' for index '{1}'", token, index.Name));
				}
			}
		}

		private void ParseColumnDefinition(Column column, System.IO.StreamReader reader, ref int row, ref int col)
		{
			// As in ParseIndexDefinition, one line holds all the attributes of the column; the
			// loop stops after the token that reads the "\n".
			int readRow = row;
			while (readRow == row)
			{
				// leggo la parola chiave
				string token = this.ReadToken(reader, ref row, ref col, '"', true, out char stopChar, '=', ' ', '\n');
				switch (token)
				{
					case "type":
						SkipSpaces(reader, ref row, ref col);
						token = ReadString(reader, ref row, ref col);
						column.StorageType = StorageTypeFactory.FromTypeId(token);
						break;

					case "nullable":
						SkipSpaces(reader, ref row, ref col);
						token = ReadString(reader, ref row, ref col);

						if (string.Compare(token, "true", true) == 0 || token == "1")
							column.Nullable = true;

						else if (string.Compare(token, "false", true) == 0 || token == "0")
							column.Nullable = false;
						else
						{
							throw new System.Exception(string.Format("Invalid token '{0}', expected true, false, 1, 0", token));
						}
						break;

					case "length":
						SkipSpaces(reader, ref row, ref col);
						column.Length = ReadInteger(reader, ref row, ref col);
						break;

					case "scale":
						SkipSpaces(reader, ref row, ref col);
						column.Scale = ReadInteger(reader, ref row, ref col);
						break;

					case "default":
						SkipSpaces(reader, ref row, ref col);
						column.Default = ReadString(reader, ref row, ref col);
						break;

					default:
						throw new System.Exception(string.Format("invalid token {0}", token));
				}
			}
		}

		private IEnumerable<string> ReadTokenList(System.IO.StreamReader reader, ref int row, ref int col)
		{
			// const foo = "bar","Baz","fogn",EOL
			List<string> tokenList = new List<string>();
			char stopChar = '\0';

			// Each token ends at ',' or '\n'; the list ends at the newline. For "a","b" followed
			// by a newline the result is [a, b].
			while (stopChar != '\n')
			{
				string token = ReadToken(reader, ref row, ref col, '"', true, out stopChar, ',', '\n');
				tokenList.Add(token);
			}
			return tokenList;
		}

		private void ExpectChar(System.IO.StreamReader reader, ref int row, ref int col, char expectedChar)
		{
			char ch = (char)this.Read(reader, ref row, ref col);
			if (ch != expectedChar)
				throw new System.Exception(string.Format("unexpected char {0}", ch));
		}

		private void SkipSpaces(System.IO.StreamReader reader, ref int row, ref int col)
		{
			bool found = false;
			while (!found)
			{
				// Peek leaves the first non-space character in the stream for the next reader.
				int num1 = reader.Peek();
				if (num1 == -1)
					throw new System.IO.EndOfStreamException("SkipSpaces: unexpected end of stream while reading");

				char ch = (char)num1;
				if (char.IsWhiteSpace(ch))
					this.Read(reader, ref row, ref col);
				else
					found = true;
			}
		}

		private void SkipLine(System.IO.StreamReader reader, ref int row, ref int col)
		{
			bool found = false;
			while (!found)
			{
				int num1 = this.Read(reader, ref row, ref col);

				// end of stream?
				if (num1 == -1) throw new System.IO.EndOfStreamException("readtoken: unexpected end of stream while reading");

				// 10 is '\n'; Read has already turned "\r\n" and a lone '\r' into it.
				if (num1 == 10)
					found = true;
			}
		}

		/// <summary>
		/// le keyword terminano sempre con :\n
		/// </summary>
		private string ReadKeyword(System.IO.StreamReader reader, ref int row, ref int col)
		{
			return ReadToken(reader, ref row, ref col, '"', skipSpaces: false, out char stopChar, ':', '\n');
		}

		private string ReadString(System.IO.StreamReader reader, ref int row, ref int col)
		{
			SkipSpaces(reader, ref row, ref col);
			return ReadToken(reader, ref row, ref col, '"', skipSpaces: false, out char stopChar, ',', ' ', '\n');
		}

		/// <summary>
		/// Legge parole separate  da \n, lo spazio in testa viene saltato
		/// [stringa] [EOL]
		/// [string]-&gt;[strchar]+
		/// [strchar]-&gt;[A-Za-z_$#.0-9*@]|[.]|[$]|[,]
		/// [EOL]-&gt;[\n]
		/// 
		/// qualsiasi stringa viene letta fino a quando si trova un carattere di terminazione
		/// 
		/// Supplementary:: Nel caso sia specificato un carattere di inizio/fine stringa
		/// Read tutti i caratteri fino a trovare un singolo carattere di terminazione di stringa
		/// es: "asdffddd""aasdfg" asdffddd"aasdfg viene estrato tutto fin quando viene trovata una
		/// corrispondenza dei delimitatori, quindi si interrompe alla terza virgoletta, per poi riprendere
		/// nel caso si venga reinvocata una ReadToken, si fa sequenzialmente puntando al valore dopo lo stopChar
		/// </summary>
		/// <param name="reader">reader sul file</param>
		/// <param name="row">riga</param>
		/// <param name="col">colonna</param>
		/// <param name="stringDelimiter">delimitatore di inizio/fine stringa, viene saltato e aggiunto il testo contenuto tra i due
		/// se == 0 e` un valore non significativo e non viene considerato un delimitatore</param>
		/// <param name="skipSpaces">se true  salta gli spazi all'inizio della stringa e non li aggiunge alla stringa</param>
		/// <param name="terminations">Lista di caratteri di terminazione non valida la lista
		/// corrispondente ad un parametro stringa
		/// esempio tabIndex:20,\n  -&gt;Ans. 20</param>
		private string ReadToken(System.IO.StreamReader reader, ref int row, ref int col, char stringDelimiter, bool skipSpaces, out char foundTerminator, params char[] terminations)
		{
			StringBuilder buf = new StringBuilder();
			bool end = false;
			bool isStringDelimited = false;
			int charCount = 0;

			foundTerminator = '\0';
			while (!end)
			{
				// Inside quotes newlines are kept raw, so a quoted value can hold "\r\n"
				// unchanged.
				int num1 = this.Read(reader, ref row, ref col, normalizeNewLines: !isStringDelimited);

				if (num1 == -1)
					throw new System.IO.EndOfStreamException("readtoken: unexpected end of stream while reading");

				char ch = (char)num1;

				if ((stringDelimiter != 0) && (ch == stringDelimiter))
				{
					if (isStringDelimited == false)
						isStringDelimited = true;
					else
					{
						// A doubled delimiter inside quotes is an escaped quote: "a""b" reads as
						// a"b. A single one closes the quoted part.
						int nch = reader.Peek();
						if (nch == -1 || (stringDelimiter != (ushort)nch))
							isStringDelimited = false;
						else
						{
							this.Read(reader, ref row, ref col, normalizeNewLines: false);
							buf.Append(stringDelimiter);
						}
					}
					// Counting quotes makes "" return an empty string instead of null, which
					// separates an empty value from no value.
					charCount++;
					continue;
				}

				if ((!isStringDelimited) && IsTermination(ch, terminations))
				{
					foundTerminator = ch;
					end = true;
					continue;
				}

				if (isStringDelimited || char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '/')
				{
					buf.Append(ch);
					charCount++;
					continue;
				}
				else
				{
					charCount++;
					// Outside quotes only letters, digits, '_', '-' and '/' are accepted;
					// whitespace is skipped only when skipSpaces is set, and anything else throws.
					if (!skipSpaces || (skipSpaces && (!char.IsWhiteSpace(ch))))
						throw new System.Exception("readtoken: invalid char");
				}
			}

			// charCount serve a sapere quanti caratteri sono validi, consente di riconoscere il caso
			// nel quale la stringa sia terminata prima della riga
			if (charCount > 0)
				return buf.ToString();

			// null means the terminator came before any character, as with an empty list or a
			// blank line.
			return null;
		}

		private int Read(System.IO.StreamReader reader, ref int row, ref int col)
		{
			return Read(reader, ref row, ref col, normalizeNewLines: true);
		}

		/// <summary>
		/// lettura carattere per carattere contenente nei campi row e col il conto della posizione
		/// in caso di newLines presenti \n o\r\n vengono normalizzati sempre in \n
		/// </summary>
		/// <param name="normalizeNewLines">Specifica se fare la normalizzazione o meno</param>
		private int Read(System.IO.StreamReader reader, ref int row, ref int col, bool normalizeNewLines)
		{
			int ch = reader.Read();

			// gestione discrepanza enterendler
			if ((ch != -1) && normalizeNewLines && (ch == 13))
			{
				// A '\r' followed by '\n' is read as one newline; a lone '\r' still counts as a
				// newline.
				ch = reader.Peek();
				if (ch == 10)
					ch = reader.Read();
				else
					ch = 10;
			}

			if (ch == 10)
			{
				row++;
				col = 0;
			}
			else
				col++;

			return ch;

		}

		private bool IsTermination(char ch, char[] terminations)
		{
			foreach (char term in terminations)
			{
				if (ch == term)
					return true;
			}
			return false;
		}

		private int ReadInteger(System.IO.StreamReader reader, ref int row, ref int col)
		{
			StringBuilder buf = new StringBuilder();
			bool end = false;

			while (!end)
			{
				int num1 = this.Read(reader, ref row, ref col);

				if (num1 == -1)
					throw new System.IO.EndOfStreamException("readinteger: unexpected end of stream while reading");

				char ch = (char)num1;
				// Only digits are accepted, so signs are rejected; the value ends at '\n' or a
				// space, and that character is consumed.
				if (char.IsDigit(ch))
					buf.Append(ch);
				else
					if ((ch == '\n') || ch == ' ')
					end = true;
				else
					throw new System.Exception("readinteger: invalid char");
			}
			// No digits before the terminator leaves an empty buffer, and int.Parse then throws.
			return int.Parse(buf.ToString());
		}
	}
}
