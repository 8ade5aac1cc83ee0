/*
 * Publisher-side reading of the subscription state. After the shared checks it stores the last
 * synced id for protocol 0, and forces a full init when the table file or group says one is
 * required.
 */
using System.Data;
using LorleTec.Core.Utils;

namespace LorleTec.Sync.Common.Commands
{
    public class ReadPublisherSyncSubCommand : ReadSyncSubCommand
    {
        public ReadPublisherSyncSubCommand(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup) : base(session, transactionId, tableFilesGroup)
        {
            // empty
        }

        public ReadPublisherSyncSubCommand(SyncSessionBase session, string transactionId, TableFile tableFile) : base(session, transactionId, tableFile)
        {
            // empty
        }

        protected override void LoadData(IDataReader dr)
        {
            // Data sync barriere
            base.LoadData(dr);

            // Salva la colonna del progressivo corrente nelle option di sessione
            if (session.Proto == 0 && !dr.IsDBNull(0))
            {
                // Column 0 is UltSyncDataId from the left-joined state table, so it is null when
                // the table has no state row.
                session.PrecSyncDataId = dr.GetInt64(0);
            }

            if (!session.ForceInit)
            {
                // The group's check is used when the command was built for a group, and the table
                // file's check otherwise.
                if (tableFilesGroup == null ? this.tableFile.IsInitRequired(session, transactionId) : tableFilesGroup.IsInitRequired(session, transactionId))
                {
                    // Forcing init also clears the subscription and resets the starting id to 0.
                    session.Subscribed = false;
                    session.PrecSyncDataId = 0;
                    session.ForceInit = true;
                }
            }
        }
    }
}
