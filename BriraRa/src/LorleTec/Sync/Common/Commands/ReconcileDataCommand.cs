/*
 * Applies a batch of received sync rows to the local database one row at a time, running an
 * INSERT, UPDATE or DELETE chosen by each row's SyncOper byte. ReconcileData walks every data
 * select of the table file, fills one shared ReconcileRowContext with the row and the Guid and
 * version pair from GetRowVersions, and passes it to ReconcileRow, which dispatches to InsertRow,
 * UpdateRow or DeleteRow. Parameterized statements are built once per table name, and per
 * WhereType for updates and deletes, then cached in dictionaries until ExecuteCommand or Dispose
 * releases them. A duplicate key error, or an UPDATE or DELETE that touches no row, is handed to
 * the subclass's ResolveRowConflict. A SyncReconcileDataException raised while a row is processed
 * is written to SysSyncConflict, and the loop moves on to the next row.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using LorleTec.Core;
using LorleTec.Internal.Core.Extensions;

using Row = LorleTec.Internal.Core.Data.Virtual.Row;
using DatabaseSchemaColumn = LorleTec.Internal.Core.Data.DatabaseSchema.Column;
using System.Data.Common;
using LorleTec.Core.Extensions;
using One.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.Common.Commands;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Sync.Common.Commands
{
    using Data = System.Data;

    /// <summary>
    /// Subclasses must supply ResolveRowConflict; the protected UpdateRow and DeleteRow overloads
    /// that take a WhereType, the existence lookups and the WHERE builders are available for them
    /// to use inside it.
    /// </summary>
    public abstract class ReconcileDataCommand : SyncCommandBase
    {
        /// <summary>
        /// Picks the WHERE clause of an UPDATE or DELETE: GuidAndVerRec matches the Guid and the
        /// expected prior version, Guid matches the Guid alone, and PK matches the primary key
        /// columns of the row's table. Only the first two have command caches; PK updates build a
        /// one-off command, and DeleteRow rejects PK.
        /// </summary>
        protected enum WhereType
        {
            GuidAndVerRec,
            Guid,
            PK
        }

        /// <summary>
        /// Set to 0 before each row and incremented only by ResolveConflict; a nonzero value after
        /// the row counts it as conflicted, and a third increment on the same row aborts it.
        /// </summary>
        protected int resolveAttempt;
        /// <summary>
        /// Keyed by data select name, which is also the table name used in the SQL.
        /// </summary>
        protected Dictionary<string, Data.IDbCommand> insertCommands = new Dictionary<string, Data.IDbCommand>();
        /// <summary>
        /// Outer key is the WhereType, inner key the table name; the constructor creates only the
        /// Guid and GuidAndVerRec entries.
        /// </summary>
        protected Dictionary<WhereType, Dictionary<string, Data.IDbCommand>> updateCommands = new Dictionary<WhereType, Dictionary<string, Data.IDbCommand>>();
        protected Dictionary<WhereType, Dictionary<string, Data.IDbCommand>> deleteCommands = new Dictionary<WhereType, Dictionary<string, Data.IDbCommand>>();
        /// <summary>
        /// Static, so it is built once on the first GetDbType call and then shared by every
        /// instance.
        /// </summary>
        protected static Dictionary<Type, Data.DbType> typeMap;
        /// <summary>
        /// Created on first use by the LogConflictCommand property and released in Dispose.
        /// </summary>
        Data.IDbCommand logConflictCommand;

        public ReconcileDataCommand(SyncSessionBase session, string transactionId, TableFile tableFile)
            : base(session, transactionId, tableFile)
        {
            // GetUpdateCommand and GetDeleteCommand throw NotSupportedException for any WhereType
            // without an entry here, which is why PK updates build their own command.
            updateCommands.Add(WhereType.Guid, new Dictionary<string, Data.IDbCommand>());
            updateCommands.Add(WhereType.GuidAndVerRec, new Dictionary<string, Data.IDbCommand>());

            deleteCommands.Add(WhereType.Guid, new Dictionary<string, Data.IDbCommand>());
            deleteCommands.Add(WhereType.GuidAndVerRec, new Dictionary<string, Data.IDbCommand>());
        }

        protected override bool ExecuteCommand()
        {
            // The caches are emptied only when ReconcileData returns; if it throws, the cached
            // commands are left for Dispose to release.
            var result = ReconcileData();
            DisposeDbCommands(insertCommands);
            foreach (var keyValue in updateCommands)
            {
                DisposeDbCommands(keyValue.Value);
            }
            updateCommands.Clear();
            foreach (var keyValue in deleteCommands)
            {
                DisposeDbCommands(keyValue.Value);
            }
            deleteCommands.Clear();
            return result;
        }

        /// <summary>
        /// Disposes every non-null command and then empties the dictionary; a null or empty
        /// dictionary is left untouched.
        /// </summary>
        void DisposeDbCommands (IDictionary<string, Data.IDbCommand> commands)
        {
            if (commands != null && commands.Count > 0)
            {
                foreach (var c in commands)
                {
                    if (c.Value != null)
                        c.Value.Dispose();
                }
                commands.Clear();
            }
        }

        /// <summary>
        /// Receives the operation, the row context and the exception that triggered the call, or
        /// null when an UPDATE or DELETE affected no row. A SyncReconcileDataException thrown from
        /// here is logged by ReconcileRow and does not stop the run.
        /// </summary>
        protected abstract void ResolveRowConflict(ReconcileDataOperation operation, ReconcileRowContext context, Exception innerException);

        protected virtual bool ReconcileData()
        {
            try
            {
                // A table file with no data counts as success.
                if (tableFile.DataHolder.HasData == false)
                    return true;

                var watch = new Stopwatch();
                watch.Start();

                foreach (var dataSelect in tableFile.DataHolder.DataSelects.Values)
                {
                    if (dataSelect.HasData == false)
                        continue;

                    // Only used as the denominator of the progress fraction.
                    var totalRows = dataSelect.RowsCount;
                    var currentRowInd = 0;
                    // One context is reused for every row of this data select: Columns is fixed
                    // per select, while DataSelect, Row, WhereGuid and both versions are
                    // overwritten on each iteration.
                    ReconcileRowContext context = new ReconcileRowContext();
                    // Columns pass through FilterGuidAndVerRec; the INSERT and UPDATE builders add
                    // the Guid and VerRec parameters themselves before these columns.
                    context.Columns = dataSelect.PublishedColumns.FilterGuidAndVerRec().ToArray();
                    foreach (Row row in dataSelect.DataTable.Rows)
                    {
                        resolveAttempt = 0;

                        // The byte is cast to ReconcileDataOperation below; a value other than
                        // Init, Insert, Update or Delete matches no case in ReconcileRow and the
                        // row is skipped.
                        var operation = row.Field<byte>("SyncOper");

                        GetRowVersions(row, operation, out Guid whereGuid, out long? verRec, out long? precVerRec);

                        context.DataSelect = dataSelect;
                        context.Row = row;
                        context.WhereGuid = whereGuid;
                        context.PrecVerRec = precVerRec;
                        context.VerRec = verRec;

                        // The boolean result is ignored, so a logged conflict does not stop the
                        // loop.
                        ReconcileRow((ReconcileDataOperation)operation, context);

                        currentRowInd++;
                        // Progress is raised every 1000 rows: at row 3000 of 12000 it reports
                        // 0.25, and a select with fewer than 1000 rows reports nothing.
                        if (currentRowInd % 1000 == 0)
                            RaiseProgressEvent(new ProgressEventArgs((double)currentRowInd / (double)totalRows));

                        // A row counts as conflicted if ResolveConflict ran at least once for it.
                        if (resolveAttempt != 0)
                            tableFile.TableStatistics.RecordConficted++;
                    }
                }

                watch.Stop();
                return true;
            }
            catch (SyncCommandException)
            {
                // Already in the command's own exception type, so it is rethrown without being
                // wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is wrapped, keeping its message and the original as inner
                // exception.
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        /// <summary>
        /// The record a received row names and its version pair.
        /// </summary>
        protected static void GetRowVersions(Row row, byte operation, out Guid whereGuid, out long? verRec, out long? precVerRec)
        {
            // Init rows carry the record's own Guid and VerRec, so both version outputs get the
            // same value; other operations read the Sync columns, where the preceding version is
            // the one UpdateRow and DeleteRow match in their WHERE clause.
            if (operation == (byte)ReconcileDataOperation.Init)
            {
                whereGuid = row.Field<Guid>("Guid");
                var v = row.Field<long?>("VerRec");
                verRec = v;
                precVerRec = v;
            }
            else
            {
                whereGuid = row.Field<Guid>("SyncGuidRec");
                verRec = row.Field<long?>("SyncVerRec");
                precVerRec = row.Field<long?>("SyncPrecVerRec");
            }
        }

        /// <summary>
        /// Returns true when the operation ran, including after a conflict the subclass resolved,
        /// and false when a SyncReconcileDataException was logged.
        /// </summary>
        protected virtual bool ReconcileRow(ReconcileDataOperation operation, ReconcileRowContext context)
        {
            try
            {
                switch (operation)
                {
                    case ReconcileDataOperation.Init:
                        InsertRow(context, true);
                        break;
                    case ReconcileDataOperation.Insert:
                        InsertRow(context);
                        break;
                    case ReconcileDataOperation.Update:
                        UpdateRow(context);
                        break;
                    case ReconcileDataOperation.Delete:
                        DeleteRow(context);
                        break;
                }
                return true;
            }
            catch (SyncReconcileDataException syncExc)
            {
                // Logging writes a SysSyncConflict row through the same session, so a failure
                // there is wrapped by the catch below.
                LogConflict(syncExc);
                return false;
            }
            catch (Exception ex)
            {
                // The data select name, operation and Guid in the message identify the failing
                // row; ReconcileData rethrows this unchanged and the run ends.
                throw new SyncCommandException(string.Format("DataSelect:{0} Operation:{1} WhereGuid:{2}", context.DataSelect.Name, operation, context.WhereGuid), ex);
            }
        }

        protected void InsertRow(ReconcileRowContext context)
        {
            InsertRow(context, false);
        }

        /// <summary>
        /// The init flag only changes which operation is reported to ResolveRowConflict on a
        /// duplicate key.
        /// </summary>
        protected void InsertRow(ReconcileRowContext context, bool init) 
        {
            Data.IDbCommand insertCommand;
            
            // The first call for a table builds the INSERT and caches it; for table T with columns
            // A and B it reads "INSERT INTO T (Guid, VerRec, A, B) VALUES (@Guid, @VerRec, @A,
            // @B)".
            if (!insertCommands.TryGetValue(context.DataSelect.Name, out insertCommand))
            {
                var columns = new StringBuilder();
                var values = new StringBuilder();

                // The text passed here is replaced once the statement has been built, before the
                // command is cached.
                insertCommand = session.CreateCommand("dummy sql");

                columns.Append("Guid");
                values.Append("@Guid");
                insertCommand.AddParameter("@Guid", Data.DbType.Guid);

                columns.Append(", VerRec");
                values.Append(", @VerRec");
                insertCommand.AddParameter("@VerRec", Data.DbType.Int64);

                foreach (var column in context.Columns)
                {
                    var columnName = column.NameWithoutTable;

                    columns.AppendFormat(", {0}", columnName);
                    values.Append(string.Format(", @{0}", columnName));

                    // GetDbType throws KeyNotFoundException for a .NET type missing from its map,
                    // which would end the run through ReconcileRow's wrapper.
                    insertCommand.AddParameter("@" + columnName, GetDbType(column.Type.ToNetType()));
                }

                var sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", context.DataSelect.Name, columns.ToString(), values.ToString());

                insertCommand.CommandText = sql;

                // The cached statement's column list is fixed by the context of the first row seen
                // for this table name.
                insertCommands.Add(context.DataSelect.Name, insertCommand);
            }
            try
            {
                ((Data.IDbDataParameter)insertCommand.Parameters["@Guid"]).Value = context.WhereGuid;
                ((Data.IDbDataParameter)insertCommand.Parameters["@VerRec"]).Value = context.VerRec.HasValue ? (object)context.VerRec : DBNull.Value;
                
                // Column values are filled after Guid and VerRec; a null VerRec has already been
                // sent as DBNull.
                SetCommandParametersValues(context, insertCommand);

                insertCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // Only duplicate key errors go to conflict resolution, and they call
                // ResolveRowConflict directly, so resolveAttempt is not incremented; any other
                // error propagates to ReconcileRow.
                if (session.IsDuplicateKeyException(ex))
                {
                    ResolveRowConflict(init ? ReconcileDataOperation.Init : ReconcileDataOperation.Insert , context, ex);
                }
                else
                    throw;
            }
        }

        /// <summary>
        /// Updates by default require the stored version to equal the row's preceding version.
        /// </summary>
        protected void UpdateRow(ReconcileRowContext context)
        {
            UpdateRow(context, WhereType.GuidAndVerRec);
        }

        protected void UpdateRow(ReconcileRowContext context, WhereType whereType)
        {
            Data.IDbCommand updateCommand;
            bool disposeCommand = false;
            switch (whereType)
            {
                // SET writes the incoming version while @WhereVerRec holds the preceding one: with
                // PrecVerRec 4 and VerRec 5, only a record still at version 4 is updated, and it
                // moves to version 5.
                case WhereType.GuidAndVerRec:
                    updateCommand = GetUpdateCommand(context, whereType);

                    SetCommandParametersValues(context, updateCommand);   

                    if (!context.VerRec.HasValue)
                        updateCommand.SetParameterValue("@VerRec", DBNull.Value);
                    else
                        updateCommand.SetParameterValue("@VerRec", context.VerRec);

                    updateCommand.SetParameterValue("@WhereGuid", context.WhereGuid);

                    //where condition
                    updateCommand.SetParameterValue("@WhereVerRec", context.PrecVerRec.HasValue ? (object)context.PrecVerRec : DBNull.Value);

                    break;
                // No version check here, so the record with this Guid is overwritten whatever
                // version it holds.
                case WhereType.Guid:
                    updateCommand = GetUpdateCommand(context, whereType);

                    SetCommandParametersValues(context, updateCommand);                    

                    if (!context.VerRec.HasValue)
                        updateCommand.SetParameterValue("@VerRec", DBNull.Value);
                    else
                        updateCommand.SetParameterValue("@VerRec", context.VerRec);

                    updateCommand.SetParameterValue("@WhereGuid", context.WhereGuid);
                    break;
                // Built fresh on every call and disposed in the finally block; besides the columns
                // it also sets Guid from the row's Guid field, while the record to change is found
                // by primary key values through AppendWherePK.
                case WhereType.PK:
                    var sqlBuilder = new StringBuilder();
                    updateCommand = session.CreateCommand("");
                    disposeCommand = true;
                    sqlBuilder.AppendFormat("UPDATE {0} SET ", context.DataSelect.Name);
                    sqlBuilder.Append("VerRec = @VerRec");
                    updateCommand.AddParameter("@VerRec", Data.DbType.Int64);
                    updateCommand.SetParameterValue("@VerRec", context.VerRec.HasValue ? (object)context.VerRec : DBNull.Value);
                    sqlBuilder.Append(", Guid = @Guid");
                    updateCommand.AddParameter("@Guid", Data.DbType.Guid);
                    updateCommand.SetParameterValue("@Guid", context.Row.Field<Guid>("Guid"));
                    foreach (var column in context.Columns)
                    {
                        var columnName = column.NameWithoutTable;
                        sqlBuilder.AppendFormat(", {0} = @{0}", columnName);
                        updateCommand.AddParameter("@" + columnName, GetDbType(column.Type.ToNetType()));
                        object columnValue;
                        // Same null mapping as SetCommandParametersValues: a null, missing or
                        // DateTime.MinValue value becomes DBNull for a nullable column and a type
                        // default for a non-nullable one.
                        if (IsSqlNullValue(context.Row, column) && column.Nullable)
                            columnValue = DBNull.Value;
                        else if (IsSqlNullValue(context.Row, column) && !column.Nullable)
                            columnValue = Conversions.GetDefaultEmptyValueForSql(column.Type.ToNetType());
                        else
                            columnValue = context.Row[columnName];
                        // Values here are read by column name rather than through
                        // RowColumnIndexes.
                        updateCommand.SetParameterValue("@" + columnName, columnValue ?? DBNull.Value);
                    }
                    sqlBuilder.Append(" WHERE ");
                    AppendWherePK(sqlBuilder, updateCommand, context.Row);
                    updateCommand.CommandText = sqlBuilder.ToString();
                    break;
                default:
                    throw new NotSupportedException(string.Format("WhereType {0} non supportata", whereType));
            }

            try
            {

                // Zero affected rows means no record has this Guid, or, under GuidAndVerRec, its
                // version differs from the expected one; the subclass gets a null exception in
                // that case.
                var updated = updateCommand.ExecuteNonQuery();

                if (updated == 0)
                    ResolveRowConflict(ReconcileDataOperation.Update, context, null);
            }
            catch (Exception ex)
            {
                if (session.IsDuplicateKeyException(ex))
                {
                    ResolveRowConflict(ReconcileDataOperation.Update, context, ex);
                }
                else
                    throw;
            }
            finally
            {
                // Only the one-off PK command is disposed; cached commands stay for the next row.
                if (disposeCommand)
                    updateCommand.Dispose();
            }
        }

        /// <summary>
        /// Walks context.Columns in order with counter i, so RowColumnIndexes must give, for each
        /// column in that same order, its position in Row.Values.
        /// </summary>
        private void SetCommandParametersValues(ReconcileRowContext context, Data.IDbCommand cmd)
        {
            int i = 0;
            foreach (var column in context.Columns)
            {
                var columnName = column.NameWithoutTable;
                // The command must already hold a parameter named after each column; the INSERT
                // and UPDATE builders add one per column of context.Columns.
                var parameter = (Data.IDbDataParameter)cmd.Parameters["@" + columnName];

                if (IsSqlNullValue(context.Row, column) && column.Nullable)
                    parameter.Value = DBNull.Value;
                else if (IsSqlNullValue(context.Row, column) && !column.Nullable)
                    parameter.Value = Conversions.GetDefaultEmptyValueForSql(column.Type.ToNetType());
                else
                {
                    parameter.Value = context.Row.Values[context.RowColumnIndexes[i]];
                }
                i++;
            }
        }

        /// <summary>
        /// Deletes by default require the stored version to equal the row's preceding version.
        /// </summary>
        protected void DeleteRow(ReconcileRowContext context)
        {
            DeleteRow(context, WhereType.GuidAndVerRec);
        }

        /// <summary>
        /// Returns the cached DELETE for the given WhereType and table, building and caching it on
        /// first request.
        /// </summary>
        protected Data.IDbCommand GetDeleteCommand(ReconcileRowContext context, WhereType whereType)
        {
            Dictionary<string, Data.IDbCommand> dict;
            Data.IDbCommand deleteCommand;

            var table = context.DataSelect.Name;

            if (!deleteCommands.TryGetValue(whereType, out dict))
                throw new NotSupportedException(string.Format("Impossibile cachare un comando di cancellazione di tipo {0}", whereType));

            if (!dict.TryGetValue(table, out deleteCommand))
            {
                // The Guid filter is always present; GuidAndVerRec adds a version filter below.
                string sql = "DELETE FROM " + table + " WHERE Guid = @Guid";

                deleteCommand = session.CreateCommand("");

                deleteCommand.AddParameter("@Guid", Data.DbType.Guid);

                if (whereType == WhereType.GuidAndVerRec)
                {
                    // Comparing VerRec = NULL is never true in SQL, so the IS NULL pair lets a
                    // null expected version match a record whose VerRec is NULL.
                    sql += " AND (VerRec = @VerRec OR (@VerRec IS NULL AND VerRec IS NULL))";
                    deleteCommand.AddParameter("@VerRec", Data.DbType.Int64);
                }

                deleteCommand.CommandText = sql;

                dict.Add(table, deleteCommand);
            }
            return deleteCommand;
        }

        protected Data.IDbCommand GetUpdateCommand(ReconcileRowContext context, WhereType whereType)
        {
            Dictionary<string, Data.IDbCommand> dict;
            Data.IDbCommand updateCommand;

            var table = context.DataSelect.Name;

            if (!updateCommands.TryGetValue(whereType, out dict))
                throw new NotSupportedException(string.Format("Impossibile cachare un comando di cancellazione di tipo {0}", whereType));

            if (!dict.TryGetValue(table, out updateCommand))
            {
                var sql = new StringBuilder();
                updateCommand = session.CreateCommand("");

                sql.AppendFormat("UPDATE {0} SET ", table);
                sql.Append("VerRec = @VerRec");
                updateCommand.AddParameter("@VerRec", Data.DbType.Int64);

                foreach (var column in context.Columns)
                {
                    var columnName = column.NameWithoutTable;
                    sql.AppendFormat(", {0} = @{0} ", columnName);
                    updateCommand.AddParameter("@" + columnName, GetDbType(column.Type.ToNetType()));
                }

                sql.Append(" WHERE Guid = @WhereGuid");
                updateCommand.AddParameter("@WhereGuid", Data.DbType.Guid);

                if (whereType == WhereType.GuidAndVerRec)
                {
                    // Same null-aware version match as the DELETE, on the separate @WhereVerRec
                    // parameter so it does not clash with the new @VerRec in SET.
                    sql.Append(" AND (VerRec = @WhereVerRec OR (@WhereVerRec IS NULL AND VerRec IS NULL))");
                    updateCommand.AddParameter("@WhereVerRec", Data.DbType.Int64);
                }

                updateCommand.CommandText = sql.ToString();

                dict.Add(table, updateCommand);
            }
            return updateCommand;
        }

        protected void DeleteRow(ReconcileRowContext context, WhereType whereType)
        {
            Data.IDbCommand deleteCommand;
            bool disposeCommand = false;
            switch (whereType)
            {
                case WhereType.GuidAndVerRec:

                    deleteCommand = GetDeleteCommand(context, whereType);

                    deleteCommand.SetParameterValue("@Guid", context.WhereGuid);
                    // The preceding version is the one the local record must still hold for the
                    // delete to apply.
                    deleteCommand.SetParameterValue("@VerRec", context.PrecVerRec.HasValue ? (object)context.PrecVerRec : DBNull.Value);

                    break;
                case WhereType.Guid:
                    deleteCommand = GetDeleteCommand(context, whereType);
                    deleteCommand.SetParameterValue("@Guid", context.WhereGuid);
                    break;
                default:
                    // PK has no delete path, so it lands here too.
                    throw new NotSupportedException(string.Format("WhereType {0} non supportata", whereType));
            }

            try
            {

                // Unlike UpdateRow, zero affected rows goes through ResolveConflict, so each retry
                // counts toward the limit.
                var deleted = deleteCommand.ExecuteNonQuery();

                if (deleted == 0)
                    ResolveConflict(ReconcileDataOperation.Delete, context, null);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (disposeCommand)
                    deleteCommand.Dispose();
            }
        }

        /// <summary>
        /// Counts attempts for the current row: the first and second calls reach
        /// ResolveRowConflict, and the third throws code 300, which ReconcileRow then logs.
        /// </summary>
        protected void ResolveConflict(ReconcileDataOperation operation, ReconcileRowContext context, Exception innerException)
        {
            resolveAttempt++;

            //Tento la risoluzione al massimo 2 volte in modo da evitare il dead lock dell'algoritmo di risoluzione in caso di conflitti ormai impredicibili
            if (resolveAttempt > 2)
            {
                // The message is the operation's enum text plus " aborted", and the row travels
                // with the exception for LogConflict to read.
                throw new SyncReconcileDataException(300, Conversions.FormatEnum(typeof(ReconcileDataOperation), operation, "") + " aborted", context.Row);
            }

            ResolveRowConflict(operation, context, innerException);
        }

        /// <summary>
        /// Built once on first access and reused for every logged conflict of this instance.
        /// </summary>
        Data.IDbCommand LogConflictCommand
        {
            get
            {
                if (logConflictCommand == null)
                {
                    var sql = "INSERT INTO SysSyncConflict (SessionId, SyncDataId, PartId, Tabella, DataIns, ErrCod, ErrMes, Dati) VALUES (@SessionId, @SyncDataId, @PartId, @Tabella, @DataIns, @ErrCod, @ErrMes, @Dati)";
                    logConflictCommand = session.CreateCommand(sql);

                    // The declared sizes bound the text written; ErrMes at 255 matches the
                    // truncation in LogConflict.
                    logConflictCommand.AddParameter("@SessionId", Data.DbType.AnsiString, 50);
                    logConflictCommand.AddParameter("@SyncDataId", Data.DbType.Int64);
                    logConflictCommand.AddParameter("@PartId", Data.DbType.AnsiString, 20);
                    logConflictCommand.AddParameter("@Tabella", Data.DbType.AnsiString, 20);
                    logConflictCommand.AddParameter("@DataIns", Data.DbType.DateTime);
                    logConflictCommand.AddParameter("@ErrCod", Data.DbType.Int32);
                    logConflictCommand.AddParameter("@ErrMes", Data.DbType.AnsiString, 255);
                    logConflictCommand.AddParameter("@Dati", Data.DbType.String);
                }
                return logConflictCommand;
            }
        }

        protected virtual void LogConflict(SyncReconcileDataException exc)
        {
            // The row carried by the exception must have a non-null SyncId column, read as a long.
            var syncId = exc.RawData.Field<long>("SyncId");

            var message = exc.ToString();
            // Cut to 255 characters to fit the size declared for @ErrMes.
            if (message.Length > 255)
                message = message.Substring(0, 255);

            var cmd = LogConflictCommand;
            cmd.SetParameterValue("@SessionId", session.Id);
            cmd.SetParameterValue("@SyncDataId", syncId);
            cmd.SetParameterValue("@PartId", session.SubscriberPartId);
            cmd.SetParameterValue("@Tabella", tableFile.Name);
            // Stored as local time, not UTC.
            cmd.SetParameterValue("@DataIns", DateTime.Now);
            cmd.SetParameterValue("@ErrCod", exc.Code);
            cmd.SetParameterValue("@ErrMes", message);
            cmd.SetParameterValue("@Dati", exc.Data);
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The Guid is written into the SQL text through ToSql; COUNT always returns one value, so
        /// any nonzero count means the record exists.
        /// </summary>
        protected bool ExistsRecordByGuid(string table, Guid whereGuid)
        {
            string sql = string.Format("SELECT COUNT(*) FROM {0} WHERE Guid = {1}", table, whereGuid.ToSql());

            var obj = (object)null;
            using (var cmd = session.CreateCommand(sql))
                obj = cmd.ExecuteScalar();

            return Convert.ToInt64(obj) != 0;
        }

        /// <summary>
        /// Delegates to GetGuidRecordByPK and compares its result with that method's not-found
        /// return value.
        /// </summary>
        protected bool ExistsRecordByPK(string table, Row row)
        {
            return GetGuidRecordByPK(table, row) != Guid.Empty;
        }

        /// <summary>
        /// Returns the Guid of a record matching the row's primary key values, or its initial value
        /// when the schema has no primary key columns or no record matches.
        /// </summary>
        protected Guid GetGuidRecordByPK(string table, Row row)
        {
            Guid result = Guid.Empty;

            // Key columns come from the schema of the row's own table, not from the table name
            // passed in.
            var columns = row.Table.Schema.PrimaryKey.Columns.Select(c => c.Column).ToList();

            if (columns != null && columns.Count > 0)
            {
                object obj = null;
                using (var cmd = session.CreateCommand(""))
                {
                    var sql = new StringBuilder();
                    sql.AppendFormat("SELECT Guid FROM {0} WHERE ", table);
                    AppendWherePK(sql, cmd, row);
                    cmd.CommandText = sql.ToString();
                    obj = cmd.ExecuteScalar();
                }

                if (obj != null)
                    result = (Guid)obj;
            }

            return result;
        }

        private void AppendWherePK(StringBuilder sql, Data.IDbCommand cmd, Row row)
        {
            var columns = row.Table.Schema.PrimaryKey.Columns.Select(c => c.Column).ToList();
            var i = 0;
            foreach (var column in columns)
            {
                if (i > 0)
                    sql.Append(" AND ");
                var name = "@WherePK" + i;
                sql.AppendFormat("{0} = {1}", column.Name, name);
                var parameter = cmd.CreateParameter();
                parameter.ParameterName = name;
                // A null key value is sent as DBNull.
                parameter.Value = row[column] ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
                i++;
            }
        }

        /// <summary>
        /// Produces the same filter as AppendWherePK but as literal SQL text built by GetWhere.
        /// </summary>
        protected string GetWherePK(string table, Row row)
        {
            var columns = row.Table.Schema.PrimaryKey.Columns.Select(c => c.Column).ToList();

            var where = GetWhere(columns, row);

            return where;
        }

        /// <summary>
        /// Each column adds "Name = literal AND ", then the last five characters, the trailing "
        /// AND ", are removed; two columns give "A = &lt;a&gt; AND B = &lt;b&gt;" and no columns
        /// give an empty string.
        /// </summary>
        protected string GetWhere(ICollection<DatabaseSchemaColumn> columns, Row row)
        {
            var sb = new StringBuilder();
            foreach (var column in columns)
            {
                sb.AppendFormat("{0} = {1} AND ", column.Name, row[column].ToSql());
            }

            if (sb.Length > 0)
                sb.Remove(sb.Length - 5, 5);

            return sb.ToString();
        }

        /// <summary>
        /// The first key field is required by the signature, so at least one condition is always
        /// written before the trailing " AND " is trimmed.
        /// </summary>
        protected string GetWhere(Row row, string keyField, params string[] keyFields)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0} = {1} AND ", keyField, row[keyField].ToSql());
            foreach (var field in keyFields)
            {
                sb.AppendFormat("{0} = {1} AND ", field, row[field].ToSql());
            }

            if (sb.Length > 0)
                sb.Remove(sb.Length - 5, 5);

            return sb.ToString();
        }

        /// <summary>
        /// Writes a SysSyncData record for the given table and version pair; all values except the
        /// table name are formatted into the SQL as literals, and Transact and Data are stored as
        /// null.
        /// </summary>
        protected void InsertSyncData(string table, Guid guid, long? verRec, long? precVerRec, ReconcileDataOperation operation)
        {            
            var sql = string.Format("INSERT INTO SysSyncData (PubId, Tabella, GuidRec, VerRec, PrecVerRec, DataIns, Oper, Transact, Data) VALUES ({0}, @Tabella, {1}, {2}, {3}, getdate(), {4}, null, null)",
                ((int)session.Az).ToSql(), guid.ToSql(), verRec.ToSql("null"), precVerRec.ToSql("null"), ((byte)operation).ToSql());

            using (var cmd = session.CreateCommand(sql))
            {
                cmd.AddParameter("@Tabella", Data.DbType.String);
                // The table name goes in as a parameter, and a null name is sent as DBNull.
                cmd.SetParameterValue("@Tabella", (object)table ?? DBNull.Value);
                cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Maps a .NET type to the DbType used for a parameter; types missing from the map throw
        /// KeyNotFoundException, and object maps to String.
        /// </summary>
        protected Data.DbType GetDbType(Type type)
        {
            if (typeMap == null)
            {
                typeMap = new Dictionary<Type, Data.DbType>();
                //primitive
                typeMap[typeof(byte)] = Data.DbType.Byte;
                typeMap[typeof(sbyte)] = Data.DbType.SByte;
                typeMap[typeof(short)] = Data.DbType.Int16;
                typeMap[typeof(ushort)] = Data.DbType.UInt16;
                typeMap[typeof(int)] = Data.DbType.Int32;
                typeMap[typeof(uint)] = Data.DbType.UInt32;
                typeMap[typeof(long)] = Data.DbType.Int64;
                typeMap[typeof(ulong)] = Data.DbType.UInt64;
                typeMap[typeof(float)] = Data.DbType.Single;
                typeMap[typeof(double)] = Data.DbType.Double;
                typeMap[typeof(decimal)] = Data.DbType.Decimal;
                typeMap[typeof(bool)] = Data.DbType.Boolean;
                typeMap[typeof(string)] = Data.DbType.String;
                typeMap[typeof(char)] = Data.DbType.StringFixedLength;
                typeMap[typeof(Guid)] = Data.DbType.Guid;
                typeMap[typeof(DateTime)] = Data.DbType.DateTime;
                typeMap[typeof(byte[])] = Data.DbType.Binary;
                typeMap[typeof(byte?)] = Data.DbType.Byte;
                typeMap[typeof(sbyte?)] = Data.DbType.SByte;
                typeMap[typeof(short?)] = Data.DbType.Int16;
                typeMap[typeof(ushort?)] = Data.DbType.UInt16;
                typeMap[typeof(int?)] = Data.DbType.Int32;
                typeMap[typeof(uint?)] = Data.DbType.UInt32;
                typeMap[typeof(long?)] = Data.DbType.Int64;
                typeMap[typeof(ulong?)] = Data.DbType.UInt64;
                typeMap[typeof(float?)] = Data.DbType.Single;
                typeMap[typeof(double?)] = Data.DbType.Double;
                typeMap[typeof(decimal?)] = Data.DbType.Decimal;
                typeMap[typeof(bool?)] = Data.DbType.Boolean;
                typeMap[typeof(char?)] = Data.DbType.StringFixedLength;
                typeMap[typeof(Guid?)] = Data.DbType.Guid;
                typeMap[typeof(DateTime?)] = Data.DbType.DateTime;
                typeMap[typeof(object)] = Data.DbType.String;
            }
            return typeMap[type];
        }

        /// <summary>
        /// Treats a value as SQL null when the row's schema lacks the column, the value is null, or
        /// a DateTime column holds DateTime.MinValue.
        /// </summary>
        protected bool IsSqlNullValue(Row row, DataColumn column)
        {
            var columnName = column.NameWithoutTable;
            if ((row.Table.Schema.Columns[columnName] == null) || (row.IsNull(columnName) == true))
                return true;
            if ((column.Type.ToNetType() == typeof(System.DateTime) && row.Field<DateTime>(columnName) == DateTime.MinValue))
                return true;
            return false;
        }

        /// <summary>
        /// Runs after the base disposal and releases every cached command; caches already emptied
        /// by ExecuteCommand just leave the loops with nothing to do.
        /// </summary>
        protected override void Dispose(bool disposing)
        {            
            base.Dispose(disposing);
            if (disposing)
            {
                foreach (var cmd in insertCommands)
                    cmd.Value.Dispose();

                insertCommands.Clear();

                foreach (var where in updateCommands)
                {
                    foreach (var cmd in where.Value)
                        cmd.Value.Dispose();
                }

                updateCommands.Clear();

                foreach (var where in deleteCommands)
                {
                    foreach (var cmd in where.Value)
                        cmd.Value.Dispose();
                }

                deleteCommands.Clear();

                if (logConflictCommand != null)
                {
                    logConflictCommand.Dispose();
                    // Cleared so a later access to LogConflictCommand would build a new command
                    // instead of reusing the disposed one.
                    logConflictCommand = null;
                }
            }
        }
    }
}
