/*
 * Wraps one file-based database reached through a DataProvider, keeping a single lazily opened
 * DbConnection that most query helpers share. OpenConnection builds the connection from
 * ConnectionString on first need, reopens it when closed and enlists it in the current
 * TransactionScope. CreateCommand and GetAdapter call it, so callers never open anything
 * themselves. Close disposes and clears the connection, and the create, delete, backup, restore
 * and repair operations call it before touching the file so this instance does not hold the file
 * open. The typed scalar helpers all pass through ExecuteScalar and turn null or DBNull into a
 * default value.
 */
using One.Core.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;

namespace One.Common.Data
{
    public class LocalStorage : ILocalStorage
    {

        /// <summary>
        /// Path of the database file, used both as the Data Source in ConnectionString and directly
        /// by the File operations.
        /// </summary>
        private string fileName;
        /// <summary>
        /// An empty value means no Temp File Directory option is added to the connection string.
        /// </summary>
        private string tempPath;
        /// <summary>
        /// Shared connection: null until OpenConnection runs and again after Close.
        /// </summary>
        private DbConnection cn;
        private DataProvider dataProvider;

        #region constructor
        public LocalStorage(DataProvider provider, string filename) : this(provider, filename, string.Empty) { }

        public LocalStorage(DataProvider provider, string filename, string temppath)
        {
            dataProvider = provider;
            fileName = filename;
            tempPath = temppath;
        }
        #endregion

        public string LoginUsername { get; set; }

        public string FileName
        {
            get
            {
                return fileName;
            }
        }

        public string TempPath
        {
            get
            {
                return tempPath;
            }
            set
            {
                // Closing on change makes the next OpenConnection build a new connection whose
                // string carries the new directory.
                if (tempPath != value)
                {
                    tempPath = value;
                    Close();
                }
            }
        }

        public DataProvider DataProvider
        {
            get
            {
                return dataProvider;
            }
        }

        public string ConnectionString
        {
            get
            {
                // For example, fileName "a.db" gives "Data Source=a.db;BinaryGUID=0;" under
                // LiteDB, and "Data Source=a.db;Temp File Directory=t" under another engine with
                // tempPath "t". The temp path is ignored for LiteDB.
                var cs = "Data Source=" + fileName;
                switch (dataProvider.EngineType)
                {
                    case DbEngine.LiteDB:
                        cs += ";BinaryGUID=0;";
                        break;
                    default:
                        if (tempPath != string.Empty) cs += ";Temp File Directory=" + tempPath;
                        break;
                }
                return cs;
            }
        }

        public DbConnection Connection
        {
            get { return cn; }
        }
        public bool Exists
        {
            get { return File.Exists(fileName); }
        }
        public bool ExistsBackup
        {
            get { return File.Exists(BackupFileName); }
        }

        public void CreateDatabase()
        {
            try
            {
                // The connection is closed and any existing file removed first, so the provider
                // always creates a fresh file.
                Close();
                DeleteDatabase();
                DataProvider.CreateDatabase(ConnectionString);
            }
            catch (Exception err)
            {
                throw err;
            }
        }
        public void DeleteDatabase()
        {
            try
            {
                if (Exists)
                {
                    Close();
                    // Each attempt forces a full collection and waits for finalizers so
                    // unreferenced connection objects can release their file handles. tries counts
                    // failures, so after the 11th failed delete the file is renamed to fileName
                    // plus "." and the current time as yyyyMMddHHmmss. A failed rename is
                    // swallowed as well, so the method can return while the file still exists.
                    var tries = 0;
                    while (true)
                    {
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                        GC.WaitForPendingFinalizers();
                        try { File.Delete(fileName); break; }
                        catch
                        {
                            if (tries == 10)
                            {
                                try
                                {
                                    if (File.Exists(fileName))
                                        File.Move(fileName, fileName + string.Format(".{0:yyyyMMddHHmmss}", DateTime.Now));
                                }
                                catch (Exception) { }
                                break;
                            }
                            tries++;
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void DeleteTable(string tableName)
        {
            try
            {
                // The name is concatenated into the SQL unquoted, so it must already be a valid
                // identifier for the engine.
                ExecuteScalarString("DROP TABLE " + tableName);
            }
            catch (Exception)
            {
                throw;
            }
        }


        public void Close()
        {
            // The provider is notified through ClosingDatabase only when the connection is not
            // already closed, and before it closes. Errors from Dispose are ignored, and cn is
            // cleared in every case.
            if (cn != null)
            {
                if (cn.State != ConnectionState.Closed)
                {
                    DataProvider.ClosingDatabase();
                    cn.Close();
                }
                try { cn.Dispose(); }
                catch { }
            }
            cn = null;
            GC.Collect(GC.MaxGeneration);
            GC.WaitForPendingFinalizers();
        }

        public string BackupFileName
        {
            get
            {
                // Same directory and base name with a ".bak" extension, e.g. "C:\d\app.db" gives
                // "C:\d\app.bak".
                return Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName)) + ".bak";
            }
        }
        public void BackupRotate()
        {
            // Overwrites the single .bak file on every call.
            Backup(BackupFileName, true);
        }
        public void Backup()
        {
            // Example: "C:\d\app.db" gives "C:\d\app_yyyyMMddHHmmss.db". Overwrite is off, so a
            // second backup within the same second fails to copy, and Backup ignores that failure.
            var backupFile = Path.Combine(Path.GetDirectoryName(FileName), Path.GetFileNameWithoutExtension(FileName));
            backupFile = backupFile + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + Path.GetExtension(FileName);
            Backup(backupFile, false);
        }
        public void Backup(string toFileName)
        {
            Backup(toFileName, true);
        }
        public void Backup(string toFileName, bool allowOverwrite)
        {
            // Does nothing when the database file is missing. Copy errors are swallowed, so
            // callers get no sign that the copy failed.
            if (this.Exists)
            {
                Close();
                try
                {
                    File.Copy(this.FileName, toFileName, allowOverwrite);
                }
                catch (Exception) { }
            }
        }
        public void RestoreBackup()
        {
            // Copies the .bak file over the database file. It is a no-op without a backup, and
            // copy errors are ignored. The connection stays closed until the next query reopens
            // it.
            if (ExistsBackup)
            {
                Close();
                try
                {
                    File.Copy(BackupFileName, fileName, true);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// The transaction belongs to the shared connection. Commands from CreateCommand only pick
        /// up TransactionScope transactions, so pass this one explicitly, e.g. to
        /// ExecuteScalarString(sql, trans).
        /// </summary>
        public DbTransaction BeginTransaction()
        {
            OpenConnection();
            return cn.BeginTransaction();
        }

        /// <summary>
        /// check if given sql returns any row
        /// </summary>
        public bool ExistRow(string sql)
        {
            // ExecuteScalar reads the first column of the first row, and no rows gives null, which
            // means false. A row whose first column is DBNull still counts as true, because
            // DBNull.Value is not null.
            var result = ExecuteScalar(sql);
            if (result == null) return false;
            return true;
        }

        /// <summary>
        /// Null or DBNull gives 0, a SqlTypes wrapper is unwrapped, and anything else goes through
        /// Convert, e.g. a long 3 gives 3.0f. The typed helpers below follow the same pattern with
        /// their own type.
        /// </summary>
        public float ExecuteScalarFloat(string sql)
        {
            float result = 0;
            var val = ExecuteScalar(sql);
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlSingle))
                    result = ((System.Data.SqlTypes.SqlSingle)val).Value;
                else
                    result = Convert.ToSingle(val);
            }
            return result;
        }
        public decimal ExecuteScalarDecimal(string sql)
        {
            decimal result = 0;
            var val = ExecuteScalar(sql);
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlDecimal))
                    result = ((System.Data.SqlTypes.SqlDecimal)val).Value;
                else
                    result = Convert.ToDecimal(val);
            }
            return result;
        }
        public long ExecuteScalarLong(string sql)
        {
            long result = 0;
            var val = ExecuteScalar(sql);
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlInt64))
                    result = ((System.Data.SqlTypes.SqlInt64)val).Value;
                else
                    result = Convert.ToInt64(val);
            }
            return result;
        }
        public int ExecuteScalarInt(string sql)
        {
            int result = 0;
            var val = ExecuteScalar(sql);
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlInt32))
                    result = ((System.Data.SqlTypes.SqlInt32)val).Value;
                else
                    result = Convert.ToInt32(val);
            }
            return result;
        }
        public short ExecuteScalarShort(string sql)
        {
            short result = 0;
            var val = ExecuteScalar(sql);
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlInt16))
                    result = ((System.Data.SqlTypes.SqlInt16)val).Value;
                else
                    result = Convert.ToInt16(val);
            }
            return result;
        }
        public DateTime ExecuteScalarDateTime(string sql)
        {
            // With no value, the result is the SqlDateMin literal rather than DateTime.MinValue.
            var result = LorleTec.Core.Data.SqlLiterals.SqlDateMin;
            var val = ExecuteScalar(sql);
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlDateTime))
                    result = ((System.Data.SqlTypes.SqlDateTime)val).Value;
                else
                    result = Convert.ToDateTime(val);
            }
            return result;
        }
        public string ExecuteScalarString(string sql, DbTransaction trans)
        {
            var result = string.Empty;
            object val;
            using (var command = CreateCommand(sql))
            {
                // The transaction is set only when one is given; otherwise the command keeps any
                // transaction CreateCommand took from the current TransactionScope.
                if (trans != null) command.Transaction = trans;
                // ExecuteScalar(DbCommand) reopens the shared connection if needed and assigns it
                // to the command before running it.
                val = ExecuteScalar(command);
            }
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlString))
                    result = ((System.Data.SqlTypes.SqlString)val).Value;
                else
                    result = Convert.ToString(val);
            }
            return result;
        }
        public string ExecuteScalarString(DbCommand command)
        {
            var result = string.Empty;
            var val = ExecuteScalar(command);
            if (val != null && val != System.DBNull.Value)
            {
                if (val.GetType() == typeof(System.Data.SqlTypes.SqlString))
                    result = ((System.Data.SqlTypes.SqlString)val).Value;
                else
                    result = Convert.ToString(val);
            }
            return result;
        }

        public string ExecuteScalarString(string sql)
        {
            return ExecuteScalarString(sql, null);
        }

        public DataTable Execute(string sql, string tableName)
        {
            DataTable dt = null;
            // An empty name is replaced by "table" only while filling, because the name is set
            // back to tableName afterwards, so the returned table always carries the caller's
            // value.
            if (tableName == "")
                dt = new DataTable("table");
            else
                dt = new DataTable(tableName);
            try
            {
                using (var da = GetAdapter(sql))
                {
                    da.Fill(dt);
                    dt.TableName = tableName;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return dt;
        }
        public DataTable Execute(DbCommand command, string tableName)
        {
            DataTable dt = null;
            if (tableName == "")
                dt = new DataTable("table");
            else
                dt = new DataTable(tableName);
            try
            {
                using (var da = GetAdapter(command.CommandText))
                {
                    // The adapter is built from the command text, then its SelectCommand is
                    // replaced by the caller's command so that command's parameters and
                    // transaction apply.
                    da.SelectCommand = command;
                    da.Fill(dt);
                    dt.TableName = tableName;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return dt;
        }
        public DataTable ExecuteSchema(string sql)
        {
            var result = new DataTable();
            try
            {
                using (var da = GetAdapter(sql))
                {
                    // SchemaType.Source fills columns and key information as the database reports
                    // them, without loading rows.
                    da.FillSchema(result, SchemaType.Source);
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            return result;
        }

        /// <summary>
        /// The returned reader is left open, and the caller must dispose it.
        /// </summary>
        private DbDataReader ExecuteReader(string sql)
        {
            DbDataReader dr = null;
            try
            {
                var cmd = CreateCommand();
                cmd.CommandText = sql;
                dr = cmd.ExecuteReader();
            }
            catch (Exception err)
            {
                throw err;
            }
            return dr;
        }
        private DbDataReader ExecuteReader(DbCommand command)
        {
            // The command is rebound to the shared connection, and the caller owns the returned
            // reader.
            OpenConnection();
            command.Connection = cn;
            return command.ExecuteReader();
        }

        public int ExecuteReader(string commandText, Action<IDataReader> forEachRow, Action<IDataReader> beginRead = null, Action<IDataReader> endRead = null)
        {
            OpenConnection();
            // The command is disposed once reading ends, and the row count from the overload below
            // is returned.
            using (var cmd = cn.CreateCommand())
            {
                cmd.CommandText = commandText;
                return ExecuteReader(cmd, forEachRow, beginRead, endRead);
            }
        }

        public bool ExistsTable(string tableName)
        {
            // OpenConnection sits outside the try, so connection failures propagate rather than
            // reading as false.
            OpenConnection();
            try
            {
                using (var cmd = cn.CreateCommand())
                {
                    // WHERE 1=0 returns no rows, so the query only checks that the table can be
                    // selected. Any exception, including one for a missing table, yields false.
                    cmd.CommandText = string.Format("SELECT * FROM {0} WHERE 1=0", tableName);
                    ExecuteReader(cmd, r => { });
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public int ExecuteReader(IDbCommand command, Action<IDataReader> forEachRow, Action<IDataReader> beginRead = null, Action<IDataReader> endRead = null)
        {
            // beginRead runs once before the first row's forEachRow, and endRead runs after the
            // last row while the reader is still open. Neither runs when there are no rows.
            // Example: 3 rows give beginRead once, forEachRow three times, endRead once, and a
            // return of 3.
            var count = 0;
            OpenConnection();
            command.Connection = cn;
            using (var dr = command.ExecuteReader())
            {
                while (dr.Read())
                {
                    if (count == 0 && beginRead != null) beginRead(dr);
                    count++;
                    forEachRow(dr);
                }
                if (count > 0 && endRead != null) endRead(dr);
            }
            return count;
        }

        public int ExecuteNonQuery(string sql)
        {
            using (var command = CreateCommand())
            {
                command.CommandText = sql;
                return ExecuteNonQuery(command);
            }
        }
        public int ExecuteNonQuery(IDbCommand command)
        {
            // No connection is opened or assigned here, so the command must come from
            // CreateCommand or already have an open connection.
            return command.ExecuteNonQuery();
        }
        public object ExecuteScalar(string sql)
        {
            object obj = null;
            try
            {
                // CreateCommand opens the connection and attaches any TransactionScope transaction
                // before the query runs.
                using (var command = CreateCommand())
                {
                    command.CommandText = sql;
                    obj = command.ExecuteScalar();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return obj;
        }
        public object ExecuteScalar(DbCommand command)
        {
            OpenConnection();
            command.Connection = cn;
            return command.ExecuteScalar();
        }
        public T ExecuteScalar<T>(string sql, T defaultValue = default(T))
        {
            using (var cmd = CreateCommand(sql))
            {
                return ExecuteScalar<T>(cmd, defaultValue);
            }
        }
        public T ExecuteScalar<T>(DbCommand command, T defaultValue = default(T))
        {
            var obj = ExecuteScalar(command);
            // Null or DBNull returns defaultValue; otherwise Convert.ChangeType converts, e.g. a long
            // 5 with T as int gives 5. A nullable T such as int? throws InvalidCastException for a
            // non-null value.
            if (obj == DBNull.Value || obj == null) return defaultValue;
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        public void OpenConnection()
        {
            // The connection is created lazily and reused until Close. Enlistment is requested on
            // every call while a TransactionScope is current.
            if (cn == null) cn = DataProvider.CreateConnection(ConnectionString);
            if (cn.State == ConnectionState.Closed)
            {
                cn.Open();
            }
            if (One.Core.Data.TransactionScope.Current != null)
                One.Core.Data.TransactionScope.Current.EnlistDbConnection(cn);
        }

        public DbCommand CreateCommand()
        {
            return this.CreateCommand("");
        }
        public DbCommand CreateCommand(string sql, params object[] args)
        {
            OpenConnection();
            var command = cn.CreateCommand();
            command.CommandType = CommandType.Text;
            command.CommandText = sql;
            if (One.Core.Data.TransactionScope.Current != null)
                command.Transaction = One.Core.Data.TransactionScope.Current.GetActiveTransaction(cn);

            // Each argument becomes a positional parameter named @p0, @p1 and so on, so the SQL
            // must use these names. For example, CreateCommand("SELECT * FROM t WHERE id=@p0", 5)
            // binds 5 to @p0.
            int cnt = 0;
            foreach (var arg in args)
            {
                var par = command.CreateParameter();
                par.ParameterName = "@p" + cnt.ToString();
                par.Value = arg;
                command.Parameters.Add(par);
                cnt++;
            }
            return command;
        }
        public DbDataAdapter GetAdapter(string sql)
        {
            OpenConnection();
            return DataProvider.CreateDataAdapter(sql, cn);
        }
        public DbDataAdapter GetAdapterCommand(string sql, DataColumnCollection columns, params string[] primaryKey)
        {
            var result = GetAdapter(sql);
            // The columns are copied to an array for the CommandBuilder, which is constructed
            // against the adapter. When a TransactionScope is current, the lines below read its
            // InsertCommand, UpdateCommand and DeleteCommand, so these must be set by then.
            var cols = new DataColumn[columns.Count];
            columns.CopyTo(cols, 0);
            new BriraRa.Data.CommandBuilder(DataProvider, result, cols, primaryKey);
            //assign transaction to the generated commands if any
            if (One.Core.Data.TransactionScope.Current != null)
            {
                var trans = One.Core.Data.TransactionScope.Current.GetActiveTransaction(result.SelectCommand.Connection);
                result.InsertCommand.Transaction = trans;
                result.UpdateCommand.Transaction = trans;
                result.DeleteCommand.Transaction = trans;
            }
            return result;
        }
        public void RepairDatabase()
        {
            Close();
            try
            {
                // The compacted copy goes to a "\Temp" folder under the current drive root,
                // keeping the database's file name.
                var compactFile = Path.Combine("\\Temp", Path.GetFileName(fileName));
                if (DataProvider.CompactDatabase(ConnectionString, compactFile))
                {
                    // The original is moved to the first free name among ".old", ".old.1",
                    // ".old.2" and so on, then the compacted file takes its place and the moved
                    // original is deleted. For example, if "x.db.old" exists, "x.db.old.1" is
                    // used.
                    var file = fileName + ".old";
                    var count = 1;
                    while (File.Exists(file))
                    {
                        file = fileName + ".old." + count.ToString();
                        count++;
                    }
                    File.Move(fileName, file);
                    File.Move(compactFile, fileName);
                    File.Delete(file);
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Reopens the connection even when compaction fails or throws.
                this.OpenConnection();
            }

        }
    }
}
