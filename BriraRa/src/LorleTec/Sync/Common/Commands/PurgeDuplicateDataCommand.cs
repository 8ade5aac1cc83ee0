/*
 * Collapses the extracted rows of each data select to one row per record guid and writes the
 * result to the select's outgoing data file, using the same file name as the extraction step. Rows
 * are sorted by SyncGuidRec and then by SyncId. The last row of each guid group is written,
 * carrying the SyncPrecVerRec of the group's first row and an operation folded from the group's
 * sequence. The row count in each file header is then rewritten, and the rate of reduction is
 * logged. Initial syncs are skipped.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Diagnostics;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using DataTable = LorleTec.Internal.Core.Data.Virtual.DataTable;

namespace LorleTec.Sync.Common.Commands
{
    public class PurgeDuplicateDataCommand : SyncCommandBase
    {
        public PurgeDuplicateDataCommand(SyncSessionBase session, string transactionId, TableFile tableFile) : base(session, transactionId, tableFile)
        {
            // empty
        }

        protected override bool ExecuteCommand()
        {
            // Non serve per Init
            if (session.IsInit) return true;

            try
            {
                string basePath = Path.Combine(session.SessionTmpPathOut, this.transactionId);

                // Kept as double so the compression percentage below is computed without integer
                // division.
                double totalSource = this.tableFile.DataHolder.RowsCount;
                double totalDest = 0;

                Stopwatch sw = new Stopwatch();
                sw.Start();

                foreach (var ds in this.tableFile.DataHolder.DataSelects.Values)
                {
                    string dataFilePath = Path.Combine(basePath, string.Format("{0}.{1}.data", this.tableFile.Name, ds.Name));
                    // The running total before this select, so the header count covers only this
                    // select's rows.
                    double destBefore = totalDest;
                    using (var dataHandler = new StreamWriter(File.Open(dataFilePath, FileMode.Create)))
                    {
                        // The filtered output uses the source table's schema, and rows are
                        // streamed to the file as they are added.
                        var cursor = new CursorDataProvider(ds.DataTable.Schema, dataHandler);

                        // Crea il DataTable a cursore
                        DataTable filteredTable = new DataTable(cursor);

                        // prevRow, syncOper and syncPrecVerRec hold the state of the guid group
                        // being folded, and currentRow is still set after the loop for the final
                        // group.
                        Row prevRow = null;
                        Row currentRow = null;
                        long? syncPrecVerRec = null;
                        byte? syncOper = null;
                        byte? rowSyncOper = null;
                        // Sorting brings all rows of one record together, in SyncId order, so each
                        // group can be folded in one pass.
                        foreach (var row in ds.DataTable.Rows.OrderBy(r => r.Field<Guid>("SyncGuidRec")).ThenBy(r => r.Field<long>("SyncId")))
                        {
                            currentRow = row;
                            if (prevRow == null)
                            {
                                // The first group's earliest version comes from the very first
                                // row.
                                syncPrecVerRec = currentRow.Field<long?>("SyncPrecVerRec");
                            }

                            // Controlla se nuove modifiche a precedenti inserimenti
                            if (prevRow != null && currentRow.Field<Guid>("SyncGuidRec") != prevRow.Field<Guid>("SyncGuidRec"))
                            {
                                // salva record per saltare verifica delle righe multiple successive
                                prevRow.SetField<object>("SyncOper", syncOper.HasValue ? (object)syncOper.Value : DBNull.Value);
                                // The finished group is written as its last row, carrying the
                                // folded operation and the first row's earlier version number.
                                prevRow.SetField<object>("SyncPrecVerRec", syncPrecVerRec.HasValue ? (object)syncPrecVerRec.Value : DBNull.Value);
                                AddDataRowToExtractedData(ds, filteredTable, prevRow);

                                // Conta righe totali
                                totalDest++;

                                // Prepara la prossima sequenza di record GuidA
                                syncPrecVerRec = currentRow.Field<long?>("SyncPrecVerRec");
                                // The new group starts from its first row's values, so a new
                                // group's Update does not inherit the previous group's Insert.
                                syncOper = currentRow.Field<byte?>("SyncOper");
                            }

                            rowSyncOper = currentRow.Field<byte?>("SyncOper");
                            // A null SyncOper makes .Value throw, so every row must carry an
                            // operation.
                            switch ((ReconcileDataOperation)rowSyncOper.Value)
                            {
                                // Example: Insert (SyncId 1), Update (2), Update (3) folds to one
                                // row, SyncId 3, marked Insert with row 1's SyncPrecVerRec.
                                // Updates alone stay Update.
                                case ReconcileDataOperation.Update:
                                    {
                                        // Gestione update multipli solo se non preceduto da inserimenti (diversa guid di riga)
                                        if (prevRow != null && syncOper == (byte)ReconcileDataOperation.Insert)
                                            break;

                                        // Imposto cmd da update
                                        syncOper = (byte)ReconcileDataOperation.Update;
                                        break;
                                    }
                                case ReconcileDataOperation.Insert:
                                    {
                                        syncOper = (byte)ReconcileDataOperation.Insert;
                                        break;
                                    }
                                // A delete anywhere in the group overrides what came before, so
                                // Insert then Delete folds to Delete.
                                case ReconcileDataOperation.Delete:
                                    {
                                        syncOper = (byte)ReconcileDataOperation.Delete;
                                        break;
                                    }
                                default:
                                    {
                                        // Any other operation, including Init, stops the whole
                                        // command.
                                        throw new NotSupportedException(string.Format("Tipo operazione '{0}' non supportata per la riga {1}", rowSyncOper, currentRow.Field<long>("SyncId")));
                                    }
                            }

                            prevRow = currentRow;
                        }

                        // Writes the final group; with no rows currentRow is null and nothing is
                        // added, although the data file has still been created.
                        if (currentRow != null)
                        {
                            // salva record in corso
                            currentRow.SetField<object>("SyncOper", syncOper.HasValue ? (object)syncOper.Value : DBNull.Value);
                            currentRow.SetField<object>("SyncPrecVerRec", syncPrecVerRec.HasValue ? (object)syncPrecVerRec.Value : DBNull.Value);
                            AddDataRowToExtractedData(ds, filteredTable, currentRow);

                            // Conta righe totali
                            totalDest++;
                        }

                        // Completa cursore
                        dataHandler.Flush();
                        if (dataHandler.BaseStream.CanSeek)
                        {
                            // This rewrites the row count that follows "rows:" in the file header.
                            // The offset is that header layout's length in bytes of the writer's encoding.
                            string titleLine = string.Format("ver:1\nname:\"{0}\"\nrows:", ds.DataTable.Schema.Name);
                            int seekPos = dataHandler.Encoding.GetByteCount(titleLine);
                            // Only this select's row count goes into its file, not the total for
                            // the table.
                            string newRows = ((long)(totalDest - destBefore)).ToString();
                            dataHandler.BaseStream.Seek(seekPos, SeekOrigin.Begin);
                            dataHandler.Write(newRows.PadRight(10 - newRows.Length));
                        }
                    }
                }

                // Example: 200 source rows reduced to 50 give (1 - 50/200) * 100 = 75%; no source
                // rows give 0%.
                double percent = (totalSource == 0 ? 0 : (1 - (totalDest / totalSource)) * 100);
                sw.Stop();
                session.DiagnosticMessage(this, String.Format("[{0}] compression rate {3:00}% ({1} -> {2}) - elapsed {4}ms", this.tableFile.Name, totalSource, totalDest, percent, sw.ElapsedMilliseconds));

                // Aggiorna statistiche
                this.tableFile.TableStatistics.RecordSended = (int)totalDest;
                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Copies one folded row into the output table: the system columns by alias always, and the
        /// published columns by name without table only when the row is not a delete.
        /// </summary>
        private void AddDataRowToExtractedData(DataSelect dtSource, DataTable dtDest, Row dataRow)
        {
            string colName = null;
            try
            {
                Row r = dtDest.Rows.New();
                foreach (var c in SystemColumns.GetInstance().Columns.Values)
                {
                    // colName holds the name of the column being copied and is cleared after each
                    // copy, so only a failure during a copy is reported as a missing column.
                    colName = c.Alias;
                    r[colName] = dataRow[colName];
                    colName = null;
                }

                // Se di solo delete scompatto il record
                if (dataRow.Field<byte>("SyncOper") != (byte)ReconcileDataOperation.Delete)
                {
                    // Delete rows are written with system columns only, leaving the data columns
                    // unset.
                    foreach (var c in dtSource.PublishedColumns.Columns.Values)
                    {
                        colName = c.NameWithoutTable;
                        r[colName] = dataRow[colName];
                        colName = null;
                    }
                }

                colName = null;
                dtDest.Rows.Add(r);
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrEmpty(colName))
                {
                    throw new Exception(string.Format("Colonna non trovata '{0}.{1}'", dtDest.Schema.Name, colName), ex);
                }
                else
                {
                    // Failures outside a column copy are rethrown unchanged.
                    throw;
                }
            }
        }
    }
}
