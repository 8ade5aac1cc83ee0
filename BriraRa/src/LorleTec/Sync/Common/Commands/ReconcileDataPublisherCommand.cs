/*
 * Resolves row conflicts on the publisher side during data reconciliation. The conflict is first
 * offered to the table file if it implements IReconcileData; otherwise strict default rules apply.
 * A failed insert is an error, and so is an update or delete whose Guid is still present. An
 * update whose Guid is missing is recovered by logging a forced insert and inserting the row. A
 * delete whose row is already gone passes without error.
 */
using System;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// Comando di sync eseguito dall'applicazione per pubblicare i dati scaricati come backup  dal diskdevice
    /// </summary>
    public class ReconcileDataPublisherCommand : ReconcileDataCommand
    {
        public ReconcileDataPublisherCommand(SyncSessionBase session, string transactionId, TableFile tableFile) :
            base(session, transactionId, tableFile)
        {
        }

        protected override void ResolveRowConflict(ReconcileDataOperation operation, ReconcileRowContext context, Exception innerException)
        {
            // When the table-specific handler returns true it has dealt with the conflict, and the
            // default rules below are skipped.
            if (tableFile is IReconcileData specificFile && specificFile.ResolveRowConflict(operation, context, innerException))
            {
                return;
            }

            switch (operation)
            {
                case ReconcileDataOperation.Init:
                case ReconcileDataOperation.Insert:

                    throw new SyncReconcileDataException(100, "Insert failed", context.Row, innerException);

                case ReconcileDataOperation.Update:

                    // Without an inner exception, the Guid lookup decides: a row still present
                    // raises code 200, while an absent row is logged as code 1100 and inserted
                    // instead. With an inner exception, the error is reported with code 100 and
                    // the same "Insert failed" message used for inserts.
                    if (innerException == null)
                    {
                        if (ExistsRecordByGuid(context.DataSelect.Name, context.WhereGuid))
                        {
                            throw new SyncReconcileDataException(200, "Update failed", context.Row);
                        }
                        else
                        {
                            LogConflict(new SyncReconcileDataException(1100, "Insert forced", context.Row));
                            InsertRow(context);
                        }
                    }
                    else
                    {
                        throw new SyncReconcileDataException(100, "Insert failed", context.Row, innerException);
                    }

                    break;

                case ReconcileDataOperation.Delete:

                    // A delete conflict is an error only while the Guid is still found; if the row
                    // is already gone, the delete counts as done.
                    if (ExistsRecordByGuid(context.DataSelect.Name, context.WhereGuid))
                    {
                        throw new SyncReconcileDataException(200, "Delete failed", context.Row);
                    }

                    break;
            }
        }

    }
}
