/*
 * Applies a received document file on the subscriber by giving ReconcileDocs a callback that
 * reconciles each batch of rows it groups as one transaction. ReconcileData turns any failure into
 * a SyncCommandException that keeps the original message. ElabTransact decodes each row's
 * operation and versions and builds a context from the row's table selection. It then reconciles
 * the row and counts the rows that needed conflict resolution.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.Common.Commands;

namespace LorleTec.Sync.One.Commands
{
    /// <summary>
    /// Subscriber counterpart of ReconcileDocsPublisherCommand: applies the received documents one
    /// document at a time (header, lines, details), with the subscriber's rule that the incoming data wins.
    /// </summary>
    public class ReconcileDocsSubscriberCommand : ReconcileDataSubscriberCommand
    {
        public ReconcileDocsSubscriberCommand(SyncSessionBase session, string transactionId, TableFile tableFile)
            : base(session, transactionId, tableFile)
        {
        }

        protected override bool ReconcileData()
        {
            try
            {
                var reconcileDocs = new ReconcileDocs(tableFile);
                // The session's init flag is passed on with the callback; the result is the
                // command's outcome.
                return reconcileDocs.ReconcileWithTransact(ElabTransact, session.IsInit);
            }
            catch (SyncCommandException)
            {
                // Already a sync error, so it is rethrown as it is rather than wrapped a second
                // time.
                throw;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        private void ElabTransact(List<ReconcileDocs.DataRowIndex> transactRows)
        {
            foreach (ReconcileDocs.DataRowIndex dataRowIndex in transactRows)
            {
                // Reset for each row so that the check after ReconcileRow sees only this row's
                // attempts.
                resolveAttempt = 0;

                var row = dataRowIndex.Row;
                // The operation is stored as a byte and cast to ReconcileDataOperation below.
                var oper = row.Field<byte>("SyncOper");
                GetRowVersions(row, oper, out Guid guid, out long? verRec, out long? precVerRec);

                var dataSelect = tableFile.DataHolder.DataSelects[dataRowIndex.TableName];
                var context = new ReconcileRowContext(dataSelect, dataRowIndex.Columns, row, guid, precVerRec, verRec);
                ReconcileRow((ReconcileDataOperation)oper, context);

                // A row counts as conflicted once, however many resolution attempts it took.
                if (resolveAttempt != 0)
                    tableFile.TableStatistics.RecordConficted++;
            }
        }
    }
}
