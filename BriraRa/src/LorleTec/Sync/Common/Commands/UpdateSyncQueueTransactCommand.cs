/*
 * Marks this device's pending SyncQueue rows as processed by stamping Transact with the database
 * server's current time. Rows are matched by DbUidIns equal to "Mobile-" plus the session's
 * DataPartId. Only rows whose Transact is still null are touched, so running the command again
 * leaves already-stamped rows unchanged.
 */
using System;
using LorleTec.Core;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// Aggiorno i record processati della tabella SyncQueue al fine di non prenderli piu'
    /// </summary>
    public class UpdateSyncQueueTransactCommand : SyncCommandBase
    {
        public UpdateSyncQueueTransactCommand(SyncSessionBase session, string transactionId) : base(session, transactionId)
        {
        }

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                // aggiorno i record processati
                var sql = $"UPDATE SyncQueue SET Transact = getdate() WHERE DbUidIns = {Conversions.ToSql("Mobile-" + session.DataPartId)} AND Transact is null";

                using (var cmd = session.CreateCommand(sql))
                {
                    // The affected-row count is ignored; having no pending rows still counts as
                    // success.
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        #endregion
    }
}
