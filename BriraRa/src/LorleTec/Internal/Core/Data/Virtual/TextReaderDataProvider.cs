/*
 * Exposes a text file as a read-only table: a header of keyword lines describes the schema, and
 * data records follow after the first blank line. The header is parsed lazily, on first access to
 * Schema or RowCount, by a character reader that tracks row and column for error messages. Row
 * data is read separately by a TextReaderEnumerator that opens its own stream on the same path for
 * each enumeration. Rows cannot be added, and any parse failure surfaces as a ParseException
 * carrying the path and position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using LorleTec.Core.Errors;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using Index = LorleTec.Internal.Core.Data.DatabaseSchema.Index;

namespace LorleTec.Internal.Core.Data.Virtual
{
    /// <summary>
    /// Dataprovider che legge un file di testo. Il file deve avere un formato simile a:
    /// 
    /// ver: 1
    /// name: "customers"
    /// rows: "3"
    /// columns: "CustomerID", "CompanyName", "ContactName"
    /// key: column "CustomerID"
    /// indexes: "CompanyName","ContactName"
    /// code: type "string", nullable false, length 5, scale 0
    /// description: type "memo", nullable false, length 0, scale 0
    /// inflation: type "int32", nullable true, length 16, scale 0, default "0"
    /// index1: column "CompanyName", order "asc"
    /// index2: column "ContactName", order "asc"
    /// 
    /// code, description, inflation: "BOO","Azienda di prova",0
    /// NULL
    /// NULL,,NULL
    /// 
    /// </summary>
    public class TextReaderDataProvider : DataProvider
    {
        /// <summary>
        /// Source file path, read once for the header and again by each enumerator that
        /// CreateEnumerator makes.
        /// </summary>
        private string path;
        /// <summary>
        /// Cached ParseSchema result; it stays null after a failed parse, so the next access parses
        /// again.
        /// </summary>
        private TableSchema schema;
        /// <summary>
        /// Count from the header's rows entry; -1 means unknown, either because the header has not
        /// been parsed or because it says n/a or has no rows line.
        /// </summary>
        private int rowCount;
        /// <summary>
        /// Set by Complete; it only changes which exception AddRow throws.
        /// </summary>
        private bool completed;

        public TextReaderDataProvider(string path)
        {
            this.path = path;
            this.rowCount = -1;
        }

        #region DataProvider Overrides

        public override TableSchema Schema
        {
            get
            {
                if (schema == null)
                {
                    schema = ParseSchema();
                }
                return schema;

            }
        }
        public override int RowCount
        {
            get
            {
                // Reading Schema forces the header parse that fills rowCount; without it the first
                // call would return -1.
                var tmp = Schema;
                return this.rowCount;
            }
        }
        public override void Complete()
        {
            this.completed = true;
        }
        public override bool Completed
        {
            get { return completed; }
        }
        public override void AddRow(Row row)
        {
            // No row is ever added: the call fails with InvalidOperationException after Complete
            // and with NotSupportedException otherwise.
            if (completed) { throw new InvalidOperationException("Impossibile chiamare AddRow una volta chiamato il metodo Completed"); }
            else { throw new NotSupportedException(); }
        }

        public override IEnumerator<Row> CreateEnumerator(RowCollection rowColl)
        {
            // A missing file gives an empty sequence instead of an error; an existing one gets a
            // fresh enumerator with its own stream, which skips the header lines itself.
            if (File.Exists(path))
            {
                return new TextReaderEnumerator(rowColl, path);
            }
            else
            {
                return Enumerable.Empty<Row>().GetEnumerator();
            }
        }

        public override void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the cached schema is released, since ParseSchema closes its stream and each
        /// enumerator disposes its own reader.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && schema != null)
            {
                schema.Dispose();
            }
        }

        #endregion

        #region Schema Parsing
        /// <summary>
        /// Reads header lines up to a blank line and dispatches on the word before the colon. The
        /// fixed keywords are tested first, so a column or index named ver, name, rows, columns,
        /// key or indexes is never reached through the name lookup. Definition lines for columns
        /// and indexes must come after the columns and indexes lines that declare those names.
        /// </summary>
        private TableSchema ParseSchema()
        {
            int row = 1;            // head vale 1 quando il file e' vuoto
            int col = 0;            // head vale 0 quando il file e' vuoto
            try
            {
                TableSchema s = new TableSchema();
                using (FileStream fs = File.Open(this.path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader reader = new StreamReader(fs))
                    {
                        for (; ; )
                        {
                            // An empty line gives null and ends the header; end of file throws
                            // instead, so a header that is not followed by a blank line fails.
                            string keyword = ReadKeyword(reader, ref row, ref col);
                            if (keyword == null) { break; }
                            switch (keyword)
                            {
                                case "ver":
                                    // For ver: 1 the colon is already consumed, SkipSpaces drops
                                    // the space, and ReadInteger reads 1 and consumes the newline.
                                    SkipSpaces(reader, ref row, ref col);
                                    s.Version = ReadInteger(reader, ref row, ref col);
                                    break;
                                case "name":
                                    s.Name = ReadToken(reader, ref row, ref col, '"', true, out var dummyChar, '\n', '\r');
                                    break;
                                case "rows":
                                    string content = ReadToken(reader, ref row, ref col, '"', true, out dummyChar, '\n', '\r');
                                    // Any text other than n/a goes to int.Parse, so a non-numeric
                                    // value fails the whole parse.
                                    if (content == "n/a") { this.rowCount = -1; }
                                    else { rowCount = int.Parse(content); }
                                    break;
                                case "columns":
                                    // Each name becomes a Column with Nullable false and no
                                    // storage type assigned; its attributes come from a later line
                                    // keyed by that name.
                                    foreach (string colName in ReadTokenList(reader, ref row, ref col))
                                    {
                                        s.Columns.Add(new Column(colName));
                                    }
                                    break;
                                case "key":
                                    // The key's columns are looked up in s.Columns, so the columns
                                    // line must come first.
                                    ParseIndexDefinition(s, s.PrimaryKey, reader, ref row, ref col);
                                    break;
                                case "indexes":
                                    foreach (string indexName in ReadTokenList(reader, ref row, ref col))
                                    {
                                        // Index idx1, idx2, idx3: il token sara' null per la virgola terminale prima di newline
                                        if (indexName != null) { s.Indexes.Add(new Index() { Name = indexName }); }
                                    }
                                    break;
                                default:
                                    Index indxDef = null;
                                    // Any other word is tried first as a column name and then as
                                    // an index name; if both lookups give null, the word is
                                    // rejected.
                                    Column colDef = s.Columns[keyword];
                                    if (colDef != null)
                                    {
                                        ParseColumnDefinition(colDef, reader, ref row, ref col);
                                    }
                                    else
                                    {
                                        indxDef = s.Indexes[keyword];
                                        if (indxDef != null)
                                        {
                                            ParseIndexDefinition(s, indxDef, reader, ref row, ref col);
                                        }
                                        else
                                        {
                                            throw new Exception(string.Format("parseschema: keyword, column name or index name '{0}' not valid", keyword));
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
                return s;
            }
            catch (Exception ex)
            {
                // Every failure, including end of file and format errors, is wrapped with the row
                // and column where reading stopped.
                throw new ParseException(string.Format("Error parsing file {0} at {1},{2}: {3}", this.path, row, col, ex.Message), ex);
            }
        }

        /// <summary>
        /// Reads word/value pairs until a newline has been consumed (row changes) or a terminator
        /// comes before any word. Each column word appends a new ascending IndexColumn, and an
        /// order word changes only the most recent one, so one line can list several columns.
        /// </summary>
        private void ParseIndexDefinition(TableSchema parsedSchema, Index index, StreamReader reader, ref int row, ref int col)
        {
            int origRow = row;
            char delimiter;
            IndexColumn indexColumn = null;
            while (origRow == row)
            {
                string token = ReadToken(reader, ref row, ref col, '"', true, out delimiter, '=', ' ', '\n');
                if (token == null) { break; }
                switch (token)
                {
                    case "column":
                        token = ReadString(reader, ref row, ref col);
                        Column column = parsedSchema.Columns[token];
                        if (column == null)
                        {
                            throw new Exception(string.Format("ParseIndexDefinition: column '{0}' not valid for index '{1}'", token, index.Name));
                        }
                        indexColumn = new IndexColumn(column);
                        index.Columns.Add(indexColumn);
                        break;
                    case "order":
                        // order is valid only after a column word in the same definition.
                        if (indexColumn == null)
                        {
                            throw new Exception(string.Format("ParseIndexDefinition: unexpected order found for index '{0}'", index.Name));
                        }
                        token = ReadString(reader, ref row, ref col);
                        if (string.Compare(token, "asc", true) == 0) { indexColumn.Order = Order.Asc; }
                        else if (string.Compare(token, "desc", true) == 0) { indexColumn.Order = Order.Desc; }
                        else
                        {
                            throw new Exception(string.Format("ParseIndexDefinition: invalid order '{0}' for index '{1}'", token, index.Name));
                        }
                        break;
                    default:
                        throw new Exception(string.Format("ParseIndexDefinition: invalid token '{0}' for index '{1}'", token, index.Name));
                }
            }
        }

        /// <summary>
        /// Applies attributes to one column until a consumed newline changes row. Example: for
        /// type="string",length=5 and a newline, type ends at '=', ReadString returns string and
        /// stops at the comma, length ends at '=', and ReadInteger reads 5 and consumes the
        /// newline.
        /// </summary>
        private void ParseColumnDefinition(Column column, StreamReader reader, ref int row, ref int col)
        {
            int origRow = row;
            while (origRow == row)
            {
                char delimiter;
                // A terminator before any character gives null, which reaches the default case and
                // throws.
                string token = ReadToken(reader, ref row, ref col, '"', true, out delimiter, '=', ' ', '\n');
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
                        // Accepts true or false in any case, or 1 or 0.
                        if (string.Compare(token, "true", true) == 0 || token == "1") { column.Nullable = true; }
                        else if (string.Compare(token, "false", true) == 0 || token == "0") { column.Nullable = false; }
                        else
                        {
                            throw new Exception(string.Format("Invalid token '{0}', expected true, false, 1, 0", token));
                        }
                        break;
                    case "length":
                        SkipSpaces(reader, ref row, ref col);
                        // ReadInteger accepts digits only, so negative values for length or scale
                        // are rejected.
                        column.Length = ReadInteger(reader, ref row, ref col);
                        break;
                    case "scale":
                        SkipSpaces(reader, ref row, ref col);
                        column.Scale = ReadInteger(reader, ref row, ref col);
                        break;
                    case "default":
                        SkipSpaces(reader, ref row, ref col);
                        // The default is kept as text; unquoted, it ends at a comma, space or
                        // newline.
                        column.Default = ReadString(reader, ref row, ref col);
                        break;
                    default:
                        throw new Exception(string.Format("invalid token {0}", token));
                }
            }
        }

        /// <summary>
        /// Collects comma-separated tokens until one ends at a newline. An empty slot becomes a
        /// null entry, so a, b, followed by a newline gives a, b and null.
        /// </summary>
        private IEnumerable<string> ReadTokenList(StreamReader reader, ref int row, ref int col)
        {
            List<string> tokens = new List<string>();
            char terminator = (char)0;
            while (terminator != '\n')
            {
                tokens.Add(ReadToken(reader, ref row, ref col, '"', true, out terminator, ',', '\n'));
            }
            return tokens;
        }

        /// <summary>
        /// Consumes one newline-normalized character and throws unless it matches.
        /// </summary>
        private void ExpectChar(StreamReader reader, ref int row, ref int col, char expectedChar)
        {
            char ch = (char)Read(reader, ref row, ref col);
            if (ch != expectedChar)
            {
                throw new Exception(string.Format("unexpected char {0}", ch));
            }
        }

        /// <summary>
        /// Consumes whitespace, newlines included, and leaves the next character unread; end of
        /// file throws. Crossing a newline here advances row, which also ends the definition loops
        /// that watch row.
        /// </summary>
        private void SkipSpaces(StreamReader reader, ref int row, ref int col)
        {
            bool done = false;
            while (!done)
            {
                int ch = reader.Peek();
                if (ch == -1)
                {
                    throw new EndOfStreamException("SkipSpaces: unexpected end of stream while reading");
                }
                else if (char.IsWhiteSpace((char)ch))
                {
                    Read(reader, ref row, ref col);
                }
                else
                {
                    done = true;
                }
            }
        }

        /// <summary>
        /// Consumes characters through the next newline; end of file before one throws.
        /// </summary>
        private void SkipLine(StreamReader reader, ref int row, ref int col)
        {
            bool done = false;
            while (!done)
            {
                int ch = Read(reader, ref row, ref col);
                if (ch == -1)
                {
                    throw new EndOfStreamException("readtoken: unexpected end of stream while reading");
                }

                if (ch == '\n') { done = true; }
            }
        }

        /// <summary>
        /// skipSpaces is false, so a space before the colon throws, while a line holding only a
        /// newline returns null.
        /// </summary>
        private string ReadKeyword(StreamReader reader, ref int row, ref int col)
        {
            return ReadToken(reader, ref row, ref col, '"', false, out char dummy, ':', '\n');
        }

        /// <summary>
        /// Unquoted values may hold only letters, digits, underscore, hyphen and slash; anything
        /// else must be quoted.
        /// </summary>
        private string ReadString(StreamReader reader, ref int row, ref int col)
        {
            SkipSpaces(reader, ref row, ref col);
            return ReadToken(reader, ref row, ref col, '"', false, out var dummy, ',', ' ', '\n');
        }

        /// <summary>
        /// Reads until one of the terminations appears outside quotes, consumes it and reports it
        /// through foundTerminator. The result is null only if nothing at all came before the
        /// terminator.
        /// </summary>
        private string ReadToken(StreamReader reader, ref int row, ref int col, char stringDelimiter, bool skipSpaces, out char foundTerminator, params char[] terminations)
        {
            StringBuilder tokenBuilder = new StringBuilder();
            bool done = false;
            bool inString = false;
            int tokenLength = 0;
            foundTerminator = (char)0;
            while (!done)
            {
                // Inside quotes newlines are not normalized, so a CR within a quoted value is kept
                // as it is.
                int intch = Read(reader, ref row, ref col, !inString);
                if (intch == -1)
                {
                    // End of file in mid-token or inside an open quote always throws.
                    throw new EndOfStreamException("readtoken: unexpected end of stream while reading");
                }

                char ch = (char)intch;
                if (stringDelimiter != 0 && ch == stringDelimiter)
                {
                    if (!inString)
                    {
                        inString = true;
                    }
                    else
                    {
                        // "Hello""there" -> Hello"there
                        // "Hello" -> Hello
                        // The quote is skipped
                        int nextCh = reader.Peek();
                        if (nextCh == -1 || stringDelimiter != (char)nextCh)
                        {
                            inString = false;
                        }
                        else
                        {
                            Read(reader, ref row, ref col, false);
                            tokenBuilder.Append(stringDelimiter);
                        }
                    }
                    // Quotes count toward tokenLength without being appended, so "" returns an
                    // empty string rather than null.
                    tokenLength++;
                }
                else if (!inString && IsTermination(ch, terminations))
                {
                    foundTerminator = ch;
                    done = true;
                }
                else if (inString || char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '/') // '/'  Serve per le date la memo puo' contenere "." (punti)
                {
                    tokenBuilder.Append(ch);
                    tokenLength++;
                }
                else
                {
                    tokenLength++;
                    // Whitespace is dropped only in skipSpaces mode, though it still makes the
                    // result non-null; any other character outside the allowed set throws.
                    if (!skipSpaces || (skipSpaces && !char.IsWhiteSpace(ch)))
                    {
                        throw new Exception("readtoken: invalid char");
                    }
                }
            }
            //Se non c'e' niente ritorno null
            if (tokenLength != 0) { return tokenBuilder.ToString(); }
            else { return null; } // tipicamente il caso "columns: col1, col2,\n"
        }

        private int Read(StreamReader reader, ref int row, ref int col)
        {
            return Read(reader, ref row, ref col, true);
        }

        /// <summary>
        /// Keeps row and col current: a newline advances row and resets col to 0, and anything else
        /// advances col. When normalizing, CRLF is consumed as one newline, and a lone CR is
        /// returned as a newline while the next character stays unread.
        /// </summary>
        private int Read(StreamReader reader, ref int row, ref int col, bool normalizeNewLines)
        {
            int ch;
            ch = reader.Read();
            if (ch != -1)
                if (normalizeNewLines && ch == '\r')
                {
                    ch = reader.Peek();
                    if (ch == '\n') ch = reader.Read();
                    else ch = '\n';
                }
            if (ch == '\n')
            {
                row++;
                col = 0;
            }
            else
            {
                col++;
            }
            return ch;
        }

        private bool IsTermination(char ch, char[] terminations)
        {
            foreach (char termination in terminations)
            {
                if (ch == termination)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads digits up to a space or a newline, which is consumed. An immediate terminator
        /// leaves the text empty, so int.Parse throws, and a sign or any other character throws as
        /// well.
        /// </summary>
        private int ReadInteger(StreamReader reader, ref int row, ref int col)
        {
            StringBuilder tokenBuilder = new StringBuilder();
            bool done = false;
            while (!done)
            {
                int intch = Read(reader, ref row, ref col);
                if (intch == -1)
                {
                    throw new EndOfStreamException("readinteger: unexpected end of stream while reading");
                }

                char ch = (char)intch;
                if (char.IsDigit(ch))
                {
                    tokenBuilder.Append(ch);
                }
                else if (ch == '\n' || ch == ' ')
                {
                    done = true;
                }
                else
                {
                    throw new Exception("readinteger: invalid char");
                }
            }
            return int.Parse(tokenBuilder.ToString());
        }
        #endregion
    }
}
