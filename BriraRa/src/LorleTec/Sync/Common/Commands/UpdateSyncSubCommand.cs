/*
 * Registers or refreshes a subscriber's SysSyncSub row and its per-table SysSyncSubState progress
 * row for the current session. ExecuteCommand first probes whether SysSyncSub has the UserAgent
 * and DataPartId columns. It then uses IsSubscribed to choose between updating the existing
 * subscription and inserting both rows for a first access. On an existing subscription with
 * session.IsInit set, the progress row is reset to UltSyncDataId 0. Every failure surfaces as a
 * SyncCommandException, and session.Subscribed is set only after all statements succeed.
 */
using System;
using System.Data;
using System.Linq;
using LorleTec.Core;
using LorleTec.Core.Data;
using LorleTec.Core.Extensions;
using One.Core.Extensions;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// Comando di sync eseguito dall'applicazione client per sottoscrivere i dati
    /// </summary>
    public class UpdateSyncSubCommand : SyncCommandBase
    {
        /// <summary>
        /// Fixed at construction and read only on the existing-subscription path; a first insert
        /// always stores SqlDateMax as DataScad whatever the direction.
        /// </summary>
        SyncTransactionDirection direction;

        /// <summary>
        /// direction decides whether DataScad is refreshed: only To moves a past expiry to
        /// SqlDateMax.
        /// </summary>
        public UpdateSyncSubCommand(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup, SyncTransactionDirection direction) :
             base(session, transactionId, tableFilesGroup)
        {
            this.direction = direction;
        }

        public UpdateSyncSubCommand(SyncSessionBase session, string transactionId, TableFile tableFile, SyncTransactionDirection direction) :
             base(session, transactionId, tableFile)
        {
            this.direction = direction;
        }

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                // The group form subscribes under SyncSubTabella, and the single-file form under
                // the table name.
                var Tabella = tableFilesGroup == null ? tableFile.Name : tableFilesGroup.SyncSubTabella;

                string sql;
                // Stays false unless the SQL Server probe succeeds, so other providers and older
                // schemas get the narrower UPDATE and INSERT statements.
                bool colEsiste = false;

                #region Sync Client V2 backward compatibility v20
                // Only SQL Server is probed; other providers always take the path without the
                // UserAgent and DataPartId columns.
                if (session.SQLType == SyncSessionBase.SQLTypeEnum.SQLServer)
                {
                    try
                    {
                        // "top 0" returns no rows and only checks that the columns exist; an
                        // invalid-column error means the older schema.
                        using (var cmd = session.CreateCommand("select top 0 UserAgent, DataPartId from SysSyncSub"))
                        {
                            cmd.ExecuteNonQuery();
                        }

                        // Reached only when the probe ran without error, meaning both columns
                        // exist.
                        colEsiste = true;
                    }
                    catch (Exception ex)
                    {
                        // Any error other than a missing column is rethrown.
                        if (!session.IsInvalidColumnNameException(ex))
                        {
                            // A bare throw keeps the original stack trace; the outer catch still
                            // wraps it in SyncCommandException.
                            throw;
                        }
                    }
                }
                #endregion

                // The check matches on PartId alone, so a subscriber already registered for any
                // table takes this path. In that case its SysSyncSubState row for this Tabella is
                // touched only when session.IsInit; a missing state row is left for
                // UpdateSyncSubStateCommand to insert.
                if (IsSubscribed())
                {
                    // update forzato per successivi accessi

                    sql = "update SysSyncSub set DataMod = {0}, UidMod = {1}";

                    if (direction == SyncTransactionDirection.To)
                    {
                        // An expired subscription gets its expiry pushed to SqlDateMax, while one
                        // still in date keeps its own.
                        sql += " ,DataScad = case when DataScad < {4} then {2} else DataScad end";
                    }

                    if (colEsiste)
                    {
                        sql += " ,UserAgent = {5}, DataPartId = {6}";
                    }

                    sql += " where PartId = {3}";

                    // Placeholders map to {0} now, {1} SubscriberUid, {2} SqlDateMax as a date,
                    // {3} PartId, {4} today as a date, {5} UserAgent, {6} DataPartId; arguments
                    // whose placeholder was not appended are ignored by string.Format. Example: a
                    // DataScad of yesterday is below today's date literal, so it becomes
                    // SqlDateMax, while a DataScad of today at midnight is not below it and is
                    // kept.
                    sql = string.Format(sql, Conversions.ToSql(DateTime.Now), Conversions.ToSql((session.SubscriberUid)), 
                        Conversions.ToSqlDateOnly(SqlLiterals.SqlDateMax), Conversions.ToSql(session.SubscriberPartId),
                        Conversions.ToSqlDateOnly(DateTime.Now), Conversions.ToSql(session.UserAgent), Conversions.ToSql(session.DataPartId));

                    using (var cmd = session.CreateCommand(sql))
                    {
                        // The affected-row count is not checked; the filter uses PartId only, not
                        // PubId, so it updates every SysSyncSub row with this PartId.
                        cmd.ExecuteNonQuery();
                    }

                    // devo azzerare SysSyncSubState per inizio reinizio Sync

                    if (session.IsInit)
                    {
                        // UltSyncDataId is forced to 0 and UltDataSync to session.DataSync. If no
                        // state row exists for this PartId and Tabella, the update matches nothing
                        // and nothing is inserted here.
                        sql = string.Format("update SysSyncSubState set DataMod = {0}, UidMod = {1}, UltSyncDataId = {2}, UltDataSync = {3} " +
                        "where PartId = {4} and Tabella = {5}",
                        Conversions.ToSql(DateTime.Now), Conversions.ToSql((session.SubscriberUid)),
                        Conversions.ToSql(0), Conversions.ToSql(session.DataSync),
                        Conversions.ToSql(session.SubscriberPartId), Conversions.ToSql(Tabella));

                        using (var cmd = session.CreateCommand(sql))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                else
                {
                    // insert per primo accesso

                    using (var cmd = session.CreateCommand(string.Empty))
                    {
                        // Reuses the probe result, so the insert names UserAgent and DataPartId
                        // only where they were found to exist.
                        if (colEsiste)
                        {
                            cmd.CommandText = "insert into SysSyncSub (PubId, PartId, StaRec, DataIns, DataMod, UidIns, UidMod, DataScad, Guid, " +
                                "UserAgent, DataPartId) " +
                                "values (@PubId, @PartId, 0, @DataIns, @DataMod, @UidIns, @UidMod, @DataScad, @Guid, @UserAgent, @DataPartId)";

                            // PubId holds the session's Az value, sent as Int16.
                            cmd.AddParameter("@PubId", DbType.Int16).Value = session.Az;
                            cmd.AddParameter("@PartId", DbType.String).Value = session.SubscriberPartId;
                            cmd.AddParameter("@DataIns", DbType.DateTime).Value = DateTime.Now;
                            cmd.AddParameter("@DataMod", DbType.DateTime).Value = DateTime.Now;
                            cmd.AddParameter("@UidIns", DbType.String).Value = session.SubscriberUid;
                            cmd.AddParameter("@UidMod", DbType.String).Value = session.SubscriberUid;
                            // Date drops the time part, so a first subscription gets a date-only
                            // expiry like the ToSqlDateOnly value used on the update path.
                            cmd.AddParameter("@DataScad", DbType.DateTime).Value = SqlLiterals.SqlDateMax.Date;
                            cmd.AddParameter("@Guid", DbType.Guid).Value = Guid.NewGuid();
                            // A null UserAgent is stored as an empty string, while DataPartId is
                            // passed without that substitution.
                            cmd.AddParameter("@UserAgent", DbType.String).Value = session.UserAgent ?? "";
                            cmd.AddParameter("@DataPartId", DbType.String).Value = session.DataPartId;
                        }
                        else
                        {
                            cmd.CommandText = "insert into SysSyncSub (PubId, PartId, StaRec, DataIns, DataMod, UidIns, UidMod, DataScad, Guid) " +
                                "values (@PubId, @PartId, 0, @DataIns, @DataMod, @UidIns, @UidMod, @DataScad, @Guid)";

                            cmd.AddParameter("@PubId", DbType.Int16).Value = session.Az;
                            cmd.AddParameter("@PartId", DbType.String).Value = session.SubscriberPartId;
                            cmd.AddParameter("@DataIns", DbType.DateTime).Value = DateTime.Now;
                            cmd.AddParameter("@DataMod", DbType.DateTime).Value = DateTime.Now;
                            cmd.AddParameter("@UidIns", DbType.String).Value = session.SubscriberUid;
                            cmd.AddParameter("@UidMod", DbType.String).Value = session.SubscriberUid;
                            cmd.AddParameter("@DataScad", DbType.DateTime).Value = SqlLiterals.SqlDateMax.Date;
                            cmd.AddParameter("@Guid", DbType.Guid).Value = Guid.NewGuid();
                        }

                        // Executes whichever of the two INSERT texts was chosen above, with its
                        // matching parameter set.
                        cmd.ExecuteNonQuery();
                    }

                    // A first subscription also creates its progress row, starting at id 0.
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
                        cmd.AddParameter("@UltSyncDataId", DbType.Int64).Value = 0;
                        // The progress row starts from the session's sync date rather than the
                        // current time, the same value the IsInit reset writes.
                        cmd.AddParameter("@UltDataSync", DbType.DateTime).Value = session.DataSync;
                        cmd.AddParameter("@Guid", DbType.Guid).Value = Guid.NewGuid();
                        cmd.ExecuteNonQuery();
                    }
                }

                // Set only after every statement has succeeded; any failure propagates before this
                // line.
                session.Subscribed = true;

                // Success always returns true; failures never return false, they throw.
                return true;
            }
            catch (Exception ex)
            {
                // The message is copied and the original exception kept as inner, so callers see
                // one exception type for probe, update and insert failures alike.
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        #endregion

        /// <summary>
        /// ExecuteScalar returns null only when there is no row, because coalesce turns a null
        /// PartId into ''.
        /// </summary>
        bool IsSubscribed()
        {
            var sql = $"select coalesce(PartId, '') from SysSyncSub where PartId = {Conversions.ToSql(session.SubscriberPartId)}";

            using (var cmd = session.CreateCommand(sql))
            {
                // Any returned row counts as subscribed, including one whose PartId came back as
                // an empty string.
                return cmd.ExecuteScalar() != null;
            }
        }
    }
}
