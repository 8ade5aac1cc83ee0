/*
 * Records how far a subscriber has synchronised a table by writing session.MaxSyncDataId and
 * session.DataSync into SysSyncSubState for the subscriber's PartId and table. The table name is
 * the group's SyncSubTabella when a TableFilesGroup was given, otherwise the table file's name.
 * The command first requires the subscriber to exist in SysSyncSub, then updates the state row and
 * inserts one when none matched. MaxSyncDataId is the kind of value ReadSyncMaxIDCommand stores on
 * the session.
 */
using System;
using System.Data;
using System.Linq;
using LorleTec.Core;
using LorleTec.Core.Extensions;
using One.Core.Extensions;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// Comando di sync eseguito dall'applicazione per notificare l'avvenuta elaborazione
    /// </summary>
    public class UpdateSyncSubStateCommand : SyncCommandBase
    {
        public UpdateSyncSubStateCommand(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup) :
            base(session, transactionId, tableFilesGroup)
        {
        }

        public UpdateSyncSubStateCommand(SyncSessionBase session, string transactionId, TableFile tableFile) :
            base(session, transactionId, tableFile)
        {
        }

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                // A non-null group takes precedence; otherwise tableFile must be set, as the
                // single-file constructor provides.
                var Tabella = tableFilesGroup == null ? tableFile.Name : tableFilesGroup.SyncSubTabella;

                if (!IsSubscribed())
                {
                    // Raised inside the try, this exception is caught below and wrapped again in a
                    // SyncCommandException with the same message.
                    throw new SyncCommandException($"Sottoscrizione non trovata per {session.SubscriberPartId} - {Tabella}");
                }

                string sql;
                int num = 0;

                sql = string.Format("update SysSyncSubState set DataMod = {0}, UidMod = {1}, UltSyncDataId = {2}, UltDataSync = {3} " +
                    "where PartId = {4} and Tabella = {5}",
                    Conversions.ToSql(DateTime.Now), Conversions.ToSql((session.SubscriberUid)),
                    Conversions.ToSql(session.MaxSyncDataId), Conversions.ToSql(session.DataSync),
                    Conversions.ToSql(session.SubscriberPartId), Conversions.ToSql(Tabella));

                using (var cmd = session.CreateCommand(sql))
                {
                    num = cmd.ExecuteNonQuery();
                }

                // No row updated means this PartId has no state for this table yet, so a first row
                // is inserted with the same values and a new Guid.
                if (num == 0)
                {
                    sql = "insert into SysSyncSubState (PartId, Tabella, StaRec, DataIns, DataMod, UidIns, UidMod, UltSyncDataId, UltDataSync, Guid) " +
                        "values (@PartId, @Tabella, 0, @DataIns, @DataMod, @UidIns, @UidMod, @UltSyncDataId, @UltDataSync, @Guid)";

                    using (var cmd = session.CreateCommand(sql))
                    {
                        cmd.AddParameter("@PartId", DbType.String).Value = session.SubscriberPartId;
                        cmd.AddParameter("@Tabella", DbType.String).Value = Tabella;
                        cmd.AddParameter("@DataIns", DbType.DateTime).Value = DateTime.Now;
                        cmd.AddParameter("@DataMod", DbType.DateTime).Value = DateTime.Now;
                        cmd.AddParameter("@UidIns", DbType.String).Value = session.SubscriberUid;
                        cmd.AddParameter("@UidMod", DbType.String).Value = session.SubscriberUid;
                        cmd.AddParameter("@UltSyncDataId", DbType.Int64).Value = session.MaxSyncDataId;
                        cmd.AddParameter("@UltDataSync", DbType.DateTime).Value = session.DataSync;
                        cmd.AddParameter("@Guid", DbType.Guid).Value = Guid.NewGuid();
                        cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        /// ExecuteScalar returns null when the query yields no rows, so any matching SysSyncSub row
        /// counts as subscribed. Coalesce returns a null PartId as an empty string instead of
        /// DBNull. The check uses PartId only, not the table.
        /// </summary>
        bool IsSubscribed()
        {
            var sql = $"select coalesce(PartId, '') from SysSyncSub where PartId = {Conversions.ToSql(session.SubscriberPartId)}";

            using (var cmd = session.CreateCommand(sql))
            {
                return cmd.ExecuteScalar() != null;
            }
        }
    }
}
