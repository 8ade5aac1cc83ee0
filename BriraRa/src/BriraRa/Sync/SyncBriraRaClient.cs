/*
 * Runs the mobile side of a sync against the server at ServerAddress and ServerPort, building XML
 * parameter strings from syncOptions and opening a MessageClient for each call. SyncAll drives a
 * whole session: it opens it and uploads local changes and contacts. It can then wait for the
 * server queue, close the work shift and create an XE document. Next it downloads the main data,
 * progress, document history, files and statistics groups, each in its own receive transaction
 * committed locally and on the server, and finally refreshes resource files. The group helpers
 * share session.ForceInit and syncOptions.RequestInit: each replaces them with the server's
 * is-init answer and resets them in a finally block. The downloadMessage field is set around every
 * file loop so client_DowloadProgress can prefix its status text.
 */
using Newtonsoft.Json;
using BriraRa.Constants;
using BriraRa.Entities;
using BriraRa.Repositories;
using One.Core;
using One.Core.Exceptions;
using One.Core.Extensions;
using One.Common.Constants;
using One.Common.SyncActions;
using One.Sync;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using LorleTec.Core;
using LorleTec.Core.Archive;
using LorleTec.Core.Data;
using LorleTec.Core.Extensions;
using LorleTec.Core.Net.SocketServer;
using LorleTec.Core.Utils;
using LorleTec.Foundations;
using LorleTec.Internal.Core.Data.Virtual;
using LorleTec.Internal.Core.Extensions;
using LorleTec.Sync;
using LorleTec.Sync.Common;
using LorleTec.Sync.One;
using LorleTec.Sync.One.Groups;
using LorleTec.Sync.SQLite.Subscriber;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Globalization;
using One.Core.Data;

namespace BriraRa.Sync
{
    /// <summary>
    /// Classe sincronizzazione mobile.
    /// </summary>
    public class SyncBriraRaClient : SyncOneClient
    {
        /// <summary>
        /// Passes the options to the base class; every method here reads connection details,
        /// credentials, company, publication and partition ids from that syncOptions.
        /// </summary>
        public SyncBriraRaClient(SyncOptions syncOptions)
            : base(syncOptions)
        {
        }

        /// <summary>
        /// Asks the server for the availability of article codArt in warehouse codMag and returns
        /// the number found in the reply's value element.
        /// </summary>
        public decimal SendDispArt(int codMag, string codArt)
        {
            using (MessageClient client = new MessageClient(ServerAddress, ServerPort))
            {
                // Starts with the credential, az, pubid and partid header shared with most actions
                // in this class, then adds the warehouse and the article.
                string message = string.Format("<parameters><credential>{0}</credential><az>{1}</az><pubid>{2}</pubid><partid>{3}</partid><codmag>{4}</codmag><codart>{5}</codart></parameters>",
                    syncOptions.Credentials,
                    syncOptions.Azienda,
                    syncOptions.PubbId,
                    syncOptions.PartId,
                    codMag,
                    codArt
                    );
                var res = SendTextAction(client, "disp-art", message, 30000 /*30 secondi*/, 5);
                // decimal.Parse uses the device's current culture to read the reply text, and a
                // non-numeric value throws FormatException rather than yielding zero.
                return decimal.Parse(XmlInnerTextSimple(res.Data, "value"));
            }
        }

        /// <summary>
        /// Sends one log line to the server on a thread-pool task; the returned Task completes when
        /// the log-message action answers, and a failure surfaces only through that Task.
        /// </summary>
        public Task LogMessage(LogLevel level, string message)
        {
            return Task.Run(() =>
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                // Prefixes the caller's text with the assembly version, device id, company, agent,
                // warehouse and partition, so each logged line carries the device's context.
                message = String.Format("BriraRa v. {0} - DeviceId: {1}, Azienda: {2}, Agente: {3}, Magazzino: {4}, PartId: {5} , Messaggio: {6}", asm.GetName().Version.ToString(), syncOptions.DeviceId, syncOptions.Azienda, syncOptions.CodAge, syncOptions.CodMag, syncOptions.PartId, message);
                // Unlike the other actions this one takes its credential from
                // SyncBriraRaCredentials.LogMessageCredentials instead of syncOptions.Credentials,
                // and adds the proto and datasource elements.
                string xmlmessage = String.Format(@"<parameters><proto>1</proto><datasource>one</datasource><credential>{0}</credential><az>{1}</az><pubid>{2}</pubid><partid>{3}</partid><level>{4}</level><message>{5}</message></parameters>",
                    SyncBriraRaCredentials.LogMessageCredentials(),
                    syncOptions.Azienda,
                    syncOptions.PubbId,
                    syncOptions.PartId,
                    level,
                    message
                    );
                // The log call opens and disposes its own connection, independent of any sync
                // session in progress.
                using (MessageClient client = new MessageClient(ServerAddress, ServerPort))
                {
                    return SendTextAction(client, "log-message", xmlmessage, 60000);
                }
            });
        }

        #region SendGetData

        /// <summary>
        /// Fetches from the server the DocStor rows tied to one row of a collection document, given
        /// by type, year, series, number and row, and returns them bound to the local storage; no
        /// rows gives an empty list.
        /// </summary>
        public async Task<IEnumerable<DocStor>> SendGetDocStorByRigCol(short az, string tipoDocCol, short annoDocCol, string serieDocCol, int nrDocCol, int rigaDocCol)
        {
            using (MessageClient client = new MessageClient(ServerAddress, ServerPort))
            {
                var ret = new List<DocStor>();
                // Metadata is read once and reused for every row the callback receives.
                EntityMetadata meta = EntityMetadata.GetMetadata(typeof(DocStor));

                List<Tuple<string, Object>> _params = new List<Tuple<string, object>>
                {
                    Tuple.Create<string, object>("Az", az),
                    Tuple.Create<string, object>("DocColTipo", tipoDocCol),
                    Tuple.Create<string, object>("DocColAnno", annoDocCol),
                    Tuple.Create<string, object>("DocColSerie", serieDocCol),
                    Tuple.Create<string, object>("DocColNr", nrDocCol),
                    Tuple.Create<string, object>("DocColRiga", rigaDocCol),
                };

                // GetNamedData calls the lambda once per returned row; the list is filled inside
                // the callback and returned only after the await completes.
                await this.GetNamedData(client, "brirara-get-data", this.syncOptions.Credentials, this.syncOptions.PubbId, "BriraRa.DocStorByRigCol", _params,
                (row, rowCount, totalRowCount) =>
                {
                    // The key comes from the az, tipo, anno, serie, nr and riga columns, read with
                    // the types shown here.
                    DocStor entity = new DocStor(new DocStorKey(row.Field<short>("az"), row.Field<string>("tipo"), row.Field<short>("anno"), row.Field<string>("serie"), row.Field<int>("nr"), row.Field<int>("riga")));
                    foreach (FieldMetadata fm in meta.Fields)
                    {
                        // Columns absent from the result are skipped, so those properties keep
                        // whatever the constructor set.
                        if (row.HasColumn(fm.FieldName))
                        {
                            fm.SetValue(entity, EntityMetadata.ConvertValue(fm, row[fm.FieldName]));
                        }
                    }
                    entity.BindTo(syncOptions.Storage);
                    ret.Add(entity);
                }, 10000);

                return ret;
            }
        }

        /// <summary>
        /// Same pattern as SendGetDocStorByRigCol, for ProgrSta: one entity per returned row for
        /// article codArt, keyed by az, codMag and codArt.
        /// </summary>
        public async Task<IEnumerable<ProgrSta>> SendGetProgrStaByCodArt(short az, string codArt)
        {
            using (MessageClient client = new MessageClient(ServerAddress, ServerPort))
            {
                var ret = new List<ProgrSta>();
                EntityMetadata meta = EntityMetadata.GetMetadata(typeof(ProgrSta));

                List<Tuple<string, Object>> _params = new List<Tuple<string, object>>
                {
                    Tuple.Create<string, object>("Az", az),
                    Tuple.Create<string, object>("CodArt", codArt)
                };

                await this.GetNamedData(client, "brirara-get-data", this.syncOptions.Credentials, this.syncOptions.PubbId, "BriraRa.ProgrStaByCodArt", _params,
                (row, rowCount, totalRowCount) =>
                {
                    ProgrSta entity = new ProgrSta(new ProgrStaKey(row.Field<short>("az"), row.Field<int>("codMag"), row.Field<string>("codArt")));
                    foreach (FieldMetadata fm in meta.Fields)
                    {
                        if (row.HasColumn(fm.FieldName))
                        {
                            fm.SetValue(entity, EntityMetadata.ConvertValue(fm, row[fm.FieldName]));
                        }
                    }
                    entity.BindTo(syncOptions.Storage);
                    ret.Add(entity);
                }, 10000);

                return ret;
            }
        }
        #endregion SendGetData

        /// <summary>
        /// Reads a text file through TextReaderDataProvider and hands each row to action in order;
        /// the provider is disposed after the last row or when action throws.
        /// </summary>
        private void ImportTable(string fileName, Action<LorleTec.Internal.Core.Data.Virtual.Row> action)
        {

            using (TextReaderDataProvider provider = new TextReaderDataProvider(fileName))
            {
                foreach (LorleTec.Internal.Core.Data.Virtual.Row row in new LorleTec.Internal.Core.Data.Virtual.DataTable(provider).Rows)
                {
                    action(row);
                }
            }
        }

        /// <summary>
        /// Runs one complete sync session; sessionInfo collects ids, license data and record counts
        /// and reaches OnSyncTerminated only if every step succeeds.
        /// </summary>
        public void SyncAll()
        {
            SyncSessionInfo sessionInfo = new SyncSessionInfo();
            sessionInfo.IsInit = syncOptions.RequestInit;

            // An empty PartId stops the sync before any connection is made, with a warning for the
            // user.
            if (string.IsNullOrEmpty(syncOptions.PartId))
            {
                throw new WarningException("Impostare il codice agente nelle opzioni prima di eseguire l'inizializzazione database.");
            }

            try
            {
                syncOptions.Storage.Close();
                OnUpdateStatus("connessione a {0}:{1}...", ServerAddress, ServerPort.ToString());
                // Status and start events are raised before connecting, so the server address is
                // shown even if the connection then fails.
                OnSyncStarted();

                using (MessageClient client = new MessageClient(ServerAddress, ServerPort))
                {
                    // AutoReconnect stays on for the whole session; the Reconnecting handler is
                    // empty.
                    client.AutoReconnect = true;
                    client.Reconnecting += (sender, e) => { };
                    int subscriberID = 2;
                    Assembly asm = Assembly.GetExecutingAssembly();
                    string clientAgent = Xml.EscapeString(string.Format("BriraRa/{0} ({1} {2})", asm.GetName().Version.ToString(), DeviceInfo.Model, DeviceInfo.Version));
                    var res = SendSyncOpen(client, this.syncOptions, clientAgent);
                    // Session id, license and read-only flags and the server message all come from
                    // the sync-open reply; SessionId is then used to build the SyncSession.
                    sessionInfo.SessionId = XmlInnerTextSimple(res.Data, "session-id");
                    sessionInfo.Licensed = (XmlInnerTextSimple(res.Data, "licensed")).ToBool();
                    sessionInfo.ReadOnly = (XmlInnerTextSimple(res.Data, "read-only")).ToBool();
                    sessionInfo.ServerMessage = XmlInnerTextSimple(res.Data, "message");
                    try
                    {
                        // A missing or non-numeric publisherschemaver falls back to 0, which skips
                        // every step below that needs publisher version 5 or later.
                        sessionInfo.PublisherSchemaVer = Int32.Parse(XmlInnerTextSimple(res.Data, "publisherschemaver"));
                    }
                    catch
                    {
                        sessionInfo.PublisherSchemaVer = 0;
                    }
                    // license-modules is first read as text so its emptiness can be tested before
                    // it is parsed as hexadecimal.
                    string strLicenseModules = XmlInnerTextSimple(res.Data, "license-modules", "");
                    // A licensed session with no module list gets "31" parsed as hex, 0x31 = 49; a
                    // list such as "1F" gives 31. An unlicensed session with no list gets 0,
                    // otherwise the same hex parse.
                    if (sessionInfo.Licensed)
                    {
                        if (string.IsNullOrEmpty(strLicenseModules))
                        {
                            sessionInfo.LicenseModules = XmlInnerTextSimple(res.Data, "license-modules", "31").ToInt();
                            strLicenseModules = "31";
                        }
                        sessionInfo.LicenseModules = Convert.ToInt32(strLicenseModules, 16);
                    }
                    else
                    {
                        sessionInfo.LicenseModules = XmlInnerTextSimple(res.Data, "license-modules", "0").ToInt();

                        if (string.IsNullOrEmpty(strLicenseModules))
                        {
                            sessionInfo.LicenseModules = 0;
                        }
                        else
                        {
                            sessionInfo.LicenseModules = Convert.ToInt32(strLicenseModules, 16);
                        }
                    }

                    // The read-only event is raised only for a normal sync; an init request on a
                    // read-only session goes on without it.
                    if ((!syncOptions.RequestInit) && (sessionInfo.ReadOnly))
                    {
                        OnSessionReadOnly();
                    }

                    // The session gets the temporary sync path, the storage connection string and
                    // the publication metadata; everything up to SendSyncClose runs inside it.
                    using (SyncSession session = new SyncSession(subscriberID,
                        sessionInfo.SessionId,
                        this.syncOptions.SyncTmpPath,
                        this.syncOptions.Storage.ConnectionString,
                        this.syncOptions.SubscriberPublicationMetadata,
                        new LorleTec.Sync.One.NamesResolver()))
                    {
                        // Company, subscriber partition and schema version, data partition and the
                        // publisher version from sync-open are set before the subscriber is built
                        // on the session.
                        session.Az = syncOptions.Azienda;
                        session.SubscriberPartId = syncOptions.SubscriberPartId;
                        session.SubscriberSchemaVer = syncOptions.SubscriberSchemaVer;
                        session.DataPartId = syncOptions.PartId;
                        session.PublisherSchemaVer = sessionInfo.PublisherSchemaVer;
                        // Hooked so the session can ask this class for one option value; see
                        // Session_GetOptionValueEvent.
                        session.GetOptionValueEvent += Session_GetOptionValueEvent;
                        string outPath = session.PartitionPath;

                        // Throttle for KeepAlive: MinValue makes the first table event echo at
                        // once, then both handlers below share this local and echo at most once a
                        // minute.
                        DateTime nextEchoDate = DateTime.MinValue;
                        SyncSubscriber subscriber = new SyncSubscriber(session);
                        subscriber.BeginTable += ((sender, e) =>
                        {
                            OnUpdateStatus("elaborazione tabella '{0}'...", e.TableName);
                            if (DateTime.Now > nextEchoDate)
                            {
                                KeepAlive(client, session.Id, string.Format("{0} 0%", e.TableName));
                                nextEchoDate = DateTime.Now.AddMinutes(1);
                            }
                        });

                        subscriber.ProgressTable += ((sender, e) =>
                        {
                            // Progress is a fraction, so 0.456 becomes 46; an infinite value maps
                            // to -1, shown as an empty percent in the status and as N/A in the
                            // keep-alive.
                            int prog = Double.IsInfinity(e.Progress) ? -1 : (int)Math.Round((e.Progress * 100));
                            OnUpdateStatus("elaborazione tabella '{0}' {1}...", e.TableName, prog == -1 ? "" : prog.ToString() + "%");
                            if (DateTime.Now > nextEchoDate)
                            {
                                KeepAlive(client, session.Id, string.Format("{0} {1}", e.TableName, prog == -1 ? "N/A" : prog.ToString() + "%"));
                                nextEchoDate = DateTime.Now.AddMinutes(1);
                            }

                        });
                        // A read-only session skips upload, the server queue wait, work shift
                        // closing and XE generation, but can still download.
                        if (!sessionInfo.ReadOnly)
                        {
                            if (syncOptions.SyncDirection == SyncMode.Upload || syncOptions.SyncDirection == SyncMode.Both)
                            {
                                OnSyncDataUploadStarted();
                                try
                                {
                                    // Without the TbAziende table the exception is caught by the
                                    // outer catch below, so the whole upload, contacts included,
                                    // is skipped without error.
                                    if (!syncOptions.Storage.ExistsTable("TbAziende"))
                                    {
                                        throw new SyncNoSuchTableException();
                                    }

                                    // Contacts are sent through their own action before the upload
                                    // group is prepared.
                                    CreateContacts(client, session, syncOptions);

                                    MobileUploadGroup groupUpload = new MobileUploadGroup(session);
                                    var transUpload = subscriber.PrepareSend(groupUpload);
                                    // The begin-upload reply gives the server transaction id and
                                    // the sync data id this upload starts from, a missing id
                                    // becoming 0.
                                    res = SendSyncBeginUpload(client, session, groupUpload);
                                    Dictionary<string, string> headerElements = new Dictionary<string, string>();
                                    headerElements.ParseXml(res.Data, "transaction-id", "from-sync-data-id");
                                    string transactionId = headerElements.GetValueOrDefault("transaction-id", "").ToString();
                                    session.PrecSyncDataId = Convert.ToInt64(headerElements.GetValueOrDefault("from-sync-data-id", "0"));
                                    subscriber.BeginSend(transUpload, groupUpload);
                                    try
                                    {
                                        OnUpdateStatus("preparazione dati da inviare...");
                                        subscriber.SendGroup(transUpload);
                                        // RecordSent is reset before summing so it counts only
                                        // this upload's tables.
                                        sessionInfo.RecordSent = 0;
                                        foreach (TableFile tableFile in groupUpload.TableFiles.Values)
                                        {
                                            sessionInfo.RecordSent += tableFile.TableStatistics.RecordSended;
                                        }

                                        // Order matters: files are uploaded, the server commits,
                                        // and only then the local transaction is committed, so a
                                        // server failure rolls the local side back through the
                                        // catch below.
                                        UploadFiles(client, session, transactionId, transUpload.Id);
                                        res = SendSyncCommit(client, session, transactionId);
                                        subscriber.Commit(transUpload);
                                        // After a normal upload, syssyncdata and the three
                                        // temporary progress tables are emptied; after an init
                                        // they are kept.
                                        if (!session.IsInit)
                                        {
                                            subscriber.DeleteAllData("syssyncdata", "ProgrMagTmp", "ProgrAnagTmp", "ProgrLottiTmp");
                                        }

                                        OnSyncDataUploadTerminated();
                                    }
                                    catch (Exception)
                                    {
                                        // Any failure in send or commit rolls the local
                                        // transaction back and rethrows; a SyncNoDataException
                                        // rethrown here is still swallowed by the outer catch.
                                        subscriber.Rollback(transUpload);
                                        throw;
                                    }


                                }   // fine SyncDataDirection Upload
                                catch (SyncNoDataException)
                                {
                                    // Non c'è nulla da sincronizzare in questa direzione ..
                                }
                                catch (SyncNoSuchTableException)
                                {
                                    // tabella non esistente, nessun problema
                                }
                                catch (Exception)
                                {
                                    throw;
                                }   // eccezione ..
                            }

                            // Polls the server queue every 3 seconds until it reports zero pending
                            // items; this runs only on a non-init sync with WaitServer set.
                            if ((!session.IsInit) && (syncOptions.WaitServer)) // se c'è da attendere l'elaborazione del server la faccio
                            {
                                bool exit = false;
                                while (!exit)
                                {
                                    try
                                    {
                                        // The loop has no upper bound: it ends only on an empty
                                        // queue or on the server error matched below.
                                        QuerySyncQueueResponse queueResponse = SendActionQuerySyncQueue(client);
                                        exit = queueResponse.Count == 0;
                                        if (!exit)
                                        {
                                            OnUpdateStatus(string.Format("Elaborazione dati server in corso ({0})...", queueResponse.Count));
                                            Thread.Sleep(3000);
                                        }
                                    }
                                    catch (SyncServerException ssex)
                                    {
                                        // #270 - se il server è sceso prima di rispondere alla richiesta dichiaro l'operazione finita l'operazione
                                        if (ssex.ServerMessage.Contains("Stato Errore ,", StringComparison.InvariantCultureIgnoreCase) && ssex.ServerMessage.Contains("Tipo Errore generic:", StringComparison.InvariantCultureIgnoreCase))
                                        {
                                            exit = true;
                                        }
                                        else
                                        {
                                            throw;
                                        }

                                    }
                                }
                            }

                            // chiusura turno 
                            if (syncOptions.CloseWorkShift)
                            {
                                OnUpdateStatus("fine turno...");
                                // Closes the shift on the server for the configured warehouse and
                                // agent, after the upload and the queue wait.
                                SendActionCloseWorkShift(client, syncOptions.CodMag, syncOptions.CodAge);
                            }

                            // generazione documenti XE
                            if (syncOptions.CreateXEDocument)
                            {
                                // Carico shows the created document as "anno A nr N/S"; Scarico
                                // calls the same action without showing the result; any other type
                                // throws NotSupportedException and ends the session.
                                switch (syncOptions.XEType)
                                {
                                    case DocXETipo.Carico:
                                        OnUpdateStatus("generazione XE di carico...");
                                        string parms = SendActionCreateXEDocument(client, DocXETipo.Carico, syncOptions.XEDocumentDate, syncOptions.CodAge, syncOptions.CodMag);
                                        OnUpdateStatus("creata XE " + parms);
                                        break;
                                    case DocXETipo.Scarico:
                                        OnUpdateStatus("generazione XE di scarico...");
                                        SendActionCreateXEDocument(client, DocXETipo.Scarico, syncOptions.XEDocumentDate, syncOptions.CodAge, syncOptions.CodMag);
                                        break; ;
                                    default:
                                        throw new NotSupportedException(string.Format("Tipo documento XE non supportato: {0}", syncOptions.XEType));
                                }
                            }


                        }   // fine ReadOnly session

                        // The database is released between upload and download; each later
                        // download group does the same before it starts.
                        session.ReleaseDatabase();

                        // Download runs for Download or Both, and also for upload-only when the
                        // publisher is below version 5 and statistics are requested, since the
                        // statistics group below runs only for version 5 or later.
                        if (syncOptions.SyncDirection == SyncMode.Download || syncOptions.SyncDirection == SyncMode.Both || (session.PublisherSchemaVer < 5 && syncOptions.SyncStatistics != SyncFilesMode.None))
                        {
                            try
                            {
                                OnSyncDataDownloadStarted();

                                bool requestInitOld = false;
                                // A local schema older than the publication metadata forces an
                                // init unless the session is read-only on a non-demo license;
                                // requestInitOld records that the init came from this check.
                                if (syncOptions.SubscriberSchemaVer < syncOptions.SubscriberPublicationMetadata.SchemaVer)
                                {
                                    // se il db in mobile è obsoleto (SchemaVer) 
                                    // [1]:
                                    // in readonly posso scaricare solo nuovi dati se richiesta inizializzazione
                                    // [2]
                                    // se non è in readonly posso scaricare solo nuovi dati se richiesta inizializzazione 
                                    // o se la licenza è demo
                                    if (!sessionInfo.ReadOnly || Application.Current.IsLicenseDemo)
                                    {
                                        syncOptions.RequestInit = requestInitOld = true;
                                    }
                                }

                                // The requested init is passed to the server, but its is-init
                                // answer below decides.
                                session.ForceInit = syncOptions.RequestInit;

                                MobileDownloadGroup groupDownload = new MobileDownloadGroup(session);
                                FilesGroup groupDownloadFiles = new FilesGroup(session);
                                var transDownload = subscriber.PrepareReceive(groupDownload);
                                // The reply carries transaction-id, is-init, the list of files and
                                // to-sync-data-id; a missing is-init leaves an empty string, which
                                // Boolean.Parse rejects with FormatException.
                                res = SendSyncBeginDownload(client, session, groupDownload);
                                Dictionary<string, string> headerElements = new Dictionary<string, string>();
                                headerElements.ParseXml(res.Data, "transaction-id", "is-init", "files", "to-sync-data-id");
                                string transactionIdDown = headerElements.GetValueOrDefault("transaction-id", "").ToString();
                                bool requestInit = Boolean.Parse(headerElements.GetValueOrDefault("is-init", "").ToString());
                                string files = headerElements.GetValueOrDefault("files", "").ToString();
                                // to-sync-data-id is stored as MaxSyncDataId, 0 when absent.
                                session.MaxSyncDataId = Convert.ToInt64(headerElements.GetValueOrDefault("to-sync-data-id", "0"));
                                // aggiorno il valore dell'inizializzazione
                                session.ForceInit = sessionInfo.IsInit = requestInit;
                                // On init the local database is deleted and the synced files
                                // folder is recreated empty before any schema exists.
                                if (session.ForceInit)
                                {
                                    // pulisco il database e la cartella con i file
                                    session.ReleaseDatabase();
                                    syncOptions.Storage.DeleteDatabase();
                                    Try.Execute(() => Directory.Delete(syncOptions.SyncFilesDestinationPath, true));
                                    Try.Execute(() => Directory.CreateDirectory(syncOptions.SyncFilesDestinationPath));

                                    // Resource folders are wiped and flagged for download only
                                    // when the init was not forced by the schema check above.
                                    if (!requestInitOld)
                                    {
                                        // se l'init è stata richiesta dall'utente devo svuotare anche le cartelle contenenti le risorse
                                        Try.Execute(() => Directory.Delete(syncOptions.ResourceFilesPath, true));
                                        Try.Execute(() => Directory.CreateDirectory(syncOptions.ResourceFilesPath));
                                        // Setting DownloadResourceFiles here makes the resource
                                        // step after SendSyncClose run in this same call.
                                        syncOptions.DownloadResourceFiles = true;
                                    }

                                    // Tables for every group used later are created now, so the
                                    // files, statistics and progress steps find their schema after
                                    // an init.
                                    subscriber.CreateSchema(groupDownload, groupDownloadFiles,
                                                            new StatisticsGroup(session),
                                                            new ProgrGroup(session));                // creo le tabelle a partire dai metadati

                                    // The DocStor table is created by its own call because
                                    // SyncDocStor receives it as a single table.
                                    subscriber.CreateSchema(
                                        new LorleTec.Sync.One.Tables.DocStor(session));

                                    // System tables follow the group schemas, and
                                    // OnSyncSysTableCreated gets the live client and session.
                                    CreateSytemTables(syncOptions.Storage);
                                    OnSyncSysTableCreated(new SyncSessionEventArgs(client, session));
                                }

                                // With no file names and no init nothing is received, but the
                                // server transaction is still committed below.
                                if (files != "" | requestInit)
                                {
                                    subscriber.BeginReceive(transDownload, groupDownload);
                                    try
                                    {

                                        /***************/

                                        XmlDocument doc = new XmlDocument();
                                        // The files header is a fragment of file-name elements;
                                        // wrapping it in a files root makes it a document. A reply
                                        // with two names downloads them as File 1/2 and File 2/2.
                                        doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(String.Format("<files>{0}</files>", files))));
                                        XmlNodeList nl = doc.SelectNodes("/files/file-name");
                                        int item = 0;
                                        client.Progress += client_DowloadProgress;
                                        foreach (XmlNode node in nl)
                                        {
                                            item++;
                                            downloadMessage = String.Format("File {0}/{1}", item, nl.Count);
                                            DownloadFile(client, session, transactionIdDown, transDownload.Id, node.InnerText, item, nl.Count);
                                        }
                                        // downloadMessage is cleared after the loop so later
                                        // progress events use the generic text.
                                        downloadMessage = "";
                                        client.Progress -= client_DowloadProgress;
                                        OnUpdateStatus("caricamento dati in mobile...");
                                        // ReceiveGroup processes the downloaded files inside the
                                        // receive transaction; RecordReceived is reset here and
                                        // then accumulated by every later group.
                                        subscriber.ReceiveGroup(transDownload);
                                        sessionInfo.RecordReceived = 0;

                                        foreach (TableFile tableFile in groupDownload.TableFiles.Values)
                                        {
                                            sessionInfo.RecordReceived += tableFile.TableStatistics.RecordReceived;
                                        }

                                        OnUpdateStatus("salvataggio dati in mobile...");
                                        subscriber.Commit(transDownload);

                                        OnSyncDataDownloadTerminated();
                                    }
                                    catch (Exception)
                                    {
                                        // Rollback errors are swallowed so the original exception
                                        // is the one rethrown.
                                        try
                                        {
                                            subscriber.Rollback(transDownload);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        throw;
                                    }
                                }

                                // The server commit follows the local one and is sent even when no
                                // files were received.
                                res = SendSyncCommit(client, session, transactionIdDown);

                                // solo se il db del publisher è versione 5 o superiore
                                if (sessionInfo.PublisherSchemaVer >= 5)
                                {
                                    // Progress and document history are fetched as separate
                                    // transactions after the main data, each resetting the init
                                    // flags when it ends.
                                    SyncProgrGroup(client, session, subscriber, sessionInfo);
                                    SyncDocStor(client, session, subscriber, sessionInfo);
                                }

                                // sincronizzo i file (=l'anagrafica articoli) se richiesto
                                if (syncOptions.SyncFiles != SyncFilesMode.None)
                                {
                                    session.ReleaseDatabase();
                                    session.ForceInit = (syncOptions.RequestInit ||                 // se viene richiesta l'inizializzazione da interfaccia utente
                                                         syncOptions.SyncFiles == SyncFilesMode.ForceInit); // oppure è stata richiesta l'inizializzazione dei file da opzioni
                                    var transDownloadFiles = subscriber.PrepareReceive(groupDownloadFiles);
                                    // The files group is begun with the init flag just computed,
                                    // independent of the one used for the main data.
                                    res = SendSyncBeginDownload(client, session, groupDownloadFiles);
                                    Dictionary<string, string> headerElementsFiles = new Dictionary<string, string>();
                                    headerElementsFiles.ParseXml(res.Data, "transaction-id", "is-init", "files");
                                    transactionIdDown = headerElementsFiles.GetValueOrDefault("transaction-id", "").ToString();
                                    requestInit = Boolean.Parse(headerElementsFiles.GetValueOrDefault("is-init", "").ToString());
                                    files = headerElementsFiles.GetValueOrDefault("files", "").ToString();

                                    // aggiorno il valore dell'inizializzazione, forza anche una eventuale successiva inizializzazione del database
                                    syncOptions.RequestInit = session.ForceInit = requestInit;

                                    if (files != "" | requestInit)
                                    {
                                        subscriber.BeginReceive(transDownloadFiles, groupDownloadFiles);
                                        try
                                        {
                                            /***************/
                                            XmlDocument doc = new XmlDocument();
                                            doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(String.Format("<files>{0}</files>", files))));
                                            XmlNodeList nl = doc.SelectNodes("/files/file-name");
                                            int item = 0;
                                            client.Progress += client_DowloadProgress;
                                            foreach (XmlNode node in nl)
                                            {
                                                item++;
                                                downloadMessage = String.Format("File {0}/{1}", item, nl.Count);
                                                DownloadFile(client, session, transactionIdDown, transDownloadFiles.Id, node.InnerText, item, nl.Count);
                                            }
                                            downloadMessage = "";
                                            client.Progress -= client_DowloadProgress;

                                            OnUpdateStatus("caricamento files in mobile...");
                                            subscriber.ReceiveGroup(transDownloadFiles);
                                            foreach (TableFile tableFile in groupDownloadFiles.TableFiles.Values)
                                            {
                                                // Unlike the main data step this adds to
                                                // RecordReceived without resetting it.
                                                sessionInfo.RecordReceived += tableFile.TableStatistics.RecordReceived;
                                            }

                                            OnUpdateStatus("salvataggio catalogo in mobile...");
                                            // Received images are copied to the destination folder
                                            // before the local commit, so a failure while copying
                                            // rolls back the files transaction.
                                            UpdateFileImages(session.SessionPathIn, transDownloadFiles.Id, this.syncOptions.SyncFilesDestinationPath, this.syncOptions.SyncFiles);

                                            OnUpdateStatus("salvataggio files in mobile...");

                                            subscriber.Commit(transDownloadFiles);
                                        }
                                        catch (Exception)
                                        {
                                            subscriber.Rollback(transDownloadFiles);
                                            throw;
                                        }

                                    }   // files != "" | requestInit


                                    res = SendSyncCommit(client, session, transactionIdDown);


                                } // SyncFiles != SyncFilesMode.None

                                // Conflicts are counted once all download groups except statistics
                                // have finished.
                                sessionInfo.RecordConflict = this.CountConflictedRows(session.Id);

                            } // fine SyncDataDirection downlaod
                            catch (SyncNoDataException)
                            {
                                // Non c'è nulla da sincronizzare in questa direzione ..
                            }
                            catch (Exception)
                            {
                                throw;
                            }   // eccezione ..
                        }

                        // sincronizzo le tabelle statistiche se la versione publisher lo supporta e lo richiedono le opzioni
                        // ho bisogno che prima abbia finito correttamente di sincronizzare le tabelle principali
                        // tutte le tabelle statistiche del publisher devono essere presenti in questa tabella
                        if (session.PublisherSchemaVer >= 5 && syncOptions.SyncStatistics != SyncFilesMode.None)
                        {
                            // This runs outside the download try; SyncStatsGroup handles its own
                            // SyncNoDataException.
                            SyncStatsGroup(client, session, subscriber, sessionInfo);
                        }

                        // The server session is closed before resource files are fetched.
                        res = SendSyncClose(client, session);

                        if (syncOptions.DownloadResourceFiles)
                        {
                            string pathZip = null;
                            try
                            {
                                // No resources on the server leaves pathZip null;
                                // File.Exists(null) is false, so the folder is only recreated
                                // empty.
                                pathZip = DownloadResourceFiles(client);
                            }
                            catch (SyncNoDataException)
                            {
                            }
                            // pulisco la cartella delle risorse
                            if (Directory.Exists(syncOptions.ResourceFilesPath))
                            {
                                // The resource folder is always wiped before unpacking, even when
                                // nothing was downloaded.
                                Directory.Delete(syncOptions.ResourceFilesPath, true);
                            }
                            Directory.CreateDirectory(syncOptions.ResourceFilesPath);
                            // se ho delle risorse da decomprimere lo faccio
                            if (File.Exists(pathZip))
                            {
                                UnpackResourceFiles(pathZip);
                                // e cancello il file zip
                                try
                                {
                                    // A failed delete of the zip is ignored; its contents are
                                    // already unpacked.
                                    File.Delete(pathZip);
                                }
                                catch
                                {

                                }
                            }
                        }
                        session.GetOptionValueEvent -= Session_GetOptionValueEvent;
                    }       // end using (SyncSession session ..)

                }   // end using (MessageClient comunicazione -server)

                // EndTime and OnSyncTerminated are reached only on success; any exception skips
                // both.
                sessionInfo.EndTime = DateTime.Now;
                OnSyncTerminated(new SyncTerminatedEventArgs(sessionInfo));
            }
            catch (System.IO.IOException ioEx)
            {
                // An IOException caused by a socket error becomes a warning asking the user to
                // retry; other IO errors propagate unchanged.
                if (ioEx.InnerException is SocketException)
                {
                    throw new WarningException("Connessione con il server persa. Riprovare.", ioEx);
                }
                else
                {
                    throw;
                }
            }
            catch (SocketException ex)
            {
                // The listed codes become ConnectionRefusedException with the server address and
                // port; any other code is wrapped with its message, code and time elapsed since
                // sessionInfo.StartTime.
                switch (ex.ErrorCode)
                {
                    case 10061:
                    case 10054:
                    case 10065:
                    case 10051:
                    case 10060:
                    case 11001:
                        throw new ConnectionRefusedException(ServerAddress, ServerPort, ex);
                    default:
                        throw new Exception(string.Format("{0} (SocketException.ErrorCode: {1}, tempo trascorso {2})", ex.Message, ex.ErrorCode, (DateTime.Now.Subtract(sessionInfo.StartTime))));
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Answers the docs.distribuzione.solopropri option with "0"; requests for any other option
        /// are left as the session set them.
        /// </summary>
        private void Session_GetOptionValueEvent(object sender, OptionEventArgs e)
        {
            if (e.OptionName == "docs.distribuzione.solopropri")
            {
                e.Value = "0";
            }
        }

        /// <summary>
        /// Downloads the progress group as its own transaction. session.ForceInit is saved,
        /// replaced by syncOptions.RequestInit and then by the server's is-init answer, and the
        /// finally block sets both ForceInit and syncOptions.RequestInit back to the saved
        /// ForceInit, so later steps see the init state from before this call.
        /// </summary>
        void SyncProgrGroup(
            MessageClient client,
            SyncSession session,
            SyncSubscriber subscriber,
            SyncSessionInfo sessionInfo
        )
        {
            bool sessionForceInit = session.ForceInit;
            try
            {
                session.ReleaseDatabase();
                session.ForceInit = syncOptions.RequestInit;
                var groupDownload = new ProgrGroup(session);
                var transDownload = subscriber.PrepareReceive(groupDownload);
                var res = SendSyncBeginDownload(client, session, groupDownload);
                var headerElements = new Dictionary<string, string>();
                headerElements.ParseXml(res.Data, "transaction-id", "is-init", "files");
                var transactionIdDown = headerElements.GetValueOrDefault("transaction-id", "").ToString();
                var requestInit = Boolean.Parse(headerElements.GetValueOrDefault("is-init", "").ToString());
                var files = headerElements.GetValueOrDefault("files", "").ToString();

                // aggiorno il valore dell'inizializzazione, forza anche una eventuale successiva inizializzazione del database
                syncOptions.RequestInit = session.ForceInit = requestInit;
                // When the server answers with an init, all local rows of the group are deleted
                // before receiving.
                if (requestInit)
                {
                    subscriber.DeleteAllData(groupDownload);
                }
                // Same sequence as the main data download: fetch each listed file, ReceiveGroup,
                // sum record counts, commit locally, then commit on the server.
                if (files != "" | requestInit)
                {
                    subscriber.BeginReceive(transDownload, groupDownload);
                    try
                    {
                        /***************/
                        var doc = new XmlDocument();
                        doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(String.Format("<files>{0}</files>", files))));
                        XmlNodeList nl = doc.SelectNodes("/files/file-name");
                        var item = 0;
                        client.Progress += client_DowloadProgress;
                        foreach (XmlNode node in nl)
                        {
                            item++;
                            downloadMessage = String.Format("File {0}/{1}", item, nl.Count);
                            DownloadFile(client, session, transactionIdDown, transDownload.Id, node.InnerText, item, nl.Count);
                        }
                        downloadMessage = "";
                        client.Progress -= client_DowloadProgress;
                        OnUpdateStatus("caricamento progressivi in mobile...");
                        subscriber.ReceiveGroup(transDownload);

                        foreach (TableFile tableFile in groupDownload.TableFiles.Values)
                        {
                            sessionInfo.RecordReceived += tableFile.TableStatistics.RecordReceived;
                        }

                        OnUpdateStatus("salvataggio progressivi in mobile...");
                        subscriber.Commit(transDownload);

                        OnSyncDataDownloadTerminated();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            subscriber.Rollback(transDownload);
                        }
                        catch (Exception)
                        {
                        }
                        throw;
                    }
                }

                // Committed on the server even if nothing was received.
                res = SendSyncCommit(client, session, transactionIdDown);
            }
            catch (SyncNoDataException)
            {
                // Non c'è nulla da sincronizzare in questa direzione ..
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                syncOptions.RequestInit = session.ForceInit = sessionForceInit;
            }
        }

        /// <summary>
        /// Downloads the statistics group; a user init or SyncStatistics set to ForceInit requests
        /// an init, and the flags are saved and reset as in SyncProgrGroup.
        /// </summary>
        void SyncStatsGroup(
            MessageClient client,
            SyncSession session,
            SyncSubscriber subscriber,
            SyncSessionInfo sessionInfo
        )
        {
            bool sessionForceInit = session.ForceInit;
            try
            {
                session.ReleaseDatabase();
                session.ForceInit = (syncOptions.RequestInit || syncOptions.SyncStatistics == SyncFilesMode.ForceInit);
                var groupDownload = new StatisticsGroup(session);
                var transDownload = subscriber.PrepareReceive(groupDownload);
                var res = SendSyncBeginDownload(client, session, groupDownload);
                var headerElements = new Dictionary<string, string>();
                headerElements.ParseXml(res.Data, "transaction-id", "is-init", "files");
                var transactionIdDown = headerElements.GetValueOrDefault("transaction-id", "").ToString();
                var requestInit = Boolean.Parse(headerElements.GetValueOrDefault("is-init", "").ToString());
                var files = headerElements.GetValueOrDefault("files", "").ToString();

                // aggiorno il valore dell'inizializzazione, forza anche una eventuale successiva inizializzazione del database
                syncOptions.RequestInit = session.ForceInit = requestInit;
                if (requestInit)
                {
                    // On a server init the three statistics tables are emptied by name rather than
                    // through the group.
                    subscriber.DeleteAllData("Stat", "StatViste", "StatVal");
                }
                if (files != "" | requestInit)
                {
                    subscriber.BeginReceive(transDownload, groupDownload);
                    try
                    {
                        /***************/
                        var doc = new XmlDocument();
                        doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(String.Format("<files>{0}</files>", files))));
                        XmlNodeList nl = doc.SelectNodes("/files/file-name");
                        var item = 0;
                        client.Progress += client_DowloadProgress;
                        foreach (XmlNode node in nl)
                        {
                            item++;
                            downloadMessage = String.Format("File {0}/{1}", item, nl.Count);
                            DownloadFile(client, session, transactionIdDown, transDownload.Id, node.InnerText, item, nl.Count);
                        }
                        downloadMessage = "";
                        client.Progress -= client_DowloadProgress;

                        OnUpdateStatus("caricamento dati in mobile...");
                        subscriber.ReceiveGroup(transDownload);
                        foreach (TableFile tableFile in groupDownload.TableFiles.Values)
                        {
                            sessionInfo.RecordReceived += tableFile.TableStatistics.RecordReceived;
                        }
                        OnUpdateStatus("salvataggio dati in mobile...");
                        subscriber.Commit(transDownload);
                        OnSyncDataDownloadTerminated();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            subscriber.Rollback(transDownload);
                        }
                        catch (Exception)
                        {
                        }
                        throw;
                    }
                }

                res = SendSyncCommit(client, session, transactionIdDown);
            }
            catch (SyncNoDataException)
            {
                // Non c'è nulla da sincronizzare in questa direzione ..
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                syncOptions.RequestInit = session.ForceInit = sessionForceInit;
            }
        }

        /// <summary>
        /// Downloads the single document history table, with ForceInit saved and reset like the
        /// other group helpers.
        /// </summary>
        void SyncDocStor(
            MessageClient client,
            SyncSession session,
            SyncSubscriber subscriber,
            SyncSessionInfo sessionInfo)
        {
            bool sessionForceInit = session.ForceInit;
            try
            {
                session.ReleaseDatabase();
                session.ForceInit = syncOptions.RequestInit;
                var tableDownload = new LorleTec.Sync.One.Tables.DocStor(session);
                var transDownload = subscriber.PrepareReceive(tableDownload);
                var res = SendSyncBeginDownload(client, session, tableDownload);
                var headerElements = new Dictionary<string, string>();
                headerElements.ParseXml(res.Data, "transaction-id", "is-init", "files");
                var transactionIdDown = headerElements.GetValueOrDefault("transaction-id", "").ToString();
                var requestInit = Boolean.Parse(headerElements.GetValueOrDefault("is-init", "").ToString());
                var files = headerElements.GetValueOrDefault("files", "").ToString();

                // aggiorno il valore dell'inizializzazione, forza anche una eventuale successiva inizializzazione del database
                syncOptions.RequestInit = session.ForceInit = requestInit;
                if (requestInit)
                {
                    // On init the table's rows are deleted before the new ones are received.
                    subscriber.DeleteAllData(tableDownload);
                }
                if (files != "" | requestInit)
                {
                    subscriber.BeginReceive(transDownload, tableDownload);
                    try
                    {
                        /***************/
                        var doc = new XmlDocument();
                        doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(String.Format("<files>{0}</files>", files))));
                        XmlNodeList nl = doc.SelectNodes("/files/file-name");
                        var item = 0;
                        client.Progress += client_DowloadProgress;
                        foreach (XmlNode node in nl)
                        {
                            item++;
                            downloadMessage = String.Format("File {0}/{1}", item, nl.Count);
                            DownloadFile(client, session, transactionIdDown, transDownload.Id, node.InnerText, item, nl.Count);
                        }
                        downloadMessage = "";
                        client.Progress -= client_DowloadProgress;

                        OnUpdateStatus("caricamento storico doc. in mobile...");
                        // A single table is received with ReceiveTable, and only its statistics
                        // are added to RecordReceived.
                        subscriber.ReceiveTable(transDownload);
                        sessionInfo.RecordReceived += tableDownload.TableStatistics.RecordReceived;

                        OnUpdateStatus("salvataggio storico doc. in mobile...");
                        subscriber.Commit(transDownload);
                        OnSyncDataDownloadTerminated();
                    }
                    catch (Exception)
                    {
                        try
                        {
                            subscriber.Rollback(transDownload);
                        }
                        catch (Exception)
                        {
                        }
                        throw;
                    }
                }

                res = SendSyncCommit(client, session, transactionIdDown);
            }
            catch (SyncNoDataException)
            {
                // Non c'è nulla da sincronizzare in questa direzione ..
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                syncOptions.RequestInit = session.ForceInit = sessionForceInit;
            }
        }

#region Crea documenti da Punti

        /// <summary>
        /// Sends the locally created mobile contacts to the server and links each local contact to
        /// the server code returned for it; with no mobile contacts no request is sent.
        /// </summary>
        private void CreateContacts(MessageClient client, SyncSessionBase session, SyncOptions syncOptions)
        {
            // The storage is cast to OneStorage for the repository; a different storage type
            // throws InvalidCastException.
            ContattiRepository repo = new ContattiRepository((One.Repositories.OneStorage)this.syncOptions.Storage);
            var contacts = repo.GetAll(TipiContatto.Mobile);
            if (contacts.Count() > 0)
            {
                StringBuilder xml = new StringBuilder();
                // Adds agent, device id and session id to the usual header, then one contact
                // element per contact.
                xml.AppendFormat("<parameters><credential>{0}</credential><az>{1}</az><pubid>{2}</pubid><partid>{3}</partid><codage>{4}</codage><deviceid>{5}</deviceid><sessionid>{6}</sessionid>",
                    syncOptions.Credentials,
                    syncOptions.Azienda,
                    syncOptions.PubbId,
                    syncOptions.PartId,
                    syncOptions.CodAge,
                    syncOptions.DeviceId,
                    session.Id
                    );

                EntityMetadata meta = EntityMetadata.GetMetadata(typeof(Contatto));
                xml.Append("<contacts>");

                foreach (var c in contacts)
                {
                    xml.Append("<contact>");

                    // az and cod come from the key and are written before the metadata fields.
                    xml.AppendFormat("<az>{0}</az>", c.Key.Az);
                    xml.AppendFormat("<cod>{0}</cod>", c.Key.Cod);
                    // Each field becomes an element named by its lowercase field name; DateTime
                    // values use yyyy/MM/dd HH:mm:ss, other values use ToString, null
                    // reference-type values become empty, and the text is XML-escaped.
                    foreach (FieldMetadata fm in meta.Fields)
                    {
                        object value = fm.PropertyInfo.GetValue(c);
                        if (value == null)
                        {
                            if (fm.PropertyInfo.PropertyType == typeof(DateTime))
                            {
                                value = SqlLiterals.SqlDateMin.ToString("yyyy/MM/dd HH:mm:ss");
                            }
                            else if (fm.PropertyInfo.PropertyType.IsValueType)
                            {
                                value = fm.PropertyInfo.PropertyType.GetDefaultValue();
                            }
                            else
                            {
                                value = "";
                            }
                        }
                        else if (fm.PropertyInfo.PropertyType == typeof(DateTime))
                        {
                            value = ((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss");
                        }
                        else
                        {
                            value = value.ToString();
                        }

                        xml.AppendFormat("<{0}>{1}</{0}>", fm.FieldName.ToLower(), Xml.EscapeString((string)value)); ;
                    }

                    xml.Append("</contact>");
                }
                xml.Append("</contacts>");
                xml.Append("</parameters>");

                // For each contacts element in the reply only the first az, cod and codmobile are
                // read, a missing one counting as 0.
                XDocument _doc = XDocument.Parse(this.SendTextAction(client, "create-contacts", xml.ToString(), 60000, 5).Data);
                foreach (var doc in _doc.Descendants("contacts"))
                {
                    var element = doc.Descendants("az").FirstOrDefault();
                    Int16 az = Int16.Parse(element != null ? element.Value : "0");
                    element = doc.Descendants("cod").FirstOrDefault();
                    Int32 cod = Int32.Parse(element != null ? element.Value : "0");
                    element = doc.Descendants("codmobile").FirstOrDefault();
                    Int32 codmobile = Int32.Parse(element != null ? element.Value : "0");
                    // A triple with any zero is ignored; otherwise the local contact codmobile is
                    // consolidated with server code cod.
                    if ((az != 0) && (cod != 0) && (codmobile != 0))
                    {
                        repo.ConsolidateLocalLead(az, codmobile, cod);
                    }
                }

            }
        }

#endregion

        /// <summary>
        /// Sends an echo on the client that raised the event, cast from sender.
        /// </summary>
        private void Client_Waiting(object sender, EventArgs e)
        {
            Echo((MessageClient)sender, "b:a");
        }

        /// <summary>
        /// Turns a transfer progress event into a status line. Count 600000 and Received 300000
        /// give 50%; totals above 524288 bytes show in MB, 600000/1048576 = 0.57, those above 512
        /// in KB, smaller ones in plain bytes.
        /// </summary>
        private void client_DowloadProgress(object sender, LorleTec.Core.Net.SocketServer.ProgressEventArgs e)
        {
            double progress = Math.Round(((double)e.Received / (double)e.Count) * 100);
            double send;
            string sendDesc;
            if (e.Count > 524288) // MB
            {
                sendDesc = "MB";
                send = Math.Round(e.Count / 1048576.0d, 2);
            }
            else if (e.Count > 512) // KB
            {
                sendDesc = "KB";
                send = Math.Round(e.Count / 1024.0d, 2);
            }
            else
            {
                sendDesc = "B"; // Byte
                send = e.Count;
            }

            double total = Math.Round(e.Count / 1048576.0d, 2);

            string msg;
            // During a multi-file download a downloadMessage such as File 2/5 replaces the generic
            // prefix.
            if (String.IsNullOrEmpty(downloadMessage))
            {
                msg = String.Format("Trasferimento in corso di {1} {2}: {0}%", progress, send, sendDesc);
            }
            else
            {
                msg = String.Format("{3} {1} {2}: {0}%", progress, send, sendDesc, downloadMessage);
            }

            OnUpdateStatus(msg);
        }

        /// <summary>
        /// Extracts every zip entry under syncOptions.ResourceFilesPath, creating missing
        /// subfolders first.
        /// </summary>
        private void UnpackResourceFiles(string pathIn)
        {
            using (ZipStorer zip = ZipStorer.Open(pathIn, FileAccess.Read))
            {
                // Read the central directory collection
                List<ZipStorer.ZipFileEntry> dir = zip.ReadCentralDir();

                string basePath = Path.GetFullPath(syncOptions.ResourceFilesPath);
                // Comparing with a trailing separator keeps a sibling folder such as Resources2
                // from matching Resources.
                string basePrefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;

                foreach (ZipStorer.ZipFileEntry entry in dir)
                {
                    string path = Path.GetFullPath(Path.Combine(basePath, entry.FilenameInZip));
                    // An entry whose resolved full path lies outside the base folder, such as one
                    // named ../x.txt, is skipped without error.
                    if (!path.StartsWith(basePrefix, StringComparison.Ordinal))
                    {
                        continue;
                    }
                    // assicurtomi che crei A. tutte le sottocartelle necessarie
                    string subpath = Path.GetDirectoryName(path);
                    if (!Directory.Exists(subpath))
                    {
                        Directory.CreateDirectory(subpath);
                    }

                    zip.ExtractFile(entry, path);
                }
            }
        }

        /// <summary>
        /// Moves received files from pathIn/transactionId/Files into destFolder: deletion markers
        /// are handled first, then every subfolder and file is copied over, overwriting existing
        /// files.
        /// </summary>
        private void UpdateFileImages(
            string pathIn,
            string transactionId,
            string destFolder,
            SyncFilesMode syncFiles)
        {
            string fileInPath = Path.Combine(pathIn, transactionId);
            fileInPath = Path.Combine(fileInPath, "Files");

            // verifico se la cartella sorgente esiste e prepara la cartella di destinazione
            if (Directory.Exists(destFolder))
            {
                // ForceInit deletes only the top-level files of an existing destination; its
                // subfolders and their files stay.
                if (syncFiles == SyncFilesMode.ForceInit)
                {
                    // pulisco la cartella destinazione
                    foreach (var old in Directory.GetFiles(destFolder))
                    {
                        File.Delete(old);
                    }
                    Directory.CreateDirectory(destFolder);
                }
            }
            else
            {
                Directory.CreateDirectory(destFolder);
            }

            // With no Files folder in the transaction nothing is copied, though destFolder has
            // already been prepared.
            if (Directory.Exists(fileInPath))
            {
                // Each first-level folder under Files is mirrored onto destFolder by replacing its
                // path prefix, so dir/sub/a.jpg becomes destFolder/sub/a.jpg.
                foreach (string dir in Directory.GetDirectories(fileInPath))
                {
                    // processo prima i file marcati come _deleted
                    foreach (var deletedFile in Directory.GetFiles(dir, "*_deleted"))
                    {
                        // trovo il file corrispondente e al cancello
                        string fileName = Path.GetFileName(deletedFile);
                        // Drops the 8-character _deleted suffix, so photo.jpg_deleted removes
                        // photo.jpg from destFolder; the marker itself is deleted too, so the copy
                        // below never sees it.
                        fileName = fileName.Remove(fileName.Length - 8, 8);
                        fileName = Path.Combine(destFolder, fileName);

                        if (File.Exists(fileName))
                        {
                            File.Delete(fileName);
                        }

                        // e il file stesso
                        File.Delete(deletedFile);
                    }

                    // crei tutte le sottocartelle necessartie 
                    foreach (string newDir in Directory.GetDirectories(dir, "*", SearchOption.AllDirectories))
                        Directory.CreateDirectory(newDir.Replace(dir, destFolder));

                    //crei tutti i files 
                    foreach (string file in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
                        File.Copy(file, file.Replace(dir, destFolder), true);
                }
            }
        }

        /// <summary>
        /// Asks the server to close the shift for a warehouse and agent, sending the device time as
        /// invariant yyyy-MM-dd HH:mm:ss and the URI-escaped client agent; printer and report
        /// parameters are sent empty.
        /// </summary>
        public void SendActionCloseWorkShift(MessageClient client, int codMag, string codAge)
        {
            string message = string.Format("<parameters><credential>{0}</credential><az>{1}</az><pubid>{2}</pubid><partid>{3}</partid><codmag>{4}</codmag><codage>{5}</codage><orapalmare>{6}</orapalmare><client-agent>{7}</client-agent><printer></printer><report-parameters></report-parameters></parameters>",
                syncOptions.Credentials,
                syncOptions.Azienda,
                syncOptions.PubbId,
                syncOptions.PartId,
                codMag,
                codAge,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Uri.EscapeDataString(syncOptions.ClientAgent)
                );
            var res = SendTextAction(client, "close-work-shift", message, 60000, 5);
        }

        /// <summary>
        /// Asks the server for an XE document of the given type, agent and warehouse on the given
        /// day, sending the type as its integer value and the day as yyyyMMdd, and returns anno, nr
        /// and serie from the reply as "anno A nr N/S".
        /// </summary>
        public string SendActionCreateXEDocument(MessageClient client, DocXETipo tipo, DateTime data, string codAge, int codMag)
        {
            string message = string.Format("<parameters><credential>{0}</credential><az>{1}</az><pubid>{2}</pubid><partid>{3}</partid><tipo>{4}</tipo><codmag>{5}</codmag><codage>{6}</codage><data>{7}</data><orapalmare>{8}</orapalmare><client-agent>{9}</client-agent></parameters>",
                syncOptions.Credentials,
                syncOptions.Azienda,
                syncOptions.PubbId,
                syncOptions.PartId,
                (int)tipo,
                codMag,
                codAge,
                data.Date.ToString("yyyyMMdd"),
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                Uri.EscapeDataString(syncOptions.ClientAgent)
                );
            var res = SendTextAction(client, "create-xedocument", message, 60000, 5);

            return string.Format("anno {0} nr {1}/{2}", XmlInnerTextSimple(res.Data, "anno"), XmlInnerTextSimple(res.Data, "nr"), XmlInnerTextSimple(res.Data, "serie"));
        }

    }
}
