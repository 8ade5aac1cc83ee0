using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorleTec.Sync.Common;
using LorleTec.Sync.Common.Commands;

namespace LorleTec.Sync.SQLite.Subscriber
{
    /// <summary>
    /// Runs the subscriber's side of a sync on its session: packs the local changes of a group for the upload
    /// (extract, purge, archive, compress, split, hash) and applies the downloaded files of a group or a table
    /// (check hash, join, uncompress, unarchive, load, reconcile), each in one database transaction.
    /// </summary>
    public class SyncSubscriber
    {
        protected readonly SyncSession session;

        public event EventHandler<TableProgressEventArgs> BeginTable;
        public event EventHandler<TableProgressEventArgs> ProgressTable;

        public SyncSubscriber(SyncSession session)
        {
            this.session = session;
        }

        #region send

        /// <summary>
        /// Prepares the folders and reads up to which change (MaxSyncDataId) the upload goes: the device's last one.
        /// </summary>
        public SyncTransaction PrepareSend(TableFilesGroup group)
        {
            var transaction = new SyncTransaction(SyncTransactionDirection.Send) { Group = group };
            Execute(new PrepareFolderOutCommand(session, transaction.Id));
            if (session.ExistsTable("SysSyncSub"))
                Execute(new ReadSubscriberSyncSubCommand(session, transaction.Id, group));
            // The subscription gives the last change received from the server; where the upload starts the server says.
            session.PrecSyncDataId = 0;
            Execute(new ReadSyncMaxIDCommand(session, transaction.Id, group));
            return transaction;
        }

        public void BeginSend(SyncTransaction transaction, TableFilesGroup group)
        {
            transaction.Group = group;
            group.SendPhaseChanged(session, transaction, TableFilesGroup.SendGroupPhase.Begin);
            session.BeginTransaction();
            group.SendPhaseChanged(session, transaction, TableFilesGroup.SendGroupPhase.PostBeginTransaction);
        }

        /// <summary>
        /// Writes the group's changes into the transaction's parts in SessionPathOut; SyncNoDataException when
        /// there is nothing to send.
        /// </summary>
        public void SendGroup(SyncTransaction transaction)
        {
            bool hasData = false;
            foreach (TableFile tableFile in transaction.Group.TableFilesByDependency)
            {
                OnBeginTable(tableFile.Name);
                Execute(tableFile.SendCommand(session, transaction.Id, TableFile.SendPhase.BeforeExtractData));
                if (!Execute(new ExtractDataCommand(session, transaction.Id, tableFile)))
                    continue;
                hasData = true;
                Execute(tableFile.SendCommand(session, transaction.Id, TableFile.SendPhase.AfterExtractData));
                Execute(tableFile.SendCommand(session, transaction.Id, TableFile.SendPhase.AfterGetDataToPublish));
                Execute(tableFile.SendCommand(session, transaction.Id, TableFile.SendPhase.SendToAnagraficheOne));
                Execute(new PurgeDuplicateDataCommand(session, transaction.Id, tableFile));
                Execute(new ArchiveDataCommand(session, transaction.Id, tableFile));
                Execute(tableFile.SendCommand(session, transaction.Id, TableFile.SendPhase.BeforePublish));
            }
            if (!hasData)
                throw new SyncNoDataException();
            Execute(new PublishArchiveCommand(session, transaction.Id));
        }

        #endregion

        #region receive

        public SyncTransaction PrepareReceive(TableFilesGroup group)
        {
            return PrepareReceive(new SyncTransaction(SyncTransactionDirection.Receive) { Group = group });
        }

        public SyncTransaction PrepareReceive(TableFile tableFile)
        {
            return PrepareReceive(new SyncTransaction(SyncTransactionDirection.Receive) { TableFile = tableFile });
        }

        /// <summary>
        /// Reads the last change received (PrecSyncDataId) and whether the device is subscribed; on a new
        /// database the system tables are not there yet and the device is not subscribed.
        /// </summary>
        SyncTransaction PrepareReceive(SyncTransaction transaction)
        {
            Execute(new PrepareFolderInCommand(session, transaction.Id));
            if (session.ExistsTable("SysSyncSub"))
            {
                if (transaction.Group != null)
                    Execute(new ReadSubscriberSyncSubCommand(session, transaction.Id, transaction.Group));
                else
                    Execute(new ReadSubscriberSyncSubCommand(session, transaction.Id, transaction.TableFile));
            }
            return transaction;
        }

        public void BeginReceive(SyncTransaction transaction, TableFilesGroup group)
        {
            transaction.Group = group;
            session.BeginTransaction();
        }

        public void BeginReceive(SyncTransaction transaction, TableFile tableFile)
        {
            transaction.TableFile = tableFile;
            session.BeginTransaction();
        }

        public void ReceiveGroup(SyncTransaction transaction)
        {
            Receive(transaction, transaction.Group.TableFilesByDependency);
            Execute(new UpdateSyncSubCommand(session, transaction.Id, transaction.Group, SyncTransactionDirection.Receive));
            Execute(new UpdateSyncSubStateCommand(session, transaction.Id, transaction.Group));
        }

        public void ReceiveTable(SyncTransaction transaction)
        {
            Receive(transaction, new[] { transaction.TableFile });
            Execute(new UpdateSyncSubCommand(session, transaction.Id, transaction.TableFile, SyncTransactionDirection.Receive));
            Execute(new UpdateSyncSubStateCommand(session, transaction.Id, transaction.TableFile));
        }

        /// <summary>
        /// Joins and unpacks the downloaded parts, then loads and reconciles each table that came with them.
        /// Tracking stays off while the tables are written (received rows are not changes of the device).
        /// </summary>
        void Receive(SyncTransaction transaction, IEnumerable<TableFile> tableFiles)
        {
            if (Directory.Exists(session.SessionPathIn) && Directory.GetFiles(session.SessionPathIn, "*_*.compress_??").Length > 0)
                Execute(new PrepareArchiveCommand(session, transaction.Id));
            foreach (TableFile tableFile in tableFiles)
            {
                OnBeginTable(tableFile.Name);
                if (!Execute(new UnArchiveDataCommand(session, transaction.Id, tableFile)))
                    continue;
                Execute(new SuspendTrackingCommand(session, transaction.Id));
                Execute(tableFile.ReceiveCommand(session, transaction.Id, TableFile.ReceivePhase.BeforeLoadData));
                Execute(new LoadDataCommand(session, transaction.Id, tableFile));
                Execute(tableFile.ReceiveCommand(session, transaction.Id, TableFile.ReceivePhase.ReceiveFromAnagraficheOne));
                using (var reconcile = ReconcileCommand(tableFile, transaction.Id))
                {
                    reconcile.Progress += (sender, e) => ProgressTable?.Invoke(this, new TableProgressEventArgs(tableFile.Name, e.Progress));
                    reconcile.Execute();
                }
                Execute(tableFile.ReceiveCommand(session, transaction.Id, TableFile.ReceivePhase.AfterReconcileData));
                Execute(new CleanUpTmpInDataCommand(session, transaction.Id, tableFile));
            }
        }

        /// <summary>
        /// The device applies what it receives with the subscriber's rules.
        /// </summary>
        protected virtual SyncCommandBase ReconcileCommand(TableFile tableFile, string transactionId)
        {
            return tableFile.ReconcileDataSubscriberCommand(session, transactionId);
        }

        #endregion

        #region end of a transaction

        public void Commit(SyncTransaction transaction)
        {
            if (transaction.Direction == SyncTransactionDirection.Send)
            {
                transaction.Group.SendPhaseChanged(session, transaction, TableFilesGroup.SendGroupPhase.PreCommitTransaction);
                session.CommitTransaction();
                transaction.Group.SendPhaseChanged(session, transaction, TableFilesGroup.SendGroupPhase.End);
            }
            else
            {
                if (session.ExistsTable("Opzioni"))
                    Execute(new ResumeTrackingCommand(session, transaction.Id));
                session.CommitTransaction();
            }
            CleanUp(transaction);
        }

        public void Rollback(SyncTransaction transaction)
        {
            if (transaction.Direction == SyncTransactionDirection.Send)
                transaction.Group?.SendPhaseChanged(session, transaction, TableFilesGroup.SendGroupPhase.PreRollbackTransaction);
            session.RollbackTransaction();
            CleanUp(transaction);
        }

        void CleanUp(SyncTransaction transaction)
        {
            if (transaction.Direction == SyncTransactionDirection.Send)
            {
                Execute(new CleanUpFolderOutCommand(session, transaction.Id));
                Execute(new CleanUpTmpOutCommand(session, transaction.Id));
            }
            else
            {
                Execute(new CleanUpFolderInCommand(session, transaction.Id));
                Execute(new CleanUpTmpInCommand(session, transaction.Id));
            }
        }

        #endregion

        #region schema and data

        public void CreateSchema(params TableFilesGroup[] groups)
        {
            foreach (TableFilesGroup group in groups)
                CreateSchema(group.TableFilesWithTransact.ToArray());
        }

        /// <summary>
        /// Creates the tables in one database transaction; its end closes the session's connection, so the
        /// next one reads the new schema (with the tables that others add, such as the system tables).
        /// </summary>
        public void CreateSchema(params TableFile[] tableFiles)
        {
            InTransaction(() =>
            {
                foreach (TableFile tableFile in tableFiles)
                    Execute(new CreateSchemaCommand(session, tableFile));
            });
        }

        void InTransaction(Action action)
        {
            session.BeginTransaction();
            try
            {
                action();
                session.CommitTransaction();
            }
            catch
            {
                session.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Empties the named tables; a table that is not there has nothing to empty.
        /// </summary>
        public void DeleteAllData(params string[] tableNames)
        {
            InTransaction(() =>
            {
                foreach (string tableName in tableNames)
                {
                    if (!session.ExistsTable(tableName))
                        continue;
                    using (var cmd = session.CreateCommand("DELETE FROM " + tableName))
                        cmd.ExecuteNonQuery();
                }
            });
        }

        public void DeleteAllData(TableFilesGroup group)
        {
            foreach (TableFile tableFile in group.TableFilesWithTransact)
                DeleteAllData(tableFile);
        }

        public void DeleteAllData(TableFile tableFile)
        {
            InTransaction(() => Execute(new DeleteDataCommand(session, tableFile)));
        }

        #endregion

        protected void OnBeginTable(string tableName)
        {
            BeginTable?.Invoke(this, new TableProgressEventArgs(tableName, 0));
        }

        protected static bool Execute(SyncCommandBase command)
        {
            using (command)
                return command.Execute();
        }
    }
}
