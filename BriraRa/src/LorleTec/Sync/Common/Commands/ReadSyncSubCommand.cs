/*
 * Reads the subscription row and its sync state for the session's publisher, subscriber and table,
 * and sets the subscription flags on the session. Subclasses extend LoadData to store the last
 * synced id.
 */
using System;
using System.Data;
using System.Linq;
using LorleTec.Core;
using LorleTec.Core.Utils;

namespace LorleTec.Sync.Common.Commands
{
    public abstract class ReadSyncSubCommand : SyncCommandBase
    {
        public ReadSyncSubCommand(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup) : base(session, transactionId, tableFilesGroup)
        {
            // empty
        }

        public ReadSyncSubCommand(SyncSessionBase session, string transactionId, TableFile tableFile) : base(session, transactionId, tableFile)
        {
            // empty
        }

        /// <summary>
        /// Does nothing when init is already forced. If no subscription row is found, Subscribed
        /// keeps its current value and LoadData is not called.
        /// </summary>
        protected override bool ExecuteCommand()
        {
            try
            {
                // Se ForceInit allora defaults
                if (!session.ForceInit)
                {
                    // A group uses its shared SyncSubTabella name, and a single table file uses
                    // its own name.
                    string sqlSyncTable = tableFilesGroup == null ? this.tableFile.Name : tableFilesGroup.SyncSubTabella;
                    // Column 0 is the last synced id, null when the left join finds no state row
                    // for the table, and column 1 is the subscription's expiry date.
                    string sqlCommand = string.Format("select ss.UltSyncDataId, s.DataScad from SysSyncSub s left join SysSyncSubState ss on s.PartId = ss.PartId and ss.Tabella = {2} where s.PubId = {0} and s.PartId = {1}",
                        Conversions.ToSql(session.Az), Conversions.ToSql(session.SubscriberPartId), Conversions.ToSql(sqlSyncTable));

                    using (var cmd = session.CreateCommand(sqlCommand))
                    {
                        using (var dr = cmd.ExecuteReader())
                        {
                            if (dr.Read())
                            {
                                // Only a found row marks the session as subscribed, and this
                                // happens before LoadData, which may clear it again.
                                session.Subscribed = true;
                                this.LoadData(dr);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Applies the expiry date and clears the subscription when the copy has expired or init is
        /// forced.
        /// </summary>
        protected virtual void LoadData(IDataReader dr)
        {
            // Data sync barriere
            if (!dr.IsDBNull(1))
            {
                // A null expiry leaves DataScadSync at whatever value the session already held.
                session.DataScadSync = dr.GetDateTime(1);
            }

            // Verifica scadenza della copia
            if (session.DataScadSync < session.DataSync || session.ForceInit)
            {
                session.Subscribed = false;
                session.PrecSyncDataId = 0;
            }
        }
    }
}
