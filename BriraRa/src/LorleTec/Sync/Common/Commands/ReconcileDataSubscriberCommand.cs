/*
 * Resolves row conflicts on the subscriber side by forcing incoming data into the local table
 * wherever a matching row can be found. After the IReconcileData hook on the table file, an insert
 * whose Guid or primary key already exists becomes an update on that key. An update becomes an
 * insert when the Guid is missing, or is retried by primary key when the update threw. A delete is
 * applied by Guid. Each forced action is logged through LogConflict with codes 1000, 1100 or 1200
 * before the row is written, and unrecoverable insert and update cases throw
 * SyncReconcileDataException with code 100.
 */
using System;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// Comando di sync eseguito dall'applicazione client per sottoscrivere i dati
    /// </summary>
    public class ReconcileDataSubscriberCommand : ReconcileDataCommand
    {
        public ReconcileDataSubscriberCommand(SyncSessionBase session, string transactionId, TableFile tableFile) :
            base(session, transactionId, tableFile)
        {
        }

        protected override void ResolveRowConflict(ReconcileDataOperation operation, ReconcileRowContext context, Exception innerException)
        {
            // The table-specific handler runs first; when it returns true, the default subscriber
            // rules are skipped.
            if (tableFile is IReconcileData specificFile && specificFile.ResolveRowConflict(operation, context, innerException))
            {
                return;
            }

            switch (operation)
            {
                case ReconcileDataOperation.Init:
                case ReconcileDataOperation.Insert:

                    // Guid is checked before primary key, so a row already known by identity is
                    // updated by Guid. The PK branch covers a local row with the same key whose
                    // Guid was not found.
                    if (ExistsRecordByGuid(context.DataSelect.Name, context.WhereGuid))
                    {
                        LogConflict(new SyncReconcileDataException(1000, "Insert forced for existent Guid", context.Row));
                        UpdateRow(context, WhereType.Guid);
                    }
                    else if (ExistsRecordByPK(context.DataSelect.Name, context.Row))
                    {
                        LogConflict(new SyncReconcileDataException(1000, "Insert forced for existent PK", context.Row));
                        UpdateRow(context, WhereType.PK);
                    }
                    else
                    {
                        // When neither Guid nor PK matches, the exception is thrown and ReconcileRow
                        // logs it as a conflict.
                        var ex = new SyncReconcileDataException(100, "Insert failed", context.Row);
                        throw ex;
                    }
                    break;

                case ReconcileDataOperation.Update:

                    // When no exception came with the conflict, a row found by Guid is overwritten
                    // by Guid and a missing one is inserted as new. Both paths are logged with
                    // code 1100.
                    if (innerException == null)
                    {
                        if (ExistsRecordByGuid(context.DataSelect.Name, context.WhereGuid))
                        {
                            LogConflict(new SyncReconcileDataException(1100, "Update forced for different VerRec", context.Row));
                            UpdateRow(context, WhereType.Guid);
                        }
                        else
                        {
                            LogConflict(new SyncReconcileDataException(1100, "Update forced", context.Row));
                            InsertRow(context);                            
                        }
                    }
                    else
                    {
                        // The update threw, so the row is retried by primary key; without a PK
                        // match the exception is raised and logged as a conflict.
                        if (ExistsRecordByPK(context.DataSelect.Name, context.Row))
                        {
                            LogConflict(new SyncReconcileDataException(1000, "Update forced for existent PK", context.Row));
                            UpdateRow(context, WhereType.PK);
                        }
                        else
                        {
                            var ex = new SyncReconcileDataException(100, "Update failed", context.Row);
                            throw ex;
                        }
                    }

                    break;

                case ReconcileDataOperation.Delete:

                    // A delete is applied by Guid when the row exists; when it does not, nothing
                    // is deleted and the method returns normally.
                    if (ExistsRecordByGuid(context.DataSelect.Name, context.WhereGuid))
                    {
                        LogConflict(new SyncReconcileDataException(1200, "Delete forced for different VerRec", context.Row));
                        DeleteRow(context, WhereType.Guid);
                    }
                    else
                    {                        
                        var ex = new SyncReconcileDataException(400, "Delete failed", context.Row);
                    }

                    break;
            }
        }

    }
}
