/*
 * Subscriber-side reading of the subscription state. After the shared checks it stores the last
 * synced id whatever the protocol.
 */
using System.Data;
using LorleTec.Core.Utils;

namespace LorleTec.Sync.Common.Commands
{
    public class ReadSubscriberSyncSubCommand : ReadSyncSubCommand
    {
        public ReadSubscriberSyncSubCommand(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup) : base(session, transactionId, tableFilesGroup)
        {
            // empty
        }

        public ReadSubscriberSyncSubCommand(SyncSessionBase session, string transactionId, TableFile tableFile) : base(session, transactionId, tableFile)
        {
            // empty
        }

        protected override void LoadData(IDataReader dr)
        {
            // Data sync barriere
            base.LoadData(dr);

            // Salva la colonna del progressivo corrente nelle option di sessione
            if (!dr.IsDBNull(0))
            {
                // Runs after the base method, so a non-null id here replaces the 0 the base sets
                // when the copy has expired.
                session.PrecSyncDataId = dr.GetInt64(0);
            }
        }
    }
}
