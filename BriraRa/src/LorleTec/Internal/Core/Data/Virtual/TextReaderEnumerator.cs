using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LorleTec.Core.Errors;
using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Internal.Core.Data.Virtual
{
    /// <summary>
    /// Streams the data records of the file, turning each one into a Row whose values are typed
    /// according to the schema of the row collection.
    /// </summary>
    internal class TextReaderEnumerator : IEnumerator<Row>, IDisposable
    {
        private StreamReader reader;
        private int rowCount;
        private Row currentRow;
        private RowCollection rowCollection;
        private long dataPosition;
        private bool disposed = false;

        public TextReaderEnumerator(RowCollection rowCollection, string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException(string.Format("File non trovato: {0}", path));

            StreamReader reader = new StreamReader(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read));
            Initialize(rowCollection, reader);
        }
        public TextReaderEnumerator(RowCollection rowCollection, StreamReader reader)
        {
            Initialize(rowCollection, reader);
        }
        private void Initialize(RowCollection rowCollection, StreamReader reader)
        {
            this.reader = reader;
            this.rowCollection = rowCollection;
            // Reset seeks back to this offset, discards the reader's buffer and skips the schema again.
            dataPosition = this.reader.BaseStream.Position;
            // Skippiamo la definizione dello schema
            while (!string.IsNullOrEmpty(this.reader.ReadLine()))
            {
            }
        }

        #region IEnumerator<Row> Members

        public bool MoveNext()
        {
            if (disposed)
                throw new ObjectDisposedException(typeof(TextReaderEnumerator).Name);

            // se ritorna false siamo alla fine del file
            string record;
            // A Row is still created and filled when the end of the file is reached, but false is
            // returned, so callers must not use Current after that.
            bool hasMoreData = ReadRecord(reader, out record);
            if (hasMoreData)
                rowCount++;

            currentRow = rowCollection.New();
            currentRow.SourceObject = record;

            // La riga va riempita leggendo le fieldname dall'header
            // Questo implica che dobbiamo anche parsare i dati del record
            TableSchema schema = currentRow.Table.Schema;
            int colIdx = 0;
            int startIndex = 0;
            // Values are taken in the enumeration order of the schema columns and stored at
            // increasing indexes.
            foreach (Column column in schema.Columns)
            {
                int charsRead = ReadColumnValue(record, out string textValue, startIndex);
                startIndex += charsRead;
                if (textValue == null) { currentRow.Values[colIdx] = null; }
                else { currentRow.Values[colIdx] = column.StorageType.Parse(textValue); }
                colIdx++;
            }

            return hasMoreData;
        }

        /// <summary>
        /// Reads one field starting at startIndex and returns how many characters it consumed. An
        /// unquoted empty field gives null, while "" gives an empty string. For the last field,
        /// which has no trailing comma, the remaining characters of the data are counted.
        /// </summary>
        private static int ReadColumnValue(string data, out string value, int startIndex)
        {
            bool inQuotes = false;
            StringBuilder sb = new StringBuilder();
            int charsRead = data.Length - startIndex;
            bool insideQuotes = false;
            int length = data.Length;
            for (int i = startIndex; i < length; i++)
            {
                char ch = data[i];
                // Inside quotes a doubled quote stands for one literal quote, for example "a""b"
                // gives a"b.
                if (inQuotes && ch == '"')
                {
                    int nextChar = data.Length > i + 1 ? data[i + 1] : 0;
                    if (nextChar == '"')
                    {
                        sb.Append(ch);
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else if (!inQuotes && ch == '"')
                {
                    inQuotes = true;
                    insideQuotes = true;
                }
                else if (!inQuotes && (ch == ',' || ch == '\n'))
                {
                    i++;
                    charsRead = i - startIndex;
                    break;
                }
                else if (!inQuotes && ch != '\r')
                {
                    sb.Append(ch);
                }
                else
                {
                    sb.Append(ch);
                }
            }

            if (sb.Length == 0 && !insideQuotes) { value = null; }
            else { value = sb.ToString(); }

            return charsRead;
        }


        public void Reset()
        {
            // Nota: il dispose, appena il controllo viene restituito al chiamante distrugge la posizione
            //       del thread di enumerazione, ricominciamo quindi da capo
            if (disposed)
                throw new ObjectDisposedException(typeof(TextReaderEnumerator).Name);

            rowCount = 0;
            this.reader.BaseStream.Seek(this.dataPosition, SeekOrigin.Begin);
            this.reader.BaseStream.Position = this.dataPosition;
            this.reader.DiscardBufferedData();
            while (!string.IsNullOrEmpty(this.reader.ReadLine()))
            {
            }
            this.currentRow = null;
        }

        public Row Current
        {
            get
            {
                if (disposed)
                    throw new ObjectDisposedException(typeof(TextReaderEnumerator).Name);
                return this.currentRow;
            }
        }
        #endregion

        #region IEnumerator Members

        object IEnumerator.Current
        {
            get
            {
                return this.Current;
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.currentRow = null;
                this.reader.Dispose();
            }
            disposed = true;
        }

        #endregion

        /// <summary>Legge un record, fino a newline o empty-line come terminazione</summary>
        /// <param name="reader">Lo stream da leggere</param>
        /// <param name="record">Il chunk letto</param>
        /// <returns>Ritorna true se il chunk e' stato letto, false se e' EOF</returns>
        /// <remarks>Personalizzando il terminatore e lo split si puo' fare un parser generico</remarks>
        private static bool ReadRecord(StreamReader reader, out string record)
        {
            bool done = false;
            bool inString = false;
            StringBuilder sb = new StringBuilder();
            bool recordRead = false;
            while (!done)
            {
                int chint = reader.Read();
                if (chint == -1)
                {
                    recordRead = sb.Length == 0;
                    done = true;
                    continue;
                }
                //Normalizziamo i newlines per supportare i files salvati in linux che hanno i newlines formati in un modo diverso, e supportare l'insercimento da riga di testo senza newline
                if (chint == '\r')
                {
                    chint = reader.Peek();
                    if (chint == '\n') { chint = reader.Read(); }
                    else { chint = '\n'; }
                }
                char ch = (char)chint;

                if (!inString && ch == '\n')
                {
                    done = true;
                    continue;
                }
                else
                {
                    sb.Append(ch);
                }

                if (ch == '"')
                {
                    // Quote state is toggled once per quote character, so a doubled quote leaves
                    // it unchanged for the purpose of finding where the record ends.
                    inString = !inString;
                }
            }
            record = sb.ToString();
            return !recordRead;
        }
    }
}
