/*
 * Extracts the rows to send for one table file, running one SQL select per data select and
 * filtering the rows by partition status. On an initial sync each select's rows are streamed to a
 * "{table}.{select}.data" file under the outgoing temp folder for this transaction, and that file
 * then becomes the table's row source. Otherwise the rows are held in memory tables built before
 * any query runs. LoadRows decides, from each row's SyncOper and partition status, whether the row
 * is kept and whether its operation is rewritten. The command reports whether any data is left to
 * sync.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using DataTable = LorleTec.Internal.Core.Data.Virtual.DataTable;

namespace LorleTec.Sync.Common.Commands
{
    public class ExtractDataCommand : SyncCommandBase
    {
        /// <summary>
        /// Set once in the constructor; when true each final SQL text is sent to the session's
        /// diagnostic output before it runs.
        /// </summary>
        private bool debugPrintSql;

        public ExtractDataCommand(SyncSessionBase session, string transactionId, TableFile tableFile) : base(session, transactionId, tableFile)
        {
            // Impostazione variabili
            string logja = session.GetOptionValue(this, "debug.extract.log-sql", "0");
            // Any non-empty value other than "0" turns logging on: "1" or "yes" enable it, while
            // "0" or an empty value leave it off.
            debugPrintSql = (logja != "0" && !string.IsNullOrEmpty(logja));
        }

        protected override bool ExecuteCommand()
        {
            // Base Path
            string basePath = Path.Combine(session.SessionTmpPathOut, this.transactionId);

            // Estrazione colonne di filtro
            IDictionary<string, DataSelect> dataSelects = this.tableFile.DataHolder.DataSelects;
            // Filter columns are gathered for every select first, so the second loop can look them
            // up by select name when building both the SQL and the init file schema.
            var filtersColumnsSelect = new Dictionary<string, DataColumns>(dataSelects.Values.Count);
            foreach (var dataSelect in dataSelects.Values)
            {
                // For a non-init sync the memory table is also created here. Its schema joins the
                // published columns with the system columns and the filter columns, in the same
                // way the init path builds its file cursor schema.
                DataColumns filtersColumns = tableFile.FiltersColumns(dataSelect.Name);
                filtersColumnsSelect.Add(dataSelect.Name, filtersColumns);

                // Crea contenitore dati x sync inizializzazione
                if (!session.IsInit)
                    dataSelect.DataTable = new DataTable(new MemoryDataProvider(dataSelect.PublishedColumns.ToTableSchema(SystemColumns.GetInstance().Columns.Values.ToArray(), filtersColumns.Columns.Values.ToArray())));
            }

            // Esecuzione select di estrazione righe
            foreach (var dataSelect in dataSelects.Values)
            {
                // Declared outside the try so the catch can put the SQL built so far into its
                // error message.
                string selectSql = "";
                try
                {
                    // Sql command
                    selectSql = (session.IsInit ? dataSelect.SelectInitString(filtersColumnsSelect[dataSelect.Name]) : dataSelect.SelectString(filtersColumnsSelect[dataSelect.Name]));
                    // Tags are replaced in a fixed order (filter, then function, then custom),
                    // each step working on the text the previous step returned.
                    selectSql = dataSelect.ReplaceSelectFilterTags(selectSql, session);
                    selectSql = dataSelect.ReplaceSelectFunctionTags(selectSql, session);
                    selectSql = dataSelect.ReplaceSelectCustomTags(selectSql, session);

                    if (debugPrintSql)
                    {
                        // The SQL is logged after all tag replacement and before GetSqlValue, so
                        // it shows the text handed to that call.
                        session.DiagnosticMessage(this, string.Format("ExtractData {0} LOG SQL: '{1}'", dataSelect.Name, selectSql));
                    }

                    using (DbCommand cmd = session.CreateCommand(session.GetSqlValue(this, dataSelect, selectSql)))
                    {
                        using (DbDataReader reader = cmd.ExecuteReader())
                        {
                            // Inizializzazione sync
                            if (session.IsInit)
                            {
                                // The same "{table}.{select}.data" name is the one LoadDataCommand
                                // and PurgeDuplicateDataCommand use for a select.
                                string dataFilePath = Path.Combine(basePath, string.Format("{0}.{1}.data", this.tableFile.Name, dataSelect.Name));
                                using (StreamWriter dataWriter = new StreamWriter(File.Open(dataFilePath, FileMode.Create)))
                                {
                                    // The cursor provider sends loaded rows to dataWriter, so init
                                    // data is not kept in memory.
                                    CursorDataProvider cursor = new CursorDataProvider(dataSelect.PublishedColumns.ToTableSchema(SystemColumns.GetInstance().Columns.Values.ToArray(),
                                        filtersColumnsSelect[dataSelect.Name].Columns.Values.ToArray()), dataWriter);
                                    dataSelect.DataTable = new DataTable(cursor);
                                    this.LoadRows(reader, dataSelect);
                                    // The writer is flushed before the cursor is completed so that
                                    // all row text has reached the file.
                                    dataWriter.Flush();
                                    cursor.Complete();
                                }
                                // Set after the using block has closed the file, so the table now
                                // reads back the rows just written.
                                dataSelect.DataTable.DataProvider = new TextReaderDataProvider(dataFilePath);
                            }
                            else
                            {
                                // The memory table was created in the first loop, so LoadRows adds
                                // rows to it directly.
                                this.LoadRows(reader, dataSelect);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in building the SQL, querying or writing the file is wrapped
                    // with the select name and the SQL text.
                    throw new SyncCommandException(string.Format("DataSelect {0} errore {1} nell'esecuzione della query: '{2}'", dataSelect.Name, ex.Message, selectSql), ex);
                }
            }

            // Aggiorna statistiche
            this.tableFile.TableStatistics.RecordSended = tableFile.DataHolder.RowsCount;

            // Ritorna true se ci sono dati da sincronizzare
            return this.tableFile.DataHolder.HasData;
        }

        /// <summary>
        /// Reads every row from the reader, asks the table file for its partition status, and adds
        /// it to the select's table only when the pair of SyncOper and status allows it. SyncOper
        /// values not handled by the switch add nothing.
        /// </summary>
        private void LoadRows(IDataReader dr, DataSelect dataSelect)
        {
            while (dr.Read())
            {
                // Crea record da caricare
                Row row = dataSelect.DataTable.LoadRow(dr);

                // Controlla se il record si trova in archive
                var status = this.tableFile.GetPartitionDataStatus(dataSelect.Name, row, session);

                // Controlla se azione di insert
                switch ((ReconcileDataOperation)row.Field<byte>("SyncOper"))
                {
                    // Inserts are kept only when the record is in the current partition or
                    // partitions do not apply, so an insert seen as in the previous partition is
                    // dropped.
                    case ReconcileDataOperation.Init:
                    case ReconcileDataOperation.Insert:
                        {
                            if (status == TableFile.FilterPartitionDataResult.InCurrent || status == TableFile.FilterPartitionDataResult.NotApplicable)
                            {
                                dataSelect.DataTable.Rows.Add(row);
                            }
                            break;
                        }
                    // An update is kept as is when partitions do not apply, and rewritten when the
                    // record has moved into or out of the current partition. Any other status
                    // drops the row.
                    case ReconcileDataOperation.Update:
                        {
                            if (status == TableFile.FilterPartitionDataResult.NotApplicable)
                            {
                                // Caso classico sincronizzazione dati
                                dataSelect.DataTable.Rows.Add(row);
                            }
                            else if (status == TableFile.FilterPartitionDataResult.InCurrent)
                            {
                                // Bisogna inserire il record
                                row.SetField("SyncOper", (byte)ReconcileDataOperation.Insert);
                                // The row now reaches the receiver as an insert, so it carries no
                                // earlier version number.
                                row.SetField("SyncPrecVerRec", DBNull.Value);
                                dataSelect.DataTable.Rows.Add(row);

                                // Aggiorna relazioni di parent - Ricorsione inversa
                                this.tableFile.AddReleatedPartitionData(dataSelect.Name, row, session);
                            }
                            else if (status == TableFile.FilterPartitionDataResult.InPrevious)
                            {
                                // Bisogna cancellare il record
                                row.SetField("SyncOper", (byte)ReconcileDataOperation.Delete);
                                // The row now reaches the receiver as a delete, so it carries no
                                // new version number.
                                row.SetField("SyncVerRec", DBNull.Value);
                                dataSelect.DataTable.Rows.Add(row);

                                // Aggiorna relazioni di parent - Ricorsione inversa
                                this.tableFile.AddReleatedPartitionData(dataSelect.Name, row, session);
                            }
                            break;
                        }
                    case ReconcileDataOperation.Delete:
                        {
                            // A delete is kept only for a record that was in the previous
                            // partition, or when partitions do not apply.
                            if (status == TableFile.FilterPartitionDataResult.InPrevious || status == TableFile.FilterPartitionDataResult.NotApplicable)
                            {
                                dataSelect.DataTable.Rows.Add(row);
                            }
                            break;
                        }
                }
            }
        }
    }
}
