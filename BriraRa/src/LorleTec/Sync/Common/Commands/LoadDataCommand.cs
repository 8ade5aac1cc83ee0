/*
 * Attaches the received data files to each data select of a table file. For each select the file
 * "{table}.{select}.data" must exist under the incoming temp folder for this transaction; it
 * becomes that select's row source through a text reader provider. The received-record statistic
 * is then set from the loaded row count.
 */
using System;
using System.Data;
using System.IO;
using System.Diagnostics;
using LorleTec.Internal.Core.Data.Virtual;
using DataTable = LorleTec.Internal.Core.Data.Virtual.DataTable;

namespace LorleTec.Sync.Common.Commands
{
    public class LoadDataCommand : SyncCommandBase
    {
        public LoadDataCommand(SyncSessionBase session, string transactionId, TableFile tableFile)
            : base(session, transactionId, tableFile)
        {
        }

        protected override bool ExecuteCommand()
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                string basePath = Path.Combine(session.SessionTmpPathIn, this.transactionId);
                foreach (var dataSelect in this.tableFile.DataHolder.DataSelects.Values)
                {
                    string filePath = string.Format("{0}.{1}.data", this.tableFile.Name, dataSelect.Name);
                    filePath = Path.Combine(basePath, filePath);
                    if (!File.Exists(filePath))
                    {
                        // A single missing select file stops the whole table, and the error is
                        // rethrown wrapped in SyncCommandException.
                        throw new FileNotFoundException(string.Format("File '{0}' non trovato (tabella:{1} dataselect:{2})", filePath, this.tableFile.Name, dataSelect.Name));
                    }

                    // The provider reads rows from the file and does not load them into memory
                    // here.
                    dataSelect.DataTable = new DataTable(new TextReaderDataProvider(filePath));
                }

                // Aggiorna statistiche
                this.tableFile.TableStatistics.RecordReceived = this.tableFile.DataHolder.RowsCount;
                sw.Stop();
                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }
    }
}
