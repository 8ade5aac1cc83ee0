/*
 * Reconciles incoming document rows against the publisher database, one document transaction at a
 * time. ReconcileData passes ElabTransact to ReconcileDocs.ReconcileWithTransact, and ElabTransact
 * runs the base ReconcileRow on each row of the list it is given. The first row that fails stops
 * that list and calls ForceClientToRefreshData. That method reloads each affected document from
 * the publisher's DocTes, DocRig and DocRigDet tables and queues Update or Delete sync entries so
 * the client realigns with the publisher. It logs a conflict with code 2000 for each queued entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.Common.Commands;
using DataSet = LorleTec.Internal.Core.Data.Virtual.DataSet;
using DataTable = LorleTec.Internal.Core.Data.Virtual.DataTable;

namespace LorleTec.Sync.One.Commands
{
    public class ReconcileDocsPublisherCommand : ReconcileDataPublisherCommand
    {
        public ReconcileDocsPublisherCommand(SyncSessionBase session, string transactionId, TableFile tableFile)
            : base(session, transactionId, tableFile)
        {
        }

        protected override bool ReconcileData()
        {
            try
            {
                var reconcileDocs = new ReconcileDocs(tableFile);
                // The result of ReconcileWithTransact is returned as is. Exceptions from it or
                // from ElabTransact are wrapped in SyncCommandException.
                return reconcileDocs.ReconcileWithTransact(ElabTransact);
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Rows are reconciled in list order, and all rows of one transaction share the refresh
        /// that follows a failure.
        /// </summary>
        private void ElabTransact(List<ReconcileDocs.DataRowIndex> transactRows)
        {
            foreach (ReconcileDocs.DataRowIndex dataRowIndex in transactRows)
            {
                // The base class's retry counter starts at zero for every row.
                resolveAttempt = 0;

                var oper = dataRowIndex.Row.Field<byte>("SyncOper");
                var guid = Guid.Empty;
                long? verRec = -1;
                long? syncVerRec = -1;

                // An Insert has no earlier version, so the row's own Guid is used and VerRec
                // serves as both versions. Other operations take the target record from
                // SyncGuidRec and the two versions from SyncVerRec and SyncPrecVerRec.
                if (oper == (byte)ReconcileDataOperation.Insert)
                {
                    guid = dataRowIndex.Row.Field<Guid>("Guid");
                    verRec = dataRowIndex.Row.Field<long?>("VerRec");
                    syncVerRec = verRec;
                }
                else
                {
                    guid = dataRowIndex.Row.Field<Guid>("SyncGuidRec");
                    verRec = dataRowIndex.Row.Field<long?>("SyncVerRec");
                    syncVerRec = dataRowIndex.Row.Field<long?>("SyncPrecVerRec");
                }

                var dataSelect = tableFile.DataHolder.DataSelects[dataRowIndex.TableName];
                var context = new ReconcileRowContext(dataSelect, dataRowIndex.Columns, dataRowIndex.Row, guid, syncVerRec, verRec);

                // Rows after the failing one are not reconciled. The whole list is handed over for
                // the refresh instead.
                if (!ReconcileRow((ReconcileDataOperation)oper, context))
                {
                    ForceClientToRefreshData(transactRows);
                    return;
                }
            }
        }

        /// <summary>
        /// DocsKey makes Distinct yield one entry per document, so each document is reloaded only
        /// once.
        /// </summary>
        private void ForceClientToRefreshData(List<ReconcileDocs.DataRowIndex> transactRows)
        {
            foreach (var dataRowIndex in transactRows.Distinct(new ReconcileDocs.DocsKey()))
            {
                DataSet publisherDataSet = GetPublisherDocsByPK(dataRowIndex.Row);
                // A document with no DocTes row on the publisher gets ReplUid "", which normally
                // sends it to the else branch.
                var docTes = publisherDataSet.Tables["DocTes"].Rows.Count() != 0 ? publisherDataSet.Tables["DocTes"].Rows.FirstOrDefault() : null;
                string docTesReplUid = (docTes != null ? docTes.Field<string>("ReplUid") : "");

                // When the publisher's document belongs to this session's data partition, the
                // client gets every publisher row as an Update and loses rows the publisher lacks.
                if (docTesReplUid == session.DataPartId)
                {
                    foreach (var dataTable in publisherDataSet.Tables.Values)
                    {
                        foreach (var row in dataTable.Rows)
                        {
                            Guid guid = row.Field<Guid>("Guid");
                            var verRec = row.Field<long?>("VerRec");
                            // Current and previous version are both the publisher's VerRec, so the
                            // Update carries the publisher's state as it is now.
                            InsertSyncData(dataTable.Schema.Name, guid, verRec, verRec, ReconcileDataOperation.Update);
                            LogConflict(new SyncReconcileDataException(2000,
                                string.Format("Update '{0}'", dataTable.Schema.Name), dataRowIndex.Row));
                        }
                    }

                    // Only non-DocTes rows are checked here, with a case-insensitive name compare.
                    // A client line that has no publisher record is queued as a Delete.
                    foreach (var otherKey in transactRows.Where(r => string.Compare(r.TableName, "DocTes", true) != 0))
                    {
                        if (!ExistsRecordByPK(otherKey.TableName, otherKey.Row))
                        {
                            Guid guid = otherKey.Row.Field<Guid>("Guid");
                            var verRec = otherKey.Row.Field<long?>("VerRec");
                            InsertSyncData(otherKey.TableName, guid, verRec, verRec, ReconcileDataOperation.Delete);
                            LogConflict(new SyncReconcileDataException(2000,
                                string.Format("Delete '{0}'", otherKey.TableName), otherKey.Row));
                        }
                    }
                }
                else
                {
                    // The document is not in this partition. Every row of the transaction with the
                    // same Tipo, Anno, Serie and Nr is queued as a Delete, DocTes rows included.
                    string tipo = dataRowIndex.Row.Field<string>("Tipo");
                    short anno = dataRowIndex.Row.Field<short>("Anno");
                    string serie = dataRowIndex.Row.Field<string>("Serie");
                    int nr = dataRowIndex.Row.Field<int>("Nr");

                    foreach (var row in transactRows.Where(r => r.Row.Field<string>("Tipo") == tipo && r.Row.Field<short>("Anno") == anno && r.Row.Field<string>("Serie") == serie && r.Row.Field<int>("Nr") == nr))
                    {
                        Guid guid = row.Row.Field<Guid>("Guid");
                        var verRec = row.Row.Field<long?>("VerRec");
                        InsertSyncData(row.TableName, guid, verRec, verRec, ReconcileDataOperation.Delete);
                        LogConflict(new SyncReconcileDataException(2000,
                            string.Format("Delete not in partition '{0}'", row.TableName), row.Row));
                    }
                }
            }
        }

        /// <summary>
        /// The same filter (Az plus Tipo, Anno, Serie and Nr taken from the row) selects the
        /// header, the lines and the sub-lines. The returned set therefore always holds three
        /// tables, any of which may be empty.
        /// </summary>
        private DataSet GetPublisherDocsByPK(Row row)
        {
            DataSet dsDocs = new DataSet();

            string where = GetWhere(row, "Az", new[] { "Tipo", "Anno", "Serie", "Nr" });

            //DocTes
            string sql = string.Format("SELECT Tipo, Anno, Serie, Nr, Guid, VerRec, ReplUid FROM DocTes WHERE {0}", where);
            dsDocs.Tables.Add("DocTes", GetPublisherDocsByPK("DocTes", sql));

            //DocRig
            sql = string.Format("SELECT Tipo, Anno, Serie, Nr, Riga, Guid, VerRec FROM DocRig WHERE {0}", where);
            dsDocs.Tables.Add("DocRig", GetPublisherDocsByPK("DocRig", sql));

            //DocRigDet
            sql = string.Format("SELECT Tipo, Anno, Serie, Nr, Riga, SubRiga, Guid, VerRec FROM DocRigDet WHERE {0}", where);
            dsDocs.Tables.Add("DocRigDet", GetPublisherDocsByPK("DocRigDet", sql));

            return dsDocs;
        }

        /// <summary>
        /// The table is created from the reader before the first Read, and each row is then loaded
        /// and added in reader order.
        /// </summary>
        private DataTable GetPublisherDocsByPK(string tableName, string sql)
        {
            DataTable dataTable = null;

            using (DbCommand cmd = session.CreateCommand(sql))
            {
                using (DbDataReader dataReader = cmd.ExecuteReader(CommandBehavior.Default))
                {
                    dataTable = new DataTable(new MemoryDataProvider(dataReader, tableName));

                    while (dataReader.Read())
                    {
                        Row row = dataTable.LoadRow(dataReader);
                        dataTable.Rows.Add(row);
                    }
                }
            }

            return dataTable;
        }

    }
}
