// Stand-in for Xamarin's Mono.Data.Sqlite (not served outside Xamarin): the ADO.NET types that the app's
// DataProviderSQLite and the sync session use, handing on to Microsoft.Data.Sqlite. It keeps Mono's ways where
// the callers rest on them: the connection-string words (Version, BinaryGUID, Temp File Directory, no pooling),
// GUIDs bound as 16-byte blobs or, with BinaryGUID=0, as text, values read back as the .NET type of the
// column's declared SQL type, a data adapter, and SqliteException with Mono's SQLiteErrorCode.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Ms = Microsoft.Data.Sqlite;

namespace Mono.Data.Sqlite
{
    public enum SQLiteConfig
    {
        /// <summary>
        /// Mono's enum also names SingleThread and MultiThread; here only Serialized can be passed
        /// to SetConfig.
        /// </summary>
        Serialized = 3,
    }

    public enum SQLiteErrorCode
    {
        /// <summary>
        /// Only Constraint is named here, so any other SQLite result code still casts into
        /// ErrorCode but has no named member, unlike Mono's enum, which names each primary code
        /// such as Busy or Locked.
        /// </summary>
        Constraint = 19,
    }

    public class SqliteException : DbException
    {
        public SqliteException(int errorCode, string message, Exception inner = null)
            : base(message, inner)
        {
            ErrorCode = (SQLiteErrorCode)errorCode;
        }

        public new SQLiteErrorCode ErrorCode { get; }

        /// <summary>Runs the work, giving Microsoft.Data.Sqlite's error as Mono's.</summary>
        internal static T Translated<T>(Func<T> work)
        {
            try
            {
                return work();
            }
            catch (Ms.SqliteException e)
            {
                throw new SqliteException(e.SqliteErrorCode, e.Message, e);
            }
        }
    }

    public class SqliteConnection : Ms.SqliteConnection
    {
        static SqliteConnection()
        {
            SQLitePCL.Batteries_V2.Init();
        }

        /// <summary>Sets SQLite's threading mode; SQLite takes it only before the first connection opens, after
        /// which a request for the mode already in force (the library's serialized default) passes.</summary>
        public static void SetConfig(SQLiteConfig config)
        {
            int rc = SQLitePCL.raw.sqlite3_config((int)config);
            if (rc != 0 && !(config == SQLiteConfig.Serialized && SQLitePCL.raw.sqlite3_threadsafe() == 1))
                throw new SqliteException(rc, "sqlite3_config " + config);
        }

        string tempDirectory;

        public SqliteConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>With BinaryGUID=0 GUIDs are stored as text, else as their 16 bytes.</summary>
        public bool BinaryGuid { get; private set; } = true;

        public override string ConnectionString
        {
            get => base.ConnectionString;
            set => base.ConnectionString = Translate(value);
        }

        // Mono's words into Microsoft.Data.Sqlite's: Version must be 3, BinaryGUID and Temp File Directory are
        // kept by this connection, and pooling is off unless asked for (Mono does not pool).
        string Translate(string connectionString)
        {
            var source = new DbConnectionStringBuilder { ConnectionString = connectionString ?? "" };
            var target = new Ms.SqliteConnectionStringBuilder { Pooling = false };
            BinaryGuid = true;
            tempDirectory = null;
            foreach (string key in source.Keys)
            {
                var value = Convert.ToString(source[key], CultureInfo.InvariantCulture);
                switch (key.Replace(" ", "").ToLowerInvariant())
                {
                    case "version":
                        if (value.Trim() != "3")
                            throw new NotSupportedException("SQLite version " + value);
                        break;
                    case "binaryguid":
                        BinaryGuid = !(value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase));
                        break;
                    case "tempfiledirectory":
                        tempDirectory = value;
                        break;
                    default:
                        // Any other Mono word that Microsoft.Data.Sqlite's builder does not know,
                        // such as DateTimeFormat or Synchronous, makes this indexer throw
                        // ArgumentException, where Mono's connection accepts it.
                        target[key] = source[key];
                        break;
                }
            }
            return target.ConnectionString;
        }

        public override void Open()
        {
            SqliteException.Translated(() => { base.Open(); return true; });
            if (!string.IsNullOrEmpty(tempDirectory))
                using (var cmd = CreateCommand())
                {
                    cmd.CommandText = "PRAGMA temp_store_directory = " + "'" + tempDirectory.Replace("'", "''") + "'";
                    cmd.ExecuteNonQuery();
                }
        }

        public new SqliteCommand CreateCommand()
        {
            return new SqliteCommand(null, this) { Transaction = Transaction };
        }

        protected override DbCommand CreateDbCommand() => CreateCommand();
    }

    public class SqliteCommand : Ms.SqliteCommand
    {
        public SqliteCommand() { }

        public SqliteCommand(SqliteConnection connection) : base(null, connection) { }

        public SqliteCommand(string commandText, SqliteConnection connection) : base(commandText, connection) { }

        // Binds GUIDs the way the connection stores them.
        void BindGuids()
        {
            bool binary = (Connection as SqliteConnection)?.BinaryGuid ?? true;
            foreach (Ms.SqliteParameter p in Parameters)
            {
                // A parameter whose value was never set binds NULL, as in Mono.Data.Sqlite.
                if (p.Value == null)
                    p.Value = DBNull.Value;
                object value = p.Value;
                if (value is Guid g)
                {
                    p.SqliteType = binary ? Ms.SqliteType.Blob : Ms.SqliteType.Text;
                    p.Value = binary ? g.ToByteArray() : g.ToString();
                }
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            BindGuids();
            return SqliteException.Translated(() => new SqliteDataReader(base.ExecuteReader(behavior)));
        }

        public override int ExecuteNonQuery()
        {
            BindGuids();
            return SqliteException.Translated(() => base.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (var reader = ExecuteDbDataReader(CommandBehavior.Default))
                return reader.Read() ? reader.GetValue(0) : null;
        }
    }

    /// <summary>Reads each value as the .NET type of its column's declared SQL type, as Mono.Data.Sqlite does.</summary>
    public class SqliteDataReader : DbDataReader
    {
        readonly Ms.SqliteDataReader reader;

        internal SqliteDataReader(Ms.SqliteDataReader reader)
        {
            this.reader = reader;
        }

        static Type DeclaredType(string declared)
        {
            if (string.IsNullOrEmpty(declared))
                return null;
            var name = declared.Trim('[', ']', ' ');
            int paren = name.IndexOf('(');
            if (paren >= 0)
                name = name.Substring(0, paren).Trim('[', ']', ' ');
            switch (name.ToLowerInvariant())
            {
                case "bigint": case "integer": case "int64": case "long": case "counter": case "identity": return typeof(long);
                case "int": case "int32": return typeof(int);
                case "smallint": case "int16": case "short": return typeof(short);
                case "tinyint": case "byte": return typeof(byte);
                case "bit": case "bool": case "boolean": case "yesno": case "logical": return typeof(bool);
                case "datetime": case "date": case "time": case "timestamp": case "smalldate": case "smalldatetime": return typeof(DateTime);
                case "decimal": case "numeric": case "money": case "currency": return typeof(decimal);
                case "real": case "float": case "double": return typeof(double);
                case "single": return typeof(float);
                case "uniqueidentifier": case "guid": return typeof(Guid);
                case "blob": case "binary": case "varbinary": case "image": case "general": case "oleobject": return typeof(byte[]);
                case "text": case "varchar": case "nvarchar": case "char": case "nchar": case "ntext": case "string":
                case "memo": case "note": case "longtext": case "longchar": case "longvarchar": case "varchar2": case "nvarchar2": return typeof(string);
                default: return null;
            }
        }

        Type ColumnType(int ordinal)
        {
            string declared = null;
            try { declared = reader.GetDataTypeName(ordinal); } catch (InvalidOperationException) { }
            return DeclaredType(declared);
        }

        public override Type GetFieldType(int ordinal)
        {
            var type = ColumnType(ordinal);
            if (type != null)
                return type;
            return reader.HasRows && !reader.IsDBNull(ordinal) ? reader.GetFieldType(ordinal) : typeof(object);
        }

        public override object GetValue(int ordinal)
        {
            if (reader.IsDBNull(ordinal))
                return DBNull.Value;
            var type = ColumnType(ordinal);
            var raw = reader.GetValue(ordinal);
            if (type == null || type == raw.GetType())
                return raw;
            if (type == typeof(Guid))
                return raw is byte[] bytes && bytes.Length == 16 ? new Guid(bytes) : Guid.Parse(Convert.ToString(raw, CultureInfo.InvariantCulture));
            if (type == typeof(DateTime))
                return reader.GetDateTime(ordinal);
            if (type == typeof(decimal))
                return reader.GetDecimal(ordinal);
            if (type == typeof(bool))
                return raw is string s ? bool.Parse(s) : Convert.ToInt64(raw, CultureInfo.InvariantCulture) != 0;
            if (type == typeof(byte[]))
                return raw is string t ? System.Text.Encoding.UTF8.GetBytes(t) : raw;
            return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);
        }

        public override DataTable GetSchemaTable()
        {
            var table = reader.GetSchemaTable();
            if (table != null && table.Columns.Contains(SchemaTableColumn.DataType))
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    var type = DeclaredType(table.Rows[i]["DataTypeName"] as string);
                    if (type != null)
                        table.Rows[i][SchemaTableColumn.DataType] = type;
                }
            return table;
        }

        public override bool Read() => SqliteException.Translated(reader.Read);

        /// <summary>
        /// Unlike Read, this is not passed through SqliteException.Translated, so an error in a
        /// later statement of the command text comes out as Microsoft.Data.Sqlite's SqliteException
        /// rather than Mono's, and a catch on Mono's type misses it.
        /// </summary>
        public override bool NextResult() => reader.NextResult();
        public override int FieldCount => reader.FieldCount;
        public override bool HasRows => reader.HasRows;
        public override bool IsClosed => reader.IsClosed;
        public override int RecordsAffected => reader.RecordsAffected;
        public override int Depth => reader.Depth;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override string GetName(int ordinal) => reader.GetName(ordinal);
        public override int GetOrdinal(string name) => reader.GetOrdinal(name);
        public override string GetDataTypeName(int ordinal) => reader.GetDataTypeName(ordinal);
        public override bool IsDBNull(int ordinal) => reader.IsDBNull(ordinal);
        public override bool GetBoolean(int ordinal) => (bool)Convert.ChangeType(GetValue(ordinal), typeof(bool));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => reader.GetChar(ordinal);
        public override DateTime GetDateTime(int ordinal) => reader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => reader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => reader.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => reader.GetFloat(ordinal);
        /// <summary>
        /// The value is cast just as GetValue returns it, so a GUID held as text in a column not
        /// declared guid or uniqueidentifier, or with no declared type, throws InvalidCastException
        /// here, where Mono's GetGuid parses the text.
        /// </summary>
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => reader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => reader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => reader.GetInt64(ordinal);
        public override string GetString(int ordinal) => reader.GetString(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override System.Collections.IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override void Close() => reader.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                reader.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>Fills a DataTable from a SqliteCommand's reader (Microsoft.Data.Sqlite has no adapter).</summary>
    public class SqliteDataAdapter : DbDataAdapter
    {
        public SqliteDataAdapter(SqliteCommand command)
        {
            SelectCommand = command;
        }

        public SqliteDataAdapter(string commandText, SqliteConnection connection)
            : this(new SqliteCommand(commandText, connection))
        {
        }
    }
}
