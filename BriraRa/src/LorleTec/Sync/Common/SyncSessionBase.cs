using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using LorleTec.Core.Data;
using LorleTec.Core.Utils;
using LorleTec.Sync.Common.Diagnostic;
using LorleTec.Internal.Core.Data.Virtual.Bindings;

namespace LorleTec.Sync.Common {
    /// <summary>
    /// Holds one sync session's identity, partition and schema settings, one database connection
    /// with its optional transaction, and the events a consumer uses to supply options and SQL
    /// overrides.
    /// </summary>
    public abstract class SyncSessionBase : IDisposable {
        private bool disposed;
		/// <summary>
		/// Chooses the SQL dialect for function tags and the isolation level used by
		/// BeginTransaction.
		/// </summary>
		public enum SQLTypeEnum {
			SQLServer = 0,
			SQLite = 1,
			TipoSQLServer = SQLServer,
		}
		public abstract SQLTypeEnum SQLType { get; }
        public abstract DbConnection CreateConnection(string connectionString);
        public abstract DbCommand CreateCommand(string sql, DbConnection cn);
        /// <summary>
        /// Used by CreateCommand(string) to enlist commands in the current transaction.
        /// </summary>
        protected abstract DbCommand CreateCommand(string sql, DbConnection cn, DbTransaction trans);
        public abstract bool IsDuplicateKeyException(Exception dbex);
        public abstract bool IsInvalidColumnNameException(Exception dbex);

        /// <summary>
        /// Sync session identifier
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Protocol version
        /// </summary>
        public int Proto { get; private set; }

        /// <summary>
        /// Session's directory
        /// </summary>
        public string RootPath { get; private set; }

        /// <summary>
        /// String to access (sistema info) database on SQL Server via .NET
        /// </summary>
        /// <remarks>
        /// It is useful to pass connection string even if connections will never be created
        /// by subordinate components which handle connections by means of public abstract methods.
        /// </remarks>
        public string DbConnectionString { get; private set; }

        protected DbConnection dbConnection { get; set; }
        protected DbTransaction dbTransaction { get; set; }

        /// <summary>
        /// Off-line transaction identifier
        /// </summary>
        public bool Subscribed { get; set; }

        /// <summary>
        /// Ragione sociale
        /// </summary>
        /// <remarks>
        /// Identifies data selection to sync
        /// </remarks>
        public short Az { get; set; }

        /// <summary>
        /// Publication name
        /// </summary>
        /// <remarks>
        /// Name of current publication. Required so that to be able to identify unambigously
        /// a publication in a subscriber context.
        /// </remarks>
        public string PubId { get; set; }

        public bool IsReconciling { get; set; }

        /// <summary>
        /// Schema version number
        /// </summary>
        /// <remarks>
        /// It identifies the db schema on both the sides. 
        /// This field SHALL be set by SyncAgent before
        /// sending (Publisher) and reading (Subscriber) any query data. This is done by properly
        /// initializing <see cref="LorleTec.Sync.Common.DataHolder.Value"/> property .
        /// </remarks>
        public int SubscriberSchemaVer { get; set; }

		/// <summary>
		/// Gets or sets the publisher schema ver.
		/// </summary>
		/// <value>
		/// The publisher schema ver.
		/// </value>
		public int PublisherSchemaVer { get; set; }

        /// <summary>
        /// Gets the publication metadata.
        /// </summary>
        /// <value>
        /// The publication metadata.
        /// </value>
        public PublicationMetadata PublicationMetadata { get; private set; }
        public NamesResolverBase PublicationNamesResolver { get; private set; }

        /// <summary>
        /// Credentials to access bracnh database
        /// </summary>
        public string Credentials { get; set; }

        /// <summary>
        /// Publisher identification string
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Partizione ID
        /// </summary>
        public string SubscriberPartId { get; set; }

        /// <summary>
        /// Partizione ID
        /// </summary>
        internal string SubscriberUid {
            get {
                // The prefix plus DataPartId is cut to 20 characters. A 17-character DataPartId
                // gives 22 characters, so the last two characters of the id are lost.
                string tmpSubscriberUid = string.Format("sync:{0}", DataPartId);

                if (tmpSubscriberUid.Length > 20) {
                    tmpSubscriberUid = tmpSubscriberUid.Substring(0, 20);
                }

                return tmpSubscriberUid;
            }
        }

        /// <summary>
        /// Partizione ID
        /// </summary>
        public string DataPartId { get; set; }

        /// <summary>
        /// User agent identification string
        /// </summary>
        public string UserAgent { get; set; }

        /// <summary>
        /// Force initialization (ie: subscriber loses local changes, doing sync finally subscriber will have same
        /// data it had at the moment of first sync)
        /// </summary>
        public virtual bool ForceInit { get; set; }

        /// <summary>
        /// Last sync dataId
        /// </summary>
        public long PrecSyncDataId { get; set; }

        public long MaxSyncDataId { get; set; }

        /// <summary>
        /// Timestamp of session start time from agent machine
        /// </summary>
        public DateTime DataSync { get; set; }

        /// <summary>
        /// Deadline for sync
        /// </summary>
        public DateTime DataScadSync { get; set; }

        public bool UseTransactionalReconciler { get; set; }

        public List<EventLogMessage> EventLogMessages { get; protected set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="LorleTec.Sync.Common.SyncSessionBase"/> is disposed.
		/// </summary>
		/// <value>
		/// <c>true</c> if disposed; otherwise, <c>false</c>.
		/// </value>
		public bool Disposed {
			get { return disposed; }
		}

		/// <summary>
		/// Fired up when a diagnostic message is sent to consumer
		/// Subclasses can intercept this event to process messages
		/// </summary>
		public event EventHandler<DiagnosticEventArgs> DiagnosticMessageEvent;

		/// <summary>
		/// Fired up when session requires value (from consumer) for a specified option 
		/// (ie: compression flag, compression level, ...).
		/// Synchronization object subclass (ie: SyncSession) can intercept this event 
		/// to provide by itself/overwrites/handle (undefined) option's value
		/// </summary>
		/// <remarks>
		/// Typically event handler must provide info about only those features/options
		/// not defined at compile time and/or option's most appropriate value cannot be
		/// detemined at runtime (ie: compression flag, ...)
		/// </remarks>
		public event EventHandler<OptionEventArgs> GetOptionValueEvent;
        public event EventHandler<CustomizeCommandEventArgs> GetCustomizeCommandEvent;

        /// <summary>
        ///  Main constructor, it stores session relevant metadata.
        /// </summary>
        /// <param name="proto">Protocol version number</param>
        /// <param name="rootPath">Root path, synchronizing files reside there</param>
        /// <param name="connectionString">Database credentials</param>
        public SyncSessionBase(int proto, string rootPath, string connectionString, PublicationMetadata meta, NamesResolverBase namesResolver) : this(proto, NewId(), rootPath, connectionString, meta, namesResolver) { ;}

        private static string NewId() {
            // The id is the hash of a fresh GUID's text and becomes a directory name under
            // PartitionPath.
            string tmpBaseString = System.Guid.NewGuid().ToString();
            return XXHash.CalculateHash(System.Text.ASCIIEncoding.ASCII.GetBytes(tmpBaseString)).ToString();
        }

        public IDictionary<string, string> DataSelectCustomTagsCache = new Dictionary<string, string>();

        public SyncSessionBase(int proto, string id, string rootPath, string connectionString, PublicationMetadata meta, NamesResolverBase namesResolver) {
            this.Proto = proto;
            this.Id = id;
            this.RootPath = rootPath;
            this.DbConnectionString = connectionString;
            this.Subscribed = false;
            this.Az = 0;
            this.PubId = "";
            this.SubscriberPartId = "";
            this.DataPartId = "";
            this.ForceInit = false;
            this.PrecSyncDataId = 0;
            // DataSync uses local time and DataScadSync starts at SqlLiterals.SqlDateMin.
            // MaxSyncDataId and both schema versions stay at zero until set.
            this.DataSync = DateTime.Now;
            this.DataScadSync = SqlLiterals.SqlDateMin;
            this.dbConnection = null;
            this.dbTransaction = null;
			this.UseTransactionalReconciler = false;
			this.EventLogMessages = new List<EventLogMessage>();
            
            PublicationMetadata = meta;
            PublicationNamesResolver = namesResolver;
        }

        /// <summary>
        /// Is this synchronization a subscriber first sync ?
        /// </summary>
        public bool IsInit {
            // True on a first sync (not yet Subscribed), or when ForceInit asks to start over.
            get { return !Subscribed || ForceInit; }
        }

        /// <summary>
        /// Create a ReplicationEvent EventArgs instance and fire the public replication event
        /// </summary>
        public virtual void DiagnosticMessage(object sender, string message) {
			if(DiagnosticMessageEvent != null) {
				DiagnosticMessageEvent(this, new DiagnosticEventArgs(sender, message));
			}
        }

		/// <summary>
		/// Returns the option value.
		/// </summary>
		/// <returns>
		/// The option value.
		/// </returns>
		/// <param name='sender'>
		/// Sender.
		/// </param>
		/// <param name='optionName'>
		/// Option name.
		/// </param>
		/// <param name='defaultValue'>
		/// Default value.
		/// </param>
		public virtual string GetOptionValue(object sender, string optionName, string defaultValue) {
			// Without handlers the default is returned. With handlers, the Value left after all of
			// them have run is returned, and it may be null.
			string returnValue = defaultValue;

			if(GetOptionValueEvent != null) {
				OptionEventArgs e = new OptionEventArgs(optionName, defaultValue);
				GetOptionValueEvent(this, e);
				returnValue = e.Value;
			}

			return returnValue;
        }

        /// <summary>
        /// Lets the consumer customize the sql of a data select
        /// </summary>
        public virtual string GetSqlValue(object sender, DataSelect dataSelect, string sql) {
            // Without handlers the SQL is returned unchanged; otherwise whatever the handlers
            // leave in args.Sql is used.
            if (GetCustomizeCommandEvent != null) {
                CustomizeCommandEventArgs args = new CustomizeCommandEventArgs(dataSelect, sql);
                GetCustomizeCommandEvent(this, args);

                sql = args.Sql;
            }
            return sql;
        }

		/// <summary>
		/// Directory storing data serialized according to current partition
		/// </summary>
		public string PartitionPath {
			get {
                // SubscriberPartId must not be null here. ASCII encoding turns every non-ASCII
                // character into '?' before hashing. With Az 3 the folder is RootPath/3-<hash>.
                string subscriber_id = XXHash.CalculateHash(System.Text.ASCIIEncoding.ASCII.GetBytes(this.SubscriberPartId)).ToString();
                return Path.Combine(RootPath, string.Format("{0}-{1}", this.Az, subscriber_id));
			}
		}

		/// <summary>
		/// Directory storing current session data. Data is structured differently between publication and replica
		/// </summary>
		public string SessionPath {
			// Layout: RootPath/<Az>-<hash>/<Id>, holding In and Out next to tmp/In and tmp/Out.
			get { return Path.Combine(PartitionPath, Id); }
		}

        /// <summary>
        /// Directory storing current session data. Data is structured differently between publication and replica
        /// </summary>
        private string SessionTmpPath {
            get { return Path.Combine(SessionPath, "tmp"); }
        }

		/// <summary>
		/// Directory storing flags representing files to be downloaded
		/// </summary>
		public string SessionPathIn {
			get { return Path.Combine(SessionPath, "In"); }
		}

		/// <summary>
		/// Directory storing files to be uploaded
		/// </summary>
		public string SessionPathOut {
			get { return Path.Combine(SessionPath, "Out"); }
		}

        /// <summary>
        /// Directory storing flags representing files to be downloaded
        /// </summary>
        public string SessionTmpPathIn
        {
            get { return Path.Combine(SessionTmpPath, "In"); }
        }

        /// <summary>
        /// Directory storing files to be uploaded
        /// </summary>
        public string SessionTmpPathOut {
            get { return Path.Combine(SessionTmpPath, "Out"); }
        }

        /// <summary>
        /// Create a connection providing completeness and connection string.
        /// If an external transaction exists 
        /// </summary>
        /// <returns>Database connection</returns>
        protected virtual DbConnection OpenConnection() {
            // One connection is kept per session. It is reopened only when Closed; other states
            // are left as they are.
            if (dbConnection == null) {
                dbConnection = CreateConnection(DbConnectionString);
            }
            if (dbConnection.State == System.Data.ConnectionState.Closed) {
                dbConnection.Open();
            }
            return dbConnection;
        }

        protected virtual void CloseConnection() {
            if (dbConnection != null) {
                // Close and Dispose errors are swallowed so cleanup can run after a failure.
                // Clearing the field makes the next OpenConnection create a new connection.
                try { dbConnection.Close(); }
                catch { }
                try { dbConnection.Dispose(); }
                catch { }
                dbConnection = null;
            }
        }

        public DbCommand CreateCommand(string sql) {
            // Inside a transaction, commands use the transaction's connection. Outside one, an
            // existing connection is reused, and OpenConnection runs only when there is none.
            if (InTransaction) {
                return CreateCommand(sql, dbTransaction.Connection, dbTransaction);
            } else {
                DbConnection tmpConn = dbConnection ?? OpenConnection();
                return CreateCommand(sql, tmpConn);
            }
        }

        public virtual DbTransaction BeginTransaction() {
            //derivate classes should implement here their own transaction lock command
            OpenConnection();
            // A second call returns the current transaction instead of nesting a new one.
            if (!InTransaction) {
                // SQLite gets ReadCommitted; SQL Server gets ReadUncommitted.
                if (SQLType == SQLTypeEnum.SQLite) {
                    dbTransaction = dbConnection.BeginTransaction(System.Data.IsolationLevel.ReadCommitted);
                } else {
                    dbTransaction = dbConnection.BeginTransaction(System.Data.IsolationLevel.ReadUncommitted);
                }
            }
            return dbTransaction;
        }

        public virtual void CommitTransaction() {
            if (InTransaction) {
                // If Commit throws, the lines below do not run, so the transaction stays current
                // for RollbackTransaction.
                dbTransaction.Commit();
                try {
                    dbTransaction.Dispose();
                }
                catch { }
            }
            // The transaction is cleared and the connection closed even when no transaction was
            // open.
            dbTransaction = null;
            CloseConnection();
        }

        public virtual void RollbackTransaction() {
            if (InTransaction) {
                dbTransaction.Rollback();
                try {
                    dbTransaction.Dispose();
                }
                catch { }
            }
            // As in commit, state is cleared and the connection closed even without an open
            // transaction.
            dbTransaction = null;
            CloseConnection();
        }

        public bool InTransaction => dbTransaction != null;

		public void Dispose(){
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~SyncSessionBase() {
			Dispose(false);
		}

		/// <summary>
		/// The base releases its transaction and connection when disposing. disposing is false when called from the finalizer;
		/// subclasses release their own resources.
		/// </summary>
		protected virtual void Dispose(bool disposing){
			if(!disposed){
				if(disposing){
					if(dbTransaction != null){
						try { dbTransaction.Dispose(); }
						catch { }
						dbTransaction = null;
					}
					CloseConnection();
				}
				disposed = true;
			}
		}
    }
}
