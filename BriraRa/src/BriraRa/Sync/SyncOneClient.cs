/*
 * Implements the client side of a session-based sync protocol and builds the colon-separated
 * SHA-256 credential strings that the protocol requests carry. SyncOneClient wraps each protocol
 * step in a text action: open a session, begin an upload or download, transfer files, commit, then
 * close. These actions are built from the shared SyncOptions and the current SyncSession ids. File
 * transfers go through retry loops capped by MAX_FILE_RETRY. Uploads are confirmed by a byte count
 * echoed back by the server. Downloads are checked against an MD5 hash carried in the local file
 * name. Progress and phase changes are reported through OnUpdateStatus and the Sync* events.
 */
using System;
using System.Collections.Generic;
using LorleTec.Core;
using LorleTec.Core.Archive;
using System.IO;
using LorleTec.Core.Net;
using LorleTec.Sync.Common;
using LorleTec.Core.Net.SocketServer;
using LorleTec.Sync.SQLite.Subscriber;
using One.Sync;
using One.Common.SyncActions;
using One.Common.Data;
using One.Common.Constants;
using One.Core;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Linq;
using ProgressEventArgs = LorleTec.Core.Net.SocketServer.ProgressEventArgs;

namespace BriraRa.Sync {
	public static class SyncBriraRaCredentials {
		/// <summary>
		/// Returns "SHA256:{ticks}:{CodAge}:{hex}:{CodAz}", where hex is the SHA-256 of the decimal
		/// tick count followed by the profile password, so the server can recompute the hash from
		/// the ticks it receives.
		/// </summary>
		public static string Create() {
			long ticks = DateTime.Now.Ticks;
			string hash = ticks.ToString() + Application.Current.CurrentProfile.Password;

			// The credential is split on colons, so an agent code consisting of a single colon is
			// refused before anything is sent.
			if (Application.Current.CurrentProfile.CodAge == ":")
				throw new InvalidDataException(String.Format("Non è possibile utilizzare il carattere : (due punti) come codice agente in BriraRa"));

			return $"SHA256:{ticks}:{Application.Current.CurrentProfile.CodAge}:{ByteArrayToString(HashData(hash))}:{Application.Current.CurrentProfile.CodAz}";
		}

		/// <summary>
		/// Same scheme as Create but with the fixed user "Administrator" and no company field; if
		/// Current or Options is null the concatenation adds nothing, so only the tick count is
		/// hashed.
		/// </summary>
		public static string LogMessageCredentials() {
			long ticks = DateTime.Now.Ticks;
			string hash = ticks.ToString() + Application.Current?.Options?.LogMessagePassword;

			return $"SHA256:{ticks}:Administrator:{ByteArrayToString(HashData(hash))}";
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of the input and always returns a 32-byte SHA-256 digest.
		/// </summary>
		static byte[] HashData(string inputData) {
			byte[] hashValue;
			byte[] message = Encoding.UTF8.GetBytes(inputData);

			using(System.Security.Cryptography.SHA256Managed hashString = new System.Security.Cryptography.SHA256Managed())
				hashValue = hashString.ComputeHash(message);

			return hashValue;
		}

		/// <summary>
		/// Formats each byte as two uppercase hex digits, so a 32-byte digest becomes a
		/// 64-character string.
		/// </summary>
		static string ByteArrayToString(byte[] ba) {
			StringBuilder hex = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				hex.AppendFormat("{0:X2}", b);

			return hex.ToString();
		}
	}

	/// <summary>
	/// Base for concrete sync clients: holds the parsed server endpoint and options, and provides
	/// protocol requests, file transfer with retries and status reporting for subclasses to
	/// orchestrate.
	/// </summary>
	public abstract class SyncOneClient : OneClient {
		protected const int COMMAND_SLEEP = 100;
		protected SyncOptions syncOptions;
		/// <summary>
		/// Cap on passes for both the upload retry loop and the download save loop.
		/// </summary>
		protected const int MAX_FILE_RETRY = 5;

		public event EventHandler SyncStarted;
		public event EventHandler SyncDataUploadStarted;
		public event EventHandler SyncDataUploadTerminated;
		public event EventHandler SyncDataDownloadStarted;
		public event EventHandler SyncDataDownloadTerminated;
		public event EventHandler<SyncTerminatedEventArgs> SyncTerminated;
		public event EventHandler SyncSessionReadOnly;
		public event EventHandler<SyncSessionEventArgs> SyncSysTableCreated;

		public string ServerAddress { get; protected set; }
		public int ServerPort { get; protected set; }
		public string RemoteUrl { get; protected set; }

		protected void OnSyncStarted() {
			if (SyncStarted != null)
				SyncStarted(this, EventArgs.Empty);
		}

		/// <summary>
		/// When set, replaces the default "Trasferimento in corso" prefix in UpdateStatus messages.
		/// </summary>
		protected string downloadMessage = "";

		/// <summary>
		/// Parses ServerAddress as "host" or "host:port"; for example "srv:9000" gives port 9000,
		/// while "srv" falls back to DEFAULT_SERVER_PORT from the base class.
		/// </summary>
		protected SyncOneClient(SyncOptions syncOptions) {
			this.syncOptions = syncOptions;
			string[] server = syncOptions.ServerAddress.Split(':');
			// Three or more colon-separated parts, as in "a:b:c", are rejected here.
			if (server.Length != 1 && server.Length != 2)
				throw new ArgumentException(String.Format("l'indirizzo {0} del server One non è valido (es. indirizzo:porta)", syncOptions.ServerAddress));

			ServerAddress = server[0];
			if (server.Length == 2) {
				int serverPort;
				if (Conversions.TryParseInt(server[1], out serverPort)) {
					ServerPort = serverPort;
				}
				else {
					throw new ArgumentException(String.Format("la porta '{0}' specificata non è valida", server[1]));
				}
			}
			else {
				ServerAddress = server[0];
				ServerPort = DEFAULT_SERVER_PORT;
			}
		}

		protected virtual void OnSessionReadOnly() {
			if (SyncSessionReadOnly != null)
				SyncSessionReadOnly(this, EventArgs.Empty);
		}

		/// <summary>
		/// Opens a fresh MessageClient for the call and disposes it afterwards, so no connection is
		/// kept between calls.
		/// </summary>
		public virtual string Echo(string message) {
			using (var client = new MessageClient(ServerAddress, ServerPort)) {
				return Echo(client, message);
			}
		}

		/// <summary>
		/// Times three echo round trips on one connection and returns the mean in milliseconds;
		/// integer division runs before the conversion to double, so 250 ms total gives 83.
		/// </summary>
		public virtual double MessagePing() {
			try {
				Stopwatch stopwatch = new Stopwatch();
				using (var client = new MessageClient(ServerAddress, ServerPort)) {
					stopwatch.Start();
					for (int i = 0; i < 3; i++) {
						string msg = $"MOBILE PING: {i}";
						var response = SendTextAction(client, "echo", msg, 5000);
						var doc = new XmlDocument();
						doc.LoadXml(response.Data);
						string responseMsg = doc.FirstChild?.InnerText;
						// Each reply must echo back exactly the numbered text that was sent,
						// otherwise the ping fails.
						if (responseMsg != msg)
							throw new InvalidDataException($"Expected {msg}, received {responseMsg}");
					}
					stopwatch.Stop();
				}
				return stopwatch.ElapsedMilliseconds / 3L;
			}
			catch {
				throw;
			}
		}

		/// <summary>
		/// The reply's &lt;active&gt; text goes through Boolean.Parse; when the tag is missing the
		/// empty default makes Parse throw a FormatException rather than return false.
		/// </summary>
		public virtual bool IsLicenseActive(string productLine) {
			using (var client = new MessageClient(ServerAddress, ServerPort)) {
				var actionResponse = SendTextAction(client, "license-info", String.Format("<parameters><credential>{0}</credential><az>{1}</az><pubid>{2}</pubid><partid>{3}</partid>" +
					"<product-line>{4}</product-line><subscriberpartid>{5}</subscriberpartid></parameters>", syncOptions.Credentials, syncOptions.Azienda,
					syncOptions.PubbId, syncOptions.PartId, productLine, syncOptions.SubscriberPartId), 30000, 5);

				return Boolean.Parse(XmlInnerTextSimple(actionResponse.Data, "active"));
			}
		}

		/// <summary>
		/// Only ClientAgent is percent-encoded with Uri.EscapeDataString; if &lt;count&gt; is
		/// absent or not an integer, Count keeps its default value.
		/// </summary>
		public virtual QuerySyncQueueResponse SendActionQuerySyncQueue(MessageClient client) {
			var parameters = $"<parameters><credential>{syncOptions.Credentials}</credential><az>{syncOptions.Azienda}</az><pubid>{syncOptions.PubbId}</pubid>" +
				$"<partid>{syncOptions.PartId}</partid><codage>{syncOptions.CodAge}</codage><client-agent>{Uri.EscapeDataString(syncOptions.ClientAgent)}</client-agent>" +
				$"<subscriberpartid>{syncOptions.SubscriberPartId}</subscriberpartid></parameters>";
			var actionResponse = SendTextAction(client, "query-sync-queue", parameters, 60000, 5);
			QuerySyncQueueResponse response = new QuerySyncQueueResponse();
			if (int.TryParse(XmlInnerTextSimple(actionResponse.Data, "count"), out int count))
				response.Count = count;

			return response;
		}

		protected virtual ActionResponseText SendSyncOpen(MessageClient client, SyncOptions syncOptions, string userAgent) {
			return SendSyncOpen(client, syncOptions, userAgent, 30000);
		}

		/// <summary>
		/// The opening request carries the protocol number, credential, company, publication and
		/// participant ids, device, product line, subscriber schema version and user agent.
		/// </summary>
		protected virtual ActionResponseText SendSyncOpen(MessageClient client, SyncOptions syncOptions, string userAgent, int responseTimeout) {
			return SendTextAction(client, "sync-open", String.Format("<parameters><proto>{0}</proto><credential>{1}</credential><az>{2}</az><pubid>{3}</pubid><partid>{4}</partid><deviceid>{5}</deviceid>" +
				"<productline>{6}</productline><subscriberschemaver>{7}</subscriberschemaver><useragent>{8}</useragent><subscriberpartid>{9}</subscriberpartid></parameters>", syncOptions.Proto, syncOptions.Credentials, syncOptions.Azienda,
				syncOptions.PubbId, syncOptions.PartId, syncOptions.DeviceId, syncOptions.ProductLine, syncOptions.SubscriberSchemaVer, userAgent, syncOptions.SubscriberPartId), responseTimeout, 3);
		}

		protected virtual ActionResponseText SendSyncClose(MessageClient client, SyncSession session) {
			return SendTextAction(client, "sync-close", String.Format("<parameters><session-id>{0}</session-id></parameters>", session.Id), 30000);
		}

		protected virtual ActionResponseText SendSyncClose(MessageClient client, SyncSession session, int responseTimeout) {
			return SendTextAction(client, "sync-close", String.Format("<parameters><session-id>{0}</session-id></parameters>", session.Id), responseTimeout);
		}

		protected virtual ActionResponseText SendSyncCommit(MessageClient client, SyncSession session, string transactionId) {
			return SendSyncCommit(client, session, transactionId, 60000);
		}

		protected virtual ActionResponseText SendSyncCommit(MessageClient client, SyncSession session, string transactionId, int responseTimeout) {
			return SendTextAction(client, "sync-commit", String.Format("<parameters><session-id>{0}</session-id><transaction-id>{1}</transaction-id></parameters>", session.Id, transactionId), responseTimeout, 3);
		}

		/// <summary>
		/// Uploads always send an empty table name and use the session's MaxSyncDataId as the upper
		/// bound of the data sent.
		/// </summary>
		protected virtual ActionResponseText SendSyncBeginUpload(MessageClient client, SyncSession session, TableFilesGroup uploadGroup) {
			return SendSyncBeginUpload(client, session, uploadGroup, 10000);
		}

		protected virtual ActionResponseText SendSyncBeginUpload(MessageClient client, SyncSession session, TableFilesGroup uploadGroup, int responseTimeout) {
			return SendTextAction(client, "sync-begin-upload", String.Format("<parameters><session-id>{0}</session-id><group-name>{1}</group-name><table-name>{2}</table-name>" +
				"<to-sync-data-id>{3}</to-sync-data-id></parameters>", session.Id, uploadGroup.Name, "", session.MaxSyncDataId), responseTimeout, 5);
		}

		/// <summary>
		/// The file and group overloads differ only in which of group-name or table-name is filled;
		/// the other is sent empty, and the default timeout is 600000 ms.
		/// </summary>
		protected virtual ActionResponseText SendSyncBeginDownload(MessageClient client, SyncSession session, TableFile downloadFile) {
			return SendSyncBeginDownload(client, session, "", downloadFile.Name, 600000);
		}

		protected virtual ActionResponseText SendSyncBeginDownload(MessageClient client, SyncSession session, TableFile downloadFile, int responseTimeout) {
			return SendSyncBeginDownload(client, session, "", downloadFile.Name, responseTimeout);
		}

		protected virtual ActionResponseText SendSyncBeginDownload(MessageClient client, SyncSession session, TableFilesGroup downloadGroup) {
			return SendSyncBeginDownload(client, session, downloadGroup.Name, "", 600000);
		}

		protected virtual ActionResponseText SendSyncBeginDownload(MessageClient client, SyncSession session, TableFilesGroup downloadGroup, int responseTimeout) {
			return SendSyncBeginDownload(client, session, downloadGroup.Name, "", responseTimeout);
		}

		ActionResponseText SendSyncBeginDownload(MessageClient client, SyncSession session, string downloadGroupName, string downloadTableName) {
			return SendSyncBeginDownload(client, session, downloadGroupName, downloadTableName, 600000);
		}

		/// <summary>
		/// Downloads start after session.PrecSyncDataId and pass IsInit so the server can tell an
		/// initial load from an incremental one.
		/// </summary>
		ActionResponseText SendSyncBeginDownload(MessageClient client, SyncSession session, string downloadGroupName, string downloadTableName, int responseTimeout) {
			return SendTextAction(client, "sync-begin-download", String.Format("<parameters><session-id>{0}</session-id><is-init>{1}</is-init><group-name>{2}</group-name><table-name>{3}</table-name>" +
				"<from-sync-data-id>{4}</from-sync-data-id></parameters>", session.Id, session.IsInit, downloadGroupName, downloadTableName, session.PrecSyncDataId), responseTimeout, 5);
		}

		protected virtual void OnSyncDataUploadTerminated() {
			if (SyncDataUploadTerminated != null)
				SyncDataUploadTerminated(this, EventArgs.Empty);
		}

		/// <summary>
		/// Creates four sync bookkeeping tables: SysSyncConflict, SysSyncData with three indexes,
		/// SysSyncSub, and SysSyncSubState keyed on (PartId, Tabella). The statements have no IF
		/// NOT EXISTS clause.
		/// </summary>
		protected virtual void CreateSytemTables(LocalStorage storage) {
			string table = "CREATE TABLE [SysSyncConflict](";
			table += "[Id] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,";
			table += "[SessionId] varchar(50) NOT NULL COLLATE NOCASE,";
			table += "[SyncDataId] bigint NOT NULL,";
			table += "[PartId] varchar(32) NULL COLLATE NOCASE,";
			table += "[Tabella] varchar(20) NULL COLLATE NOCASE,";
			table += "[DataIns] datetime NULL,";
			table += "[ErrCod] int NULL,";
			table += "[ErrMes] varchar(100) NULL COLLATE NOCASE,";
			table += "[Dati] text NULL";
			table += ")";
			storage.ExecuteNonQuery(table);

			table = "CREATE TABLE [SysSyncData] (";
			table += "[Id] INTEGER  NOT NULL PRIMARY KEY AUTOINCREMENT,";
			table += "[PubId] smallint  NOT NULL,";
			table += "[Tabella] varchar(20)  NOT NULL COLLATE NOCASE,";
			table += "[GuidRec] uniqueidentifier NOT NULL,";
			table += "[VerRec] bigint NULL,";
			table += "[PrecVerRec] bigint NULL,";
			table += "[DataIns] datetime NOT NULL,";
			table += "[Oper] tinyint NOT NULL,";
			table += "[Transact] int NULL,";
			table += "[ConflictId] bigint NULL,";
			table += "[Data] varchar(512) NULL COLLATE NOCASE";
			table += ")";
			storage.ExecuteNonQuery(table);
			storage.ExecuteNonQuery("CREATE INDEX \"IX_SysSyncData_PubId\" on SysSyncData (PubId ASC)");
			storage.ExecuteNonQuery("CREATE INDEX \"IX_SysSyncData_Tabella\" on SysSyncData (Tabella ASC)");
			storage.ExecuteNonQuery("CREATE INDEX \"IX_SysSyncData_Oper\" on SysSyncData (Oper ASC)");

			table = "CREATE TABLE [SysSyncSub] (";
			table += "[PartId] varchar(32) NOT NULL PRIMARY KEY COLLATE NOCASE,";
			table += "[Guid] uniqueidentifier ROWGUIDCOL NOT NULL,";
			table += "[StaRec] tinyint NULL,";
			table += "[DataIns] datetime NULL,";
			table += "[DataMod] datetime NULL,";
			table += "[UidIns] varchar(20) NULL COLLATE NOCASE,";
			table += "[UidMod] varchar(20) NULL COLLATE NOCASE,";
			table += "[PubId] smallint NULL,";
			table += "[DataScad] datetime NULL";
			table += ")";
			storage.ExecuteNonQuery(table);

			table = "CREATE TABLE [SysSyncSubState] (";
			table += "[PartId] varchar(32) NOT NULL COLLATE NOCASE,";
			table += "[Tabella] varchar(20) NOT NULL COLLATE NOCASE,";
			table += "[Guid] uniqueidentifier ROWGUIDCOL NOT NULL,";
			table += "[StaRec] tinyint NULL,";
			table += "[DataIns] datetime NULL,";
			table += "[DataMod] datetime NULL,";
			table += "[UidIns] varchar(20) NULL COLLATE NOCASE,";
			table += "[UidMod] varchar(20) NULL COLLATE NOCASE,";
			table += "[UltSyncDataId] bigint NULL,";
			table += "[UltDataSync] datetime NULL,";
			table += "CONSTRAINT PK_SysSyncSubState PRIMARY KEY(";
			table += "\t[PartId],";
			table += "\t[Tabella]";
			table += ")";
			table += ")";
			storage.ExecuteNonQuery(table);
		}

		protected void OnSyncSysTableCreated(SyncSessionEventArgs e) {
			if (SyncSysTableCreated != null)
				SyncSysTableCreated(this, e);
		}

		protected virtual void OnSyncDataDownloadStarted() {
			if (SyncDataDownloadStarted != null)
				SyncDataDownloadStarted(this, EventArgs.Empty);
		}

		/// <summary>
		/// Builds a percentage plus total-size message; for example Received 500000 of Count
		/// 2000000 is over 512 KiB, so it gives "1.91 MB: 25%".
		/// </summary>
		protected void UpdateStatus(ProgressEventArgs e) {
			double curr = Math.Round(((double)e.Received / (double)e.Count) * 100.0);
			double v;
			String unita;
			// Thresholds: above 524288 bytes the size is shown in MB, above 512 in KB, otherwise
			// in bytes, each rounded to two decimals.
			if (e.Count > 512 * 1024) {
				unita = "MB";
				v = Math.Round(e.Count / 1048576.0, 2);
			}
			else if (e.Count > 512) {
				unita = "KB";
				v = Math.Round(e.Count / 1024.0, 2);
			}
			else {
				unita = "B";
				v = e.Count;
			}

			string msg;
			if (String.IsNullOrEmpty(downloadMessage)) {
				msg = String.Format("Trasferimento in corso di {1} {2}: {0}%", curr, v, unita);
			}
			else {
				msg = String.Format("{3} {1} {2}: {0}%", curr, v, unita, downloadMessage);
			}
			OnUpdateStatus(msg);
		}

		/// <summary>
		/// Counts conflicts for the session and subscriber whose ErrCod is below 1000; the values
		/// are formatted through Conversions.ToSql.
		/// </summary>
		protected virtual int CountConflictedRows(string sessionId) {
			string q = String.Format("select count(*) from SysSyncConflict where SessionId = {0} and PartId = {1} and ErrCod < 1000",
				Conversions.ToSql(sessionId),
				Conversions.ToSql(syncOptions.SubscriberPartId));

			return syncOptions.Storage.ExecuteScalarInt(q);
		}

		protected string XmlInnerTextSimple(string data, string tag) {
			return XmlInnerTextSimple(data, tag, "");
		}

		/// <summary>
		/// Plain string search rather than XML parsing: only the first "&lt;tag&gt;" without
		/// attributes counts, and for "&lt;count&gt;7&lt;/count&gt;" the start moves past
		/// "&lt;count&gt;" to give "7". When the closing tag is missing, defaultValue is returned.
		/// </summary>
		protected string XmlInnerTextSimple(string data, string tag, string defaultValue) {
			string result = defaultValue;
			int index = data.IndexOf(String.Format("<{0}>", tag));
			if (index >= 0) {
				index += tag.Length + 2;
				int endIndex = data.IndexOf(String.Format("</{0}>", tag), index);
				if (endIndex >= index) {
					result = data.Substring(index, endIndex - index);
				}
			}
			return result;
		}

		/// <summary>
		/// Maps protocol action ids to Italian labels shown to the user; unknown ids fall through
		/// to the base class.
		/// </summary>
		protected override string GetActionIdTextForUser(string actionId) {
			switch (actionId) {
				case "sync-open": {
						return "apertura sessione";
					}
				case "sync-begin-download": {
						return "preparazione ricezione";
					}
				case "sync-download-file": {
						return "ricezione file dati";
					}
				case "sync-begin-upload": {
						return "preparazione invio dati";
					}
				case "sync-upload-file": {
						return "invio file dati";
					}
				case "sync-commit": {
						return "completamento operazione";
					}
				case "sync-close": {
						return "chiusura sessione";
					}
				case "create-xedocument": {
						return "creazione documento xe";
					}
				case "close-work-shift": {
						return "fine turno";
					}
				case "download-resource-files": {
						return "ricezione file di supporto";
					}
				case "sync-queue-status":
					return "stato elaborazione server";
				default: {
						return base.GetActionIdTextForUser(actionId);
					}
			}
		}

		protected virtual void OnSyncDataUploadStarted() {
			if (SyncDataUploadStarted != null)
				SyncDataUploadStarted(this, EventArgs.Empty);
		}

		protected virtual void OnSyncDataDownloadTerminated() {
			if (SyncDataDownloadTerminated != null)
				SyncDataDownloadTerminated(this, EventArgs.Empty);
		}

		protected virtual void OnSyncTerminated(SyncTerminatedEventArgs e) {
			if (SyncTerminated != null)
				SyncTerminated(this, e);
		}

		/// <summary>
		/// Picks every file in SessionPathOut starting with "{subTransactionId}_" and makes up to
		/// MAX_FILE_RETRY passes. Each pass resends only the files the previous one reported as
		/// corrupted.
		/// </summary>
		protected virtual void UploadFiles(MessageClient client, SyncSessionBase session, string pubTransactionId, string subTransactionId) {
			List<string> files = new List<string>(Directory.GetFiles(session.SessionPathOut, subTransactionId + "_*"));
			for (int retry = 0; files.Count != 0 && retry < MAX_FILE_RETRY; retry++) {
				if (retry > 0)
					OnUpdateStatus("(tentativo {0}/{1}: {2} files)", (retry + 1).ToString(), MAX_FILE_RETRY.ToString(), files.Count.ToString());

				files = UploadFiles(client, session, pubTransactionId, subTransactionId, files);
			}

			// Files still failing after the last pass abort the upload with a WarningException.
			if (files.Count != 0)
				throw new WarningException("Uno o più files dati risultano corrotti durante l'invio al server, riprovare in un secondo momento");
		}

		/// <summary>
		/// Sends each file in turn and returns the paths whose transfer was not confirmed; an empty
		/// list means every file arrived.
		/// </summary>
		List<string> UploadFiles(MessageClient client, SyncSessionBase session, string pubTransactionId, string subTransactionId, List<string> files) {
			List<string> corruptedFiles = new List<string>();
			int sent;
			sent = 0;

			foreach (var f in files) {
				var filePath = f;
				// Strips the prefix and its underscore, so with subTransactionId "42" the local
				// "42_Clienti.dat" is announced to the server as "Clienti.dat".
				var fileName = Path.GetFileName(filePath).Remove(0, subTransactionId.Length + 1);
				var fileInfo = new FileInfo(f);
				string status = String.Format("<received>{0}</received>", fileInfo.Length);
				sent++;

				OnUpdateStatus("invio file {0}/{1}...", sent.ToString(), files.Count.ToString());
				var response = SendTextAction(client, "sync-upload-file", String.Format("<parameters><session-id>{0}</session-id><transaction-id>{1}</transaction-id>" +
					"<file-name>{2}</file-name><file-length>{3}</file-length></parameters>", session.Id, pubTransactionId, fileName, fileInfo.Length), 30000);

				// The server must answer "<startnow />" before the raw bytes are streamed; any
				// other reply throws SyncNoDataException, which the retry loop does not catch.
				if (!response.Data.Contains("<startnow />")) {
					throw new SyncNoDataException(String.Format("Impossibile inviare il file {0}: {1}", f, response.Data));
				}

				using (var fileStream = File.OpenRead(filePath)) {
					var res = client.Send(fileStream);

					// The reply is decoded as UTF-16 and counts as success only if it echoes
					// "<received>N</received>" with N equal to the local file length.
					var resString = Encoding.Unicode.GetString(res, 0, res.Length);
					if (resString.Contains(status)) {
						OnUpdateStatus("invio file {0}/{1}", sent.ToString(), files.Count.ToString());
						continue;
					}
					else if(resString.Contains($"<status><code>{STATUS_CODE_ERR}</code>")) {
						corruptedFiles.Add(filePath);
						continue;
					}
					else {
						corruptedFiles.Add(filePath);
						continue;
					}
				}
			}
			return corruptedFiles;
		}

		/// <summary>
		/// Stores the file in SessionPathIn under the same "{subTransactionId}_" prefix used for
		/// uploads, with the checksum check enabled.
		/// </summary>
		protected virtual void DownloadFile(MessageClient client, SyncSessionBase session, string pubTransactionId, string subTransactionId, string fileName, int fileNum, int fileCount) {
			OnUpdateStatus("download del file {0}/{1}...", fileNum.ToString(), fileCount.ToString());
			string filePath = Path.Combine(session.SessionPathIn, subTransactionId + "_" + fileName);
			SaveFile(filePath, () => {
				return SendBinaryAction(client, "sync-download-file", String.Format("<parameters><session-id>{0}</session-id><transaction-id>{1}</transaction-id>" +
					"<file-name>{2}</file-name></parameters>", session.Id, pubTransactionId, fileName), 30000, 3);
			});
			OnUpdateStatus("download file {0}/{1} terminato", fileNum.ToString(), fileCount.ToString());
		}

		/// <summary>
		/// Downloads every resource type ("*") into a new temp file and skips the hash check; the
		/// caller receives the temp path.
		/// </summary>
		protected virtual string DownloadResourceFiles(MessageClient client) {
			OnUpdateStatus("download dei file di supporto...");
			string filePath = Path.GetTempFileName();
			string parameters = $"<parameters><user-id>{syncOptions.PartId}</user-id><device-id>{syncOptions.DeviceId}</device-id><subscriberpartid>{syncOptions.SubscriberPartId}</subscriberpartid><resource-type>*</resource-type></parameters>";
			SaveFile(filePath, () => {
				return SendBinaryAction(client, "download-resource-files", parameters, 30000, 3);
			}, false);
			OnUpdateStatus("download dei file di supporto terminato");

			return filePath;
		}

		protected void SaveFile<T>(string fileName, Func<T> sendBinaryAction) where T : ActionResponseBinary {
			SaveFile(fileName, sendBinaryAction, true);
		}

		/// <summary>
		/// Each attempt calls the delegate again and overwrites the file from scratch with
		/// FileMode.Create. The loop stops at the first valid file or after MAX_FILE_RETRY
		/// attempts.
		/// </summary>
		private void SaveFile<T>(string fileName, Func<T> sendBinaryAction, bool checkFileChecksum) where T : ActionResponseBinary {
			bool isFileValid = false;
			for (int retry = 0; isFileValid == false && retry < MAX_FILE_RETRY; retry++) {
				if (retry > 0)
					OnUpdateStatus("(tentativo {0}/{1}: {2})", (retry + 1).ToString(), MAX_FILE_RETRY.ToString(), Path.GetFileName(fileName));

				var response = sendBinaryAction();
				using (var writer = new BinaryWriter(File.Open(fileName, FileMode.Create, FileAccess.Write))) {
					writer.Write(response.Data);
					writer.Flush();
				}

				if (checkFileChecksum)
					isFileValid = CheckHashFile(fileName);
				else
					isFileValid = true;
			}

			if (isFileValid == false)
				throw new WarningException("Uno o più files dati risultano corrotti durante la ricezione dal server, riprovare in un secondo momento");
		}

		/// <summary>
		/// Takes the expected MD5 from the file name: "name_HASH.ext" splits into two parts and
		/// uses HASH. With any other number of parts the expected value stays empty, which no
		/// 32-digit hex digest matches.
		/// </summary>
		private bool CheckHashFile(string fileName) {
			string[] fileSplit = Path.GetFileNameWithoutExtension(fileName).Split('_');
			string serverHash = "";
			if (fileSplit.Length == 2) {
				//file originale server
				serverHash = fileSplit[1];
			}

			string fileHash = ComputeMD5Hash(fileName);

			// Case-insensitive, so uppercase output from ComputeMD5Hash matches a lowercase hash
			// in the name.
			return String.Compare(serverHash, fileHash, true) == 0;
		}

		private static String ComputeMD5Hash(String filename) {
			byte[] buffer;
			var md5 = System.Security.Cryptography.MD5.Create();
			StringBuilder sb = new StringBuilder();
			using (var stream = File.OpenRead(filename)) {
				buffer = md5.ComputeHash(stream);

				foreach(var itm in buffer){
					// PadLeft keeps two digits per byte: 0x0A formats as "A" and is padded to
					// "0A".
					sb.Append(itm.ToString("X").PadLeft(2, '0'));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Extracts each zip entry under ResourceFilesPath, or under the current directory when
		/// that is empty, creating subdirectories as needed.
		/// </summary>
		void UnpackResourceFiles(string pathIn) {
			using (var zip = ZipStorer.Open(pathIn, FileAccess.Read)) {
				var fileEntries = zip.ReadCentralDir();
				string basePath = Path.GetFullPath(String.IsNullOrEmpty(syncOptions.ResourceFilesPath) ? "." : syncOptions.ResourceFilesPath);
				// The trailing separator makes the prefix test match whole directory names, so
				// "/res" does not accept "/resources/x".
				string baseDir = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
				foreach (var fileEntry in fileEntries) {
					string resourceFileName = Path.GetFullPath(Path.Combine(basePath, fileEntry.FilenameInZip));
					// Entries whose resolved full path falls outside the base directory, such as
					// names containing "..", are skipped rather than extracted.
					if (!resourceFileName.StartsWith(baseDir, StringComparison.Ordinal))
						continue;
					string resourceFileDir = Path.GetDirectoryName(resourceFileName);
					if (!Directory.Exists(resourceFileDir))
						Directory.CreateDirectory(resourceFileDir);

					zip.ExtractFile(fileEntry, resourceFileName);
				}
			}
		}
	}
}
