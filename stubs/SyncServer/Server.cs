// Replacement for the company's sync server (not in the tree). It speaks the app's framing ('VOMa' header, the
// XML actions, UTF-16LE replies), keeps the company's data in a SQLite database made with the project's own
// table definitions (LorleTec.Sync.One) and filled from seed.sql, builds the download files with the project's own sync
// commands (the same chain the device uses to pack its upload) and loads the uploads into its database.
// The catalogue's images come from its folder catalogue/, the report templates from resources/.
// It stands in for the licence server too, which always refuses: sync-open answers licensed false.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using BriraRa.Constants;
using BriraRa.Data;
using BriraRa.Sync;
using LorleTec.Core.Archive;
using LorleTec.Core.Net.SocketServer;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync.Common;
using LorleTec.Sync.Common.Commands;
using LorleTec.Sync.One;
using LorleTec.Sync.One.Groups;
using LorleTec.Sync.SQLite.Subscriber;
using One.Common.Data;

namespace SyncServer
{
    public class Server : MessageNetwork, IDisposable
    {
        /// <summary>The schema version of the publication (LorleTec.Sync.One).</summary>
        public static readonly int SchemaVer = new LorleTec.Sync.One.PublicationMetadata().SchemaVer;

        readonly string folder;
        readonly object dbLock = new object();
        readonly ConcurrentDictionary<string, DeviceSession> sessions = new ConcurrentDictionary<string, DeviceSession>();
        TcpListener listener;

        public Server(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
            if (!File.Exists(DatabaseFile))
                CreateDatabase();
        }

        public int Port { get; private set; }

        public string DatabaseFile => Path.Combine(folder, "company.db");

        public string ConnectionString => "Data Source=" + DatabaseFile + ";BinaryGUID=0";

        string SessionsPath => Path.Combine(folder, "sessions");

        /// <summary>Listens on 127.0.0.1 (port 0 picks a free one, see Port).</summary>
        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener?.Stop();
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var socket = listener.AcceptSocket();
                    new Thread(() => Serve(socket)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        #region database

        SyncSession NewSession(string id, DeviceSession device)
        {
            var session = new SyncSession(2, id, SessionsPath, ConnectionString, new LorleTec.Sync.One.PublicationMetadata(), new NamesResolver());
            session.Az = device?.Az ?? 1;
            session.PublisherSchemaVer = SchemaVer;
            session.SubscriberSchemaVer = device?.SubscriberSchemaVer ?? SchemaVer;
            session.DataPartId = device?.PartId ?? "";
            session.SubscriberPartId = device?.SubscriberPartId ?? "server";
            session.UserAgent = device?.UserAgent;
            // The publication's selects are written for SQL Server: its IsNull is SQLite's ifnull.
            session.GetCustomizeCommandEvent += (sender, e) => e.Sql = System.Text.RegularExpressions.Regex.Replace(e.Sql, @"\bIsNull\(", "ifnull(", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return session;
        }

        /// <summary>The company's tables as the device has them (the DDL of LorleTec.Sync.One), its sync tables, and the seed.</summary>
        void CreateDatabase()
        {
            using (var session = NewSession("setup", null))
            {
                var subscriber = new SyncSubscriber(session);
                subscriber.CreateSchema(new MobileDownloadGroup(session), new FilesGroup(session), new StatisticsGroup(session), new ProgrGroup(session));
                subscriber.CreateSchema(new LorleTec.Sync.One.Tables.DocStor(session));
                var storage = new LocalStorage(new DataProviderSQLite(), DatabaseFile);
                SystemTables.Create(storage);
                storage.Close();
                string seed = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.sql"));
                using (var cmd = session.CreateCommand(seed))
                    cmd.ExecuteNonQuery();
                session.ReleaseDatabase();
            }
        }

        object Scalar(SyncSession session, string sql, params object[] values)
        {
            using (var cmd = Command(session, sql, values))
            {
                var value = cmd.ExecuteScalar();
                return value == DBNull.Value ? null : value;
            }
        }

        static int Execute(SyncSession session, string sql, params object[] values)
        {
            using (var cmd = Command(session, sql, values))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Does the work in one transaction of the company's database.</summary>
        T InTransaction<T>(string name, Func<SyncSession, T> work)
        {
            lock (dbLock)
                using (var session = NewSession(name, null))
                {
                    session.BeginTransaction();
                    try
                    {
                        T result = work(session);
                        session.CommitTransaction();
                        return result;
                    }
                    catch
                    {
                        session.RollbackTransaction();
                        throw;
                    }
                }
        }

        static System.Data.Common.DbCommand Command(SyncSession session, string sql, params object[] values)
        {
            var cmd = session.CreateCommand(sql);
            for (int i = 0; i < values.Length; i++)
            {
                var p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = values[i] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        #endregion

        #region framing

        /// <summary>Answers the requests of a connection until the device closes it (or sends a bad header).</summary>
        void Serve(Socket socket)
        {
            using (var stream = new NetworkStream(socket, true))
            {
                try
                {
                    while (true)
                        SendMessage(stream, Dispatch(ReadMessage(stream, null), stream));
                }
                catch (IOException) { }
            }
        }

        static string Reply(string action, string data)
        {
            return $"<results><result><name>{action}</name><status><code>OK</code><type></type><message></message></status><data>{data}</data></result></results>";
        }

        static string Error(string action, string type, string message)
        {
            // The client looks for its phrases after the first character of the message.
            return $"<results><result><name>{action}</name><status><code>ERR</code><type>{type}</type><message>{SecurityElement.Escape("Errore: " + message)}</message></status><data></data></result></results>";
        }

        #endregion

        #region actions

        /// <summary>Answers one request of a connection.</summary>
        byte[] Dispatch(byte[] request, Stream stream)
        {
            string action = "";
            try
            {
                var doc = new XmlDocument();
                doc.LoadXml(Encoding.Unicode.GetString(request));
                action = doc.SelectSingleNode("/action/name").InnerText;
                // The parameters' elements by name; one holding elements (the contacts) as its markup.
                var p = new Dictionary<string, string>();
                foreach (XmlElement element in doc.SelectNodes("/action/data/parameters/*"))
                    p[element.Name] = element.FirstChild is XmlElement ? element.InnerXml : element.InnerText;
                object result = Run(action, p, stream);
                return result as byte[] ?? Encoding.Unicode.GetBytes(Reply(action, (string)result));
            }
            catch (ArgumentException ex)
            {
                return Encoding.Unicode.GetBytes(Error(action, "argument", ex.Message));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("{0}: {1}", action, ex);
                return Encoding.Unicode.GetBytes(Error(action, "error", ex.Message));
            }
        }

        DeviceSession Device(Dictionary<string, string> p)
        {
            return sessions.TryGetValue(p["session-id"], out DeviceSession device) ? device : throw new InvalidOperationException("Session not found");
        }

        object Run(string action, Dictionary<string, string> p, Stream stream)
        {
            switch (action)
            {
                case "sync-open": return SyncOpen(p);
                case "sync-begin-download": return BeginDownload(Device(p), p);
                case "sync-download-file": return File.ReadAllBytes(Path.Combine(TransactionPath(p["transaction-id"]), p["file-name"]));
                case "sync-begin-upload": return BeginUpload(Device(p), p);
                case "sync-upload-file": return UploadFile(p, stream);
                case "sync-commit": return Commit(Device(p), p["transaction-id"]);
                case "sync-close":
                    sessions.TryRemove(p["session-id"], out _);
                    return "";
                case "keep-alive": return "";
                case "close-work-shift": return CloseWorkShift(p);
                case "query-sync-queue": return "<count>0</count>";
                case "create-xedocument": return CreateXEDocument(p);
                case "create-contacts": return CreateContacts(p);
                case "log-message":
                    File.AppendAllText(Path.Combine(folder, "log.txt"), $"{DateTime.Now:s} {p["level"]} {p["message"]}{Environment.NewLine}");
                    return "";
                case "license-info": return "<active>false</active>";
                case "download-resource-files": return ResourceFiles();
                case "brirara-get-data": return GetNamedData(p);
                default: throw new ArgumentException("Azione non supportata: " + action);
            }
        }

        /// <summary>Checks the credential against the agent's password; answers the company.</summary>
        short Authenticate(Dictionary<string, string> p)
        {
            short az = short.Parse(p["az"], CultureInfo.InvariantCulture);
            string partId = p["partid"];
            string[] credential = p["credential"].Split(':');
            string password = InTransaction("open", session => (string)Scalar(session, "SELECT Password FROM TbAgenti WHERE Az = @p0 AND Cod = @p1", az, partId));
            if (credential.Length != 5 || credential[0] != "SHA256" || credential[2] != partId || password == null
                || !string.Equals(credential[3], Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(credential[1] + password))), StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Username o Password non validi");
            return az;
        }

        /// <summary>Opens a session of the agent's device; always unlicensed (demo).</summary>
        string SyncOpen(Dictionary<string, string> p)
        {
            var device = new DeviceSession
            {
                Id = "S" + Guid.NewGuid().ToString("N"),
                Az = Authenticate(p),
                PartId = p["partid"],
                SubscriberPartId = p["subscriberpartid"],
                SubscriberSchemaVer = int.Parse(p["subscriberschemaver"], CultureInfo.InvariantCulture),
                UserAgent = p["useragent"],
            };
            sessions[device.Id] = device;
            return $"<session-id>{device.Id}</session-id><licensed>false</licensed><read-only>false</read-only><message></message>" +
                $"<publisherschemaver>{SchemaVer}</publisherschemaver><license-modules></license-modules>";
        }

        /// <summary>A new transaction, with its folder.</summary>
        string NewTransaction()
        {
            string transactionId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(TransactionPath(transactionId));
            return transactionId;
        }

        string TransactionPath(string transactionId) => Path.Combine(folder, "transactions", transactionId);

        /// <summary>
        /// Packs the group (or table) for the device: all its rows on an init, else the changes after
        /// from-sync-data-id, with the same commands the device uses for its upload.
        /// </summary>
        string BeginDownload(DeviceSession device, Dictionary<string, string> p)
        {
            long from = long.Parse(p["from-sync-data-id"], CultureInfo.InvariantCulture);
            bool isInit = bool.Parse(p["is-init"]);
            string transactionId = NewTransaction();
            string path = TransactionPath(transactionId);
            var files = new StringBuilder();
            long to;
            lock (dbLock)
                using (var session = NewSession(transactionId, device))
                {
                    to = Convert.ToInt64(Scalar(session, "SELECT coalesce(max(Id), 0) FROM SysSyncData"));
                    session.Subscribed = !isInit;
                    session.ForceInit = isInit;
                    // On an init the device makes the tables of this publication's schema (from LorleTec.Sync.One's definitions).
                    if (isInit)
                        session.SubscriberSchemaVer = SchemaVer;
                    var resolver = session.PublicationNamesResolver;
                    string groupName = p["group-name"];
                    var group = string.IsNullOrEmpty(groupName) ? new TableGroup(session, resolver.ResolveTableFile(session, p["table-name"]))
                        : groupName == "FilesGroup" ? new CatalogueGroup(session) : resolver.ResolveTableFilesGroup(session, groupName);
                    // The device's database is made anew: its changes are counted again from the start.
                    if (isInit)
                        Execute(session, "DELETE FROM SysSyncSubState WHERE PartId = @p0 AND Tabella = @p1", device.SubscriberPartId, group.SyncSubTabella);
                    var packer = new SyncSubscriber(session);
                    var transaction = packer.PrepareSend(group);
                    // PrepareSend has read the bounds of an upload of the server's own; the download goes from the
                    // device's last change to the server's last.
                    session.PrecSyncDataId = from;
                    session.MaxSyncDataId = to;
                    packer.BeginSend(transaction, group);
                    try
                    {
                        packer.SendGroup(transaction);
                        foreach (string part in Directory.GetFiles(session.SessionPathOut, transaction.Id + "_*").OrderBy(f => f))
                        {
                            string name = Path.GetFileName(part).Substring(transaction.Id.Length + 1);
                            File.Move(part, Path.Combine(path, name));
                            files.Append("<file-name>").Append(name).Append("</file-name>");
                        }
                    }
                    catch (SyncNoDataException) { }
                    finally
                    {
                        // Packing changes nothing in the company's data (LockDocuments is for the device).
                        packer.Rollback(transaction);
                    }
                }
            return $"<transaction-id>{transactionId}</transaction-id><is-init>{(isInit ? "true" : "false")}</is-init>" +
                $"<files>{files}</files><to-sync-data-id>{to}</to-sync-data-id>";
        }

        /// <summary>
        /// The upload goes from the last change of the device that the server has loaded (kept in its SysSyncSubState
        /// when an upload is committed) to the device's last change.
        /// </summary>
        string BeginUpload(DeviceSession device, Dictionary<string, string> p)
        {
            string transactionId = NewTransaction();
            device.Uploads[transactionId] = long.Parse(p["to-sync-data-id"], CultureInfo.InvariantCulture);
            long from;
            lock (dbLock)
                using (var session = NewSession(transactionId, device))
                using (var read = new ReadSubscriberSyncSubCommand(session, transactionId, new MobileUploadGroup(session)))
                {
                    read.Execute();
                    from = session.PrecSyncDataId;
                }
            return $"<transaction-id>{transactionId}</transaction-id><from-sync-data-id>{from}</from-sync-data-id>";
        }

        /// <summary>
        /// Answers "start now" and takes the part from the next frame of the connection (its MD5 is checked when
        /// the upload is committed, as the device checks a download's).
        /// </summary>
        string UploadFile(Dictionary<string, string> p, Stream stream)
        {
            string target = Path.Combine(TransactionPath(p["transaction-id"]), p["file-name"]);
            SendMessage(stream, Encoding.Unicode.GetBytes(Reply("sync-upload-file", "<startnow />")));
            byte[] part = ReadMessage(stream, null);
            File.WriteAllBytes(target, part);
            return $"<received>{part.Length}</received>";
        }

        /// <summary>An upload's parts are joined, unpacked and applied to the company's data.</summary>
        string Commit(DeviceSession device, string transactionId)
        {
            string path = TransactionPath(transactionId);
            if (device.Uploads.Remove(transactionId, out long to))
                lock (dbLock)
                    using (var session = NewSession(transactionId, device))
                    {
                        session.MaxSyncDataId = to;
                        var receiver = new Publisher(session);
                        var group = new MobileUploadGroup(session);
                        var transaction = receiver.PrepareReceive(group);
                        foreach (string part in Directory.GetFiles(path, "*.compress_??"))
                            File.Copy(part, Path.Combine(session.SessionPathIn, transaction.Id + "_" + Path.GetFileName(part)));
                        receiver.BeginReceive(transaction, group);
                        try
                        {
                            receiver.ReceiveGroup(transaction);
                            receiver.Commit(transaction);
                        }
                        catch
                        {
                            receiver.Rollback(transaction);
                            throw;
                        }
                    }
            Directory.Delete(path, true);
            return "";
        }

        /// <summary>
        /// Closes the agent's shift where the app reads it back: TbAgenti.DataFineTurno (the device's hour) and a new
        /// IdUltTurno, tracked for the next download as the triggers of the other tables track theirs (TbAgenti has
        /// none: no device changes it).
        /// </summary>
        string CloseWorkShift(Dictionary<string, string> p)
        {
            short az = Authenticate(p);
            var end = DateTime.ParseExact(p["orapalmare"], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return InTransaction("close-work-shift", session =>
            {
                Execute(session, "INSERT INTO SysSyncData (PubId, Tabella, GuidRec, VerRec, PrecVerRec, DataIns, Oper) " +
                    "SELECT Az, 'TbAgenti', Guid, coalesce(VerRec, 0) + 1, VerRec, datetime('now'), 2 FROM TbAgenti WHERE Az = @p0 AND Cod = @p1", az, p["codage"]);
                Execute(session, "UPDATE TbAgenti SET DataFineTurno = @p2, IdUltTurno = coalesce(IdUltTurno, 0) + 1, VerRec = coalesce(VerRec, 0) + 1 WHERE Az = @p0 AND Cod = @p1",
                    az, p["codage"], end);
                return "";
            });
        }

        /// <summary>
        /// Makes the van's load (tipo 0: what the agent's sales of that date took out of the warehouse, the quantities
        /// that the app's own reload proposes) or unload (tipo 1: the stock the warehouse holds), as a document of the
        /// type the app loads the van with (Carico merce), numbered from the server's numbering; answers its year,
        /// number and series.
        /// </summary>
        string CreateXEDocument(Dictionary<string, string> p)
        {
            short az = Authenticate(p);
            bool load = p["tipo"] == "0";
            int codMag = int.Parse(p["codmag"], CultureInfo.InvariantCulture);
            string codAge = p["codage"];
            var data = DateTime.ParseExact(p["data"], "yyyyMMdd", CultureInfo.InvariantCulture);
            return InTransaction("create-xedocument", session =>
            {
                string tipo = (string)Scalar(session, "SELECT Cod FROM TbDocTipo WHERE Az = @p0 AND DocTipo = 'MM' AND IdIcona <> 0 AND AnaCod <> 0 ORDER BY IdIcona LIMIT 1", az)
                    ?? throw new ArgumentException("Nessun tipo documento per il carico del furgone");
                string serie = (string)Scalar(session, "SELECT coalesce(nullif(d.PropSerie, ''), a.PropSerie, '') FROM TbDocTipo d JOIN TbAgenti a ON a.Az = d.Az AND a.Cod = @p2 WHERE d.Az = @p0 AND d.Cod = @p1", az, tipo, codAge);
                if (Execute(session, "UPDATE TbNume SET Nr = coalesce(Nr, 0) + 1, Data = @p4 WHERE Az = @p0 AND Cod = (SELECT CodNume FROM TbDocTipo WHERE Az = @p0 AND Cod = @p1) AND Anno = @p2 AND Serie = @p3",
                    az, tipo, data.Year, serie, data) == 0)
                    throw new ArgumentException($"Numeratore inesistente: tipo={tipo} anno={data.Year} serie={serie}");
                var guid = Guid.NewGuid();
                Execute(session, "INSERT INTO DocTes (Az, Tipo, Anno, Serie, Nr, Guid, StaRec, VerRec, DocTipo, AnaTipo, AnaCod, Data, CodAge, ReplUid, CodDocPro, SyncSta, SyncDis, Bozza, IdTurno) " +
                    "SELECT d.Az, d.Cod, n.Anno, n.Serie, n.Nr, @p4, 0, 1, d.DocTipo, d.AnaTipo, d.AnaCod, @p5, a.Cod, a.Cod, d.CodDocPro, 0, 0, 0, a.IdUltTurno FROM TbDocTipo d " +
                    "JOIN TbAgenti a ON a.Az = d.Az AND a.Cod = @p3 JOIN TbNume n ON n.Az = d.Az AND n.Cod = d.CodNume AND n.Anno = @p2 AND n.Serie = @p6 WHERE d.Az = @p0 AND d.Cod = @p1",
                    az, tipo, data.Year, codAge, guid, data, serie);
                string quantities = load
                    ? "SELECT r.CodArt, sum(r.QtaMag) AS Qta FROM DocRig r JOIN DocTes s ON s.Az = r.Az AND s.Tipo = r.Tipo AND s.Anno = r.Anno AND s.Serie = r.Serie AND s.Nr = r.Nr " +
                      "WHERE s.Az = @p1 AND s.ReplUid = @p3 AND date(s.Data) = @p4 AND s.DocTipo IN ('OV', 'BV', 'FV') AND r.CodMag = @p2 GROUP BY r.CodArt"
                    : "SELECT CodArt, Esis AS Qta FROM ProgrSta WHERE Az = @p1 AND CodMag = @p2 AND Esis > 0";
                // A load goes from the document type's warehouse to the van, an unload back.
                Execute(session, "INSERT INTO DocRig (Az, Tipo, Anno, Serie, Nr, Riga, Guid, StaRec, VerRec, DocTipo, CodArt, DesArt, CodUm, Qta, CodUmMag, QtaMag, CodMag, CodCau, CodMagContr, CodCauContr, CodAge1, Ord) " +
                    "SELECT t.Az, t.Tipo, t.Anno, t.Serie, t.Nr, q.Riga, lower(hex(randomblob(16))), 0, 1, t.DocTipo, a.Cod, a.Des, a.CodUm, q.Qta, a.CodUm, q.Qta, " +
                    "CASE WHEN @p5 THEN d.CodMag ELSE @p2 END, d.CodCau, CASE WHEN @p5 THEN @p2 ELSE d.CodMag END, c.CodCauContr, t.CodAge, q.Riga " +
                    $"FROM (SELECT row_number() OVER (ORDER BY CodArt) AS Riga, CodArt, Qta FROM ({quantities})) q JOIN Articoli a ON a.Az = @p1 AND a.Cod = q.CodArt " +
                    "JOIN DocTes t ON t.Guid = @p0 JOIN TbDocTipo d ON d.Az = t.Az AND d.Cod = t.Tipo LEFT JOIN TbCauMag c ON c.Az = d.Az AND c.Cod = d.CodCau",
                    guid, az, codMag, codAge, data.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), load);
                return $"<anno>{data.Year}</anno><nr>{Scalar(session, "SELECT Nr FROM DocTes WHERE Guid = @p0", guid)}</nr><serie>{SecurityElement.Escape(serie)}</serie>";
            });
        }

        /// <summary>
        /// Gives the leads made on the device codes of the server's own numbering: each goes into Contatti as a lead,
        /// with the device's Guid and fields and its device code in CodMobile, and is answered with both codes, one
        /// contacts element each, as the app reads them.
        /// </summary>
        string CreateContacts(Dictionary<string, string> p)
        {
            short az = Authenticate(p);
            return InTransaction("create-contacts", session =>
            {
                var columns = session.PublicationNamesResolver.ResolveTableFile(session, "Contatti").DataHolder.DataSelects["Contatti"].PublishedColumns.Columns.Values
                    .Where(column => !new[] { "Az", "Cod", "VerRec", "Tipo" }.Contains(column.NameWithoutTable)).ToList();
                var reply = new StringBuilder();
                foreach (var contact in XElement.Parse("<contacts>" + p["contacts"] + "</contacts>").Elements("contact"))
                {
                    int cod = Convert.ToInt32(Scalar(session, "SELECT coalesce(max(Cod), 0) + 1 FROM Contatti WHERE Az = @p0", az));
                    string codMobile = contact.Element("cod").Value;
                    var names = new List<string> { "Az", "Cod", "VerRec", "Tipo", "CodMobile" };
                    var values = new List<object> { az, cod, 1, TipiContatto.Leads.GetDbCod(), int.Parse(codMobile, CultureInfo.InvariantCulture) };
                    foreach (var column in columns)
                    {
                        var field = contact.Element(column.NameWithoutTable.ToLowerInvariant());
                        if (field == null)
                            continue;
                        names.Add(column.NameWithoutTable);
                        // The device writes its values as its culture does, dates as yyyy/MM/dd HH:mm:ss.
                        Type type = column.Type.ToNetType();
                        values.Add(type == typeof(Guid) ? Guid.Parse(field.Value) : Convert.ChangeType(field.Value, type, CultureInfo.CurrentCulture));
                    }
                    Execute(session, $"INSERT INTO Contatti ({string.Join(", ", names)}) VALUES ({string.Join(", ", names.Select((name, i) => "@p" + i))})", values.ToArray());
                    reply.Append($"<contacts><az>{az}</az><cod>{cod}</cod><codmobile>{codMobile}</codmobile></contacts>");
                }
                return reply.ToString();
            });
        }

        /// <summary>The report templates and other files of the folder resources/, in a zip.</summary>
        byte[] ResourceFiles()
        {
            string zip = Path.Combine(folder, "resources.zip");
            using (var storer = ZipStorer.Create(zip, ""))
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "resources")))
                    storer.AddFile(ZipStorer.Compression.Deflate, file, Path.GetFileName(file), "");
            return File.ReadAllBytes(zip);
        }

        /// <summary>The named queries of brirara-get-data: the table they read and the parameters they filter on.</summary>
        static readonly Dictionary<string, (string Table, string[] Keys)> NamedQueries = new Dictionary<string, (string, string[])>
        {
            ["BriraRa.DocStorByRigCol"] = ("DocStor", new[] { "Az", "DocColTipo", "DocColAnno", "DocColSerie", "DocColNr", "DocColRiga" }),
            ["BriraRa.ProgrStaByCodArt"] = ("ProgrSta", new[] { "Az", "CodArt" }),
        };

        /// <summary>
        /// Answers a named query with the rows of its table that match its parameters, in the table's published
        /// columns, as table text (TextFileSerializer) in CDATA.
        /// </summary>
        string GetNamedData(Dictionary<string, string> p)
        {
            var query = NamedQueries[p["named-query"]];
            var parameters = new XmlDocument();
            parameters.LoadXml("<query-parameters>" + p["query-parameters"] + "</query-parameters>");
            var values = query.Keys.Select(key => (object)parameters.DocumentElement[key].InnerText).ToArray();
            lock (dbLock)
                using (var session = NewSession("get-data", null))
                using (var cmd = Command(session, $"SELECT * FROM {query.Table} WHERE " + string.Join(" AND ", query.Keys.Select((key, i) => $"{key} = @p{i}")), values))
                using (var reader = cmd.ExecuteReader())
                using (var stream = new MemoryStream())
                using (var writer = new StreamWriter(stream))
                {
                    var columns = session.PublicationNamesResolver.ResolveTableFile(session, query.Table).DataHolder.DataSelects[query.Table].PublishedColumns;
                    var cursor = new CursorDataProvider(columns.ToTableSchema(), writer);
                    var table = new DataTable(cursor);
                    while (reader.Read())
                        table.Rows.Add(table.LoadRow(reader));
                    writer.Flush();
                    cursor.Complete();
                    return "<![CDATA[" + Encoding.UTF8.GetString(stream.ToArray()) + "]]>";
                }
        }

        #endregion

        /// <summary>What the server keeps of a device's sync session.</summary>
        class DeviceSession
        {
            public string Id;
            public short Az;
            public string PartId;
            public string SubscriberPartId;
            public int SubscriberSchemaVer;
            public string UserAgent;
            /// <summary>The device's last change (to-sync-data-id) of each upload begun.</summary>
            public readonly Dictionary<string, long> Uploads = new Dictionary<string, long>();
        }

        /// <summary>A group holding one table, to pack a table asked for by name (DocStor).</summary>
        class TableGroup : TableFilesGroup
        {
            public TableGroup(SyncSessionBase session, TableFile tableFile) : base(session, tableFile.Name)
            {
                AddTableFile(tableFile);
            }
        }

        /// <summary>
        /// The catalogue (FilesGroup) as the company's server sends it: the rows of FilesTes and FilesRig, and the
        /// images they name, packed from the server's folder catalogue/ into the archive that the device unpacks
        /// into its catalogue folder.
        /// </summary>
        class CatalogueGroup : TableFilesGroup
        {
            public CatalogueGroup(SyncSessionBase session) : base(session, "FilesGroup", "Files")
            {
                AddTableFile(new CatalogueFiles(session, this));
            }
        }

        class CatalogueFiles : LorleTec.Sync.One.Units.Files
        {
            public CatalogueFiles(SyncSessionBase session, TableFilesGroup group) : base(session, group) { }

            public override SyncCommandBase SendCommand(SyncSessionBase session, string transactionId, SendPhase phase)
            {
                if (phase != SendPhase.SendToAnagraficheOne)
                    return base.SendCommand(session, transactionId, phase);
                string[] urls = DataHolder.DataSelects["FilesRig"].DataTable.Rows
                    .Where(row => row.Field<byte>("SyncOper") != (byte)ReconcileDataOperation.Delete)
                    .Select(row => row.Field<string>("Url")).Distinct().ToArray();
                return new ArchiveFilesCommand(Path.Combine(session.SessionTmpPathOut, transactionId, Name + ".Files-[blank].archive"), Path.Combine(AppContext.BaseDirectory, "catalogue"), urls, true);
            }
        }

        /// <summary>Makes the sync bookkeeping tables of a database as the app's sync client makes them on the device.</summary>
        class SystemTables : SyncOneClient
        {
            SystemTables(LocalStorage storage) : base(new SyncOptions(storage, "", "", "", "", "", 0, SchemaVer, null) { ServerAddress = "127.0.0.1" }) { }

            public static void Create(LocalStorage storage) => new SystemTables(storage).CreateSytemTables(storage);
        }

        /// <summary>Applies an upload with the publisher's rules.</summary>
        class Publisher : SyncSubscriber
        {
            public Publisher(SyncSession session) : base(session) { }

            protected override SyncCommandBase ReconcileCommand(TableFile tableFile, string transactionId)
            {
                return tableFile.ReconcileDataPublisherCommand(session, transactionId);
            }
        }
    }
}
