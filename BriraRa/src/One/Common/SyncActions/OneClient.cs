/*
 * Sends XML-wrapped actions through a MessageClient and turns the UTF-16 XML replies into results
 * or exceptions. The query, scalar and put methods build a parameters XML string, run
 * SendTextAction on a thread-pool task, then unwrap the returned data element. For row queries the
 * payload goes to a temp file, and ImportTable streams it row by row into a caller callback,
 * raising status events and sending keep-alives along the way. Every request passes through
 * FormatActionRequest, which applies the instance's encoding setting, and UnPacketDataResults
 * decodes every text reply; the status, type and message it yields choose which exception is
 * thrown. Timeouts are static, so every instance shares them.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Security;
using System.Xml.XPath;
using System.Threading.Tasks;
using LorleTec.Sync.Common;
using LorleTec.Core.Utils;
using One.Core;
using One.Core.Exceptions;
using LorleTec.Core;
using LorleTec.Core.Data;
using LorleTec.Core.Net.SocketServer;
using LorleTec.Internal.Core.Data.Virtual;
using System.Collections.Generic;
using BriraRa.Core;

namespace One.Common.SyncActions
{
    public class OneClient : IDisposable
    {
        #region Constant

        /// <summary>
        /// Sent as the proto element of every standard parameter block built by
        /// SerializeStandardParameters.
        /// </summary>
        public const int ProtocolVersion = 1;

        #endregion Constant

        #region Fields

        /// <summary>
        /// SendBinaryAction searches the raw reply for this code inside a status/code element to
        /// detect a failed action.
        /// </summary>
        protected const string STATUS_CODE_ERR = "ERR";
        /// <summary>
        /// SendTextAction compares the reply status with this value, ignoring case; any other
        /// status, including an empty one, is treated as an error.
        /// </summary>
        protected const string STATUS_CODE_OK  = "OK";

        protected const int DEFAULT_SERVER_PORT     = 1177;

        /// <summary>
        /// Set by Dispose(bool) so that disposal work runs only once per instance.
        /// </summary>
        protected bool Disposed;

        /// <summary>
        /// These timeouts, in milliseconds, are static, so a change made through the properties
        /// affects every OneClient in the process.
        /// </summary>
        private static int getDataTimeout       = 10000;
        private static int putDataTimeout       = 60000;
        private static int keepAliveTimeout     = 15000;

        /// <summary>
        /// Read by FormatActionRequest to decide whether the action data is sent as base64 of its
        /// UTF-8 bytes or as plain text.
        /// </summary>
        private ActionDataEnconding actionDataEnconding;

        #endregion Fields

        #region Events

        public event EventHandler<MessageEventArgs> StatusMessage;

        #endregion Events

        #region Properties

        public static int GetDataTimeout
        {
            get { return OneClient.getDataTimeout; }
            set { OneClient.getDataTimeout = value; }
        }

        public static int PutDataTimeout
        {
            get { return OneClient.putDataTimeout; }
            set { OneClient.putDataTimeout = value; }
        }

        public static int KeepAliveTimeout
        {
            get { return OneClient.keepAliveTimeout; }
            set { OneClient.keepAliveTimeout = value; }
        }

        public ActionDataEnconding ActionDataEnconding
        {
            get { return this.actionDataEnconding; }
            set { this.actionDataEnconding = value; }
        }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Uses the shared KeepAliveTimeout and quiet mode, so no "sending" status message is
        /// raised, and returns the unwrapped data of the reply.
        /// </summary>
        public virtual string Echo(MessageClient client, string message)
        {
            return this.SendTextAction(client, "echo", message.EscapeString(), KeepAliveTimeout, true).Data;
        }

        public virtual string KeepAlive(MessageClient client, string message)
        {
            // An empty session id leaves the session-id element out of the parameters.
            return this.KeepAlive(client, "", message);
        }

        public virtual string KeepAlive(MessageClient client, string sessionId, string message)
        {
            string parameters =
                "<parameters>";

            if (!string.IsNullOrEmpty(sessionId))
            {
                parameters += string.Format("<session-id>{0}</session-id>", sessionId);
            }

            if (!string.IsNullOrEmpty(message))
            {
                parameters += string.Format("<message>{0}</message>", message);
            }

            parameters +=
                "</parameters>";

            try
            {
                // Quiet mode keeps periodic keep-alives, such as those from ImportTable, from
                // flooding the status event with "sending" messages.
                return this.SendTextAction(client, "keep-alive", message.EscapeString(), KeepAliveTimeout, true).Data;
            }
            catch (SyncServerException e)
            {
                // A server failure whose inner message is empty is treated as an empty keep-alive
                // reply rather than an error; any other server failure is rethrown.
                if (e.InnerException.Message == "")
                {
                    return "";
                }

                throw;
            }
        }

        public ActionResponseText SendTextAction(MessageClient client, string actionId, string parameters, int responseTimeout)
        {
            return this.SendTextAction(client, actionId, parameters, responseTimeout, false);
        }

        /// <summary>
        /// Retries the single-attempt send without beQuiet, so each attempt raises the "sending"
        /// status message.
        /// </summary>
        public ActionResponseText SendTextAction(MessageClient client, string actionId, string parameters, int responseTimeout, int maxRetry)
        {
            return SendTextAction(client, actionId, parameters, responseTimeout, maxRetry, false);
        }

        /// <summary>
        /// Makes up to maxRetry + 1 attempts, retrying only on no data, timeout or invalid command
        /// syntax; for example, maxRetry 2 allows three sends before the last exception is
        /// rethrown. A negative maxRetry never enters the loop and returns null.
        /// </summary>
        public ActionResponseText SendTextAction(MessageClient client, string actionId, string parameters, int responseTimeout, int maxRetry, bool beQuiet)
        {
            ActionResponseText response = null;

            int currentRetry = 0;
            // A successful attempt sets response to a non-null value, which ends the loop.
            while (response == null && currentRetry <= maxRetry)
            {
                try
                {
                    response = this.SendTextAction(client, actionId, parameters, responseTimeout, beQuiet);
                }
                catch (SyncNoDataException)
                {
                    if (currentRetry < maxRetry)
                    {
                        currentRetry++;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (System.TimeoutException)
                {
                    if (currentRetry < maxRetry)
                    {
                        currentRetry++;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (InvalidCommandSyntaxException)
                {
                    if (currentRetry < maxRetry)
                    {
                        currentRetry++;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception)
                {
                    // Any other exception, including server and warning errors, is rethrown at
                    // once with no retry.
                    throw;
                }
            }

            return response;
        }

        /// <summary>
        /// Sends one request and waits up to responseTimeout for the reply. The reply is written to
        /// a temp file and parsed by UnPacketDataResults. A non-OK status is mapped to a specific
        /// exception; otherwise the unwrapped data, message, type and status come back in an
        /// ActionResponseText.
        /// </summary>
        public virtual ActionResponseText SendTextAction(MessageClient client, string actionId, string parameters, int responseTimeout, bool beQuiet)
        {
            string actionRequest;
            byte[] actionResponse;
            ActionResponseText response;
            string actionIdTextForUser;

            if (!beQuiet)
            {
                // With beQuiet only the "sending" message is skipped; the received-bytes message
                // below is always raised.
                actionIdTextForUser = this.GetActionIdTextForUser(actionId);
                this.OnUpdateStatus("invio comando '{0}'...", actionIdTextForUser);
            }

            actionRequest = this.FormatActionRequest(actionId, parameters);

            actionResponse = client.Send(actionRequest, responseTimeout);
            this.OnUpdateStatus("ricevuti {0} bytes...", (actionResponse != null ? actionResponse.Length : 0).ToString());

            // An empty reply throws SyncNoDataException, which the retry overload treats as
            // retryable.
            if (actionResponse == null || actionResponse.Length == 0)
            {
                throw new SyncNoDataException("Nessuna risposta ricevuta");
            }

            // Save datatable in temporary file data
            string statusCode = "";
            string errMessage = "";
            string errorType = "";
            string errorDetails = "";
            // The reply goes through a temp file before parsing so that the byte array can be
            // released before the decoded string and XML document are built.
            string tmpFile = Path.GetTempFileName();

            using (FileStream fs = File.Create(tmpFile))
            {
                fs.Write(actionResponse, 0, actionResponse.Length);
                fs.Flush();
            }

            // Release memory
            actionResponse = null;
            // A full collection is forced so the large reply buffer can be reclaimed before
            // parsing allocates again.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // The file-based overload reads the whole file back into bytes and parses it as UTF-16
            // XML; malformed XML becomes a WarningException.
            this.UnPacketDataResults(actionId, tmpFile, out statusCode, out errorType, out errMessage, out errorDetails);
            try
            {
                // Deletion failures are ignored, so a temp file may be left behind.
                File.Delete(tmpFile);
            }
            catch { }

            // The error cases below are checked in order, and the first one that matches decides
            // which exception is thrown.
            if (String.Compare(statusCode, STATUS_CODE_OK, true) != 0)
            {
                // This comparison is case-sensitive, while the InvalidCommandSyntax check below
                // ignores case.
                if (String.Compare(errorType, "warning") == 0)
                {
                    throw new WarningException(String.Format("{1}\n\n(azione '{0}')", actionId, errMessage));
                }

                if (String.Compare(errorType, "InvalidCommandSyntax", true) == 0)
                {
                    // This exception type is the one the retry overload resends on, unlike the
                    // WarningExceptions thrown by the other checks.
                    throw new InvalidCommandSyntaxException(String.Format("Connessione con il server persa ('{0}' - comando non valido)", actionId));
                }

                // IndexOf > 0 requires the text to start after the first character of the message;
                // a match at index 0 does not take this branch.
                if ((errMessage != null) && (errMessage.IndexOf("Session not found", StringComparison.CurrentCultureIgnoreCase) > 0))
                {
                    throw new WarningException(String.Format("Connessione con il server persa ('{0}' - sessione non trovata)", actionId));
                }

                if ((errMessage != null) && (errMessage.IndexOf("Licenza non valida", StringComparison.CurrentCultureIgnoreCase) > 0))
                {
                    throw new WarningException("Licenza non presente o non valida, la sincronizzazione è disabilitata.");
                }

                if (errMessage != null)
                {
                    if (((errMessage.IndexOf("Username o Password non validi", StringComparison.CurrentCultureIgnoreCase) > 0)) ||
                        ((errMessage.IndexOf("Username o Password mancanti", StringComparison.CurrentCultureIgnoreCase) > 0)))
                    {
                        throw new WarningException("Nome utente o password non validi");
                    }
                }

                // Both datasource conditions must hold: an ArgumentException marker anywhere in
                // the message, and the words "datasource" and the invalid-request phrase after its
                // first character.
                if (((errMessage != null) && (errMessage.IndexOf("System.ArgumentException:", StringComparison.CurrentCultureIgnoreCase) > -1)) &&
                   ((errMessage.IndexOf("datasource", StringComparison.CurrentCultureIgnoreCase) > 0) && (errMessage.IndexOf("mancante o formato richiesta non valido", StringComparison.CurrentCultureIgnoreCase) > 0)))
                {
                    throw new WarningException("Datasource specificato non valido");
                }

                if (((errMessage != null) && (errMessage.IndexOf("System.ArgumentException:", StringComparison.CurrentCultureIgnoreCase) > -1)) &&
                    ((errMessage.IndexOf("named-query", StringComparison.CurrentCultureIgnoreCase) > 0) && (errMessage.IndexOf("mancante o formato richiesta non valido", StringComparison.CurrentCultureIgnoreCase) > 0)))
                {
                    throw new WarningException("Query non valida o mancante");
                }

                // For argument errors, only the first line of the message is shown to the user,
                // without the exception type prefix.
                if (errorType == "argument" && errMessage != null)
                {
                    // A carriage return is looked for first and a line feed only if none is found,
                    // so both CRLF and LF messages are cut at the end of their first line.
                    var traceIndex = errMessage.IndexOf("\r");

                    if (traceIndex == -1)
                    {
                        traceIndex = errMessage.IndexOf("\n");
                    }

                    string message;

                    /* se ho un trace-back rimuovo il text or the trace back, else considero l'intero messaggio */
                    if (traceIndex > 1)
                    {
                        // For example, "System.ArgumentException: bad id\r\n at ..." becomes
                        // "System.ArgumentException: bad id", and then "bad id" once the prefix is
                        // removed.
                        message = errMessage.Substring(0, traceIndex);

                        // Se il messaggio è relativo al tipo ArgumentException non lo riporta
                        if (message.StartsWith("System.ArgumentException: ", StringComparison.CurrentCultureIgnoreCase))
                            message = message.Substring("System.ArgumentException: ".Length);
                    }
                    else
                    {
                        message = errMessage;
                    }

                    throw new WarningException(String.Format("{1}\n\n(azione '{0}')", actionId, message));
                }

                // tolgo eventuale messaggio di stack trace:
                // rimango con il primo nessaggio sino al delimitatore "---"

                // 1) primo considero sono il messaggio precedente i dettagli
                var errMessageHead = errMessage ?? "";

                // The head is the text between the first colon and the next "---". For example,
                // "Err: bad value --- at foo" gives a colon at 3 and "---" at 15, so Substring(4,
                // 11) yields " bad value ".
                int indexError = errMessageHead.IndexOf(":");
                if (indexError > 0)
                {
                    // 2) poi se trovo il delimitatore separatore tra messaggio e dettaglio tronco la stringa
                    // se non trovo il delimitatore considero l'intero messaggio
                    var separatorIndex = errMessageHead.IndexOf("---", indexError + 1);
                    if (separatorIndex > 0)
                    {
                        errMessageHead = errMessageHead.Substring(indexError + 1, separatorIndex - indexError - 1);
                    }
                }

                // Exception
                var innerEx = new Exception(errMessage);

                // TextException
                var exTxt = $"Stato Errore {statusCode}, Tipo Errore {errorType}: {errMessageHead}";

                // The full server message is kept as the inner exception, while the shortened head
                // goes into the exception text.
                throw new SyncServerException(String.Format("Esecuzione dell'azione '{0}' non riuscita", actionId), exTxt, innerEx);
            }

            // Release memory
            actionResponse = null;

            // Results
            response = new ActionResponseText()
            {
                ActionId    = actionId,
                Data        = errorDetails,
                Error       = errMessage,
                ErrorType   = errorType,
                Status      = statusCode
            };

            return response;
        }

        /// <summary>
        /// Reads the table file, passes the schema to processSchema if one is given, then calls
        /// action with each row, its zero-based index and the total row count. Returns the number
        /// of rows processed.
        /// </summary>
        private int ImportTable(MessageClient client, string fileName, Action<Row, int, int> action, Action<DataTable> processSchema)
        {
            int rowIndex    = 0;
            // Starting at the current time makes the first row trigger a keep-alive, after which
            // one is sent at most every five minutes.
            DateTime nextKeepAlive  = DateTime.Now;

            OnUpdateStatus("aggiornamento database locale");

            using (var dataProvider = new TextReaderDataProvider(fileName))
            {
                var dataTable   = new DataTable(dataProvider);
                processSchema?.Invoke(dataTable);

                int rowsCount   = dataTable.Rows.Count;

                foreach (var row in dataTable.Rows)
                {
                    action(row, rowIndex, rowsCount);

                    // Status
                    rowIndex++;
                    // Progress is reported every 100 rows; for example, 300 of 1200 rows is
                    // reported as 25%.
                    if ((rowIndex % 100) == 0)
                    {
                        if (rowsCount > 0)
                        {
                            OnUpdateStatus(string.Format("aggiornamento {0}: {1}%", GetImportTableUserMessage(row.Table.Schema.Name), Math.Round(((double)rowIndex / (double)rowsCount) * 100)));
                        }
                        else
                        {
                            // With no known row count, only the number of rows processed so far is
                            // reported.
                            OnUpdateStatus(string.Format("aggiornamento {0}: {1}", GetImportTableUserMessage(row.Table.Schema.Name), rowIndex));
                        }
                    }

                    // Keep alive
                    if (DateTime.Now > nextKeepAlive)
                    {
                        nextKeepAlive = DateTime.Now.AddMinutes(5);
                        try
                        {
                            // Keep-alive failures are swallowed so that a long import is not
                            // aborted by a failed keep-alive.
                            KeepAlive(client, string.Format("IMP: {0}", rowIndex));
                        }
                        catch { }
                    }
                }
            }

            return rowIndex;
        }

        /// <summary>
        /// Maps the known action ids to the Italian phrase shown in status messages; any other id
        /// is shown as it is.
        /// </summary>
        protected virtual string GetActionIdTextForUser(string actionId)
        {
            switch (actionId)
            {
                case "datetime":
                    return "richiesta data e ora server";
                case "keep-alive":
                    return "operazione in corso";
                case "get-data":
                    return "ricezione dati";
                case "put-data":
                    return "invio dati";
                case "get-scalar":
                    return "lettura dato";
                default:
                    return actionId;
            }
        }

        /// <summary>
        /// The table name is used as it is; derived classes can override this to show a friendlier
        /// label in progress messages.
        /// </summary>
        protected virtual string GetImportTableUserMessage(string tableName)
        {
            return tableName;
        }
        #endregion Public Methods

        #region Helper Method

        /// <summary>
        /// Uses the same retry rules as the text overload: up to maxRetry + 1 attempts, retrying
        /// only on no data, timeout or invalid command syntax.
        /// </summary>
        protected virtual ActionResponseBinary SendBinaryAction(MessageClient client, string actionId, string parameters, int responseTimeout, int maxRetry)
        {
            ActionResponseBinary response = null;

            int currentRetry = 0;
            while (response == null && currentRetry <= maxRetry)
            {
                try
                {
                    response = this.SendBinaryAction(client, actionId, parameters, responseTimeout);
                }
                catch (SyncNoDataException)
                {
                    if (currentRetry < maxRetry)
                    {
                        currentRetry++;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (System.TimeoutException)
                {
                    if (currentRetry < maxRetry)
                    {
                        currentRetry++;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (InvalidCommandSyntaxException)
                {
                    if (currentRetry < maxRetry)
                    {
                        currentRetry++;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            return response;
        }

        /// <summary>
        /// Returns the raw reply bytes and parses the XML only when the reply contains the error
        /// status marker, so a successful binary payload is never decoded as XML.
        /// </summary>
        protected virtual ActionResponseBinary SendBinaryAction(MessageClient client, string actionId, string parameters, int responseTimeout)
        {
            this.OnUpdateStatus("invio comando '{0}'...", this.GetActionIdTextForUser(actionId));

            byte[] actionResponse = client.Send(this.FormatActionRequest(actionId, parameters), responseTimeout);
            if ((actionResponse == null) || (actionResponse.Length == 0))
            {
                throw new SyncNoDataException("Nessuna risposta ricevuta");
            }

            // The whole reply is decoded as UTF-16 only to search for the ERR marker; the decoded
            // string is not kept.
            if (Encoding.Unicode.GetString(actionResponse, 0, actionResponse.Length).IndexOf(string.Format("<status><code>{0}</code>", STATUS_CODE_ERR)) > -1)
            {
                // Save datatable in temporary file data
                string statusCode = "";
                string errMessage = "";
                string errorType = "";
                string errorDetails = "";
                string tmpFile = Path.GetTempFileName();

                using (FileStream fs = File.Create(tmpFile))
                {
                    fs.Write(actionResponse, 0, actionResponse.Length);
                    fs.Flush();
                }

                // Release memory
                actionResponse = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();

                this.UnPacketDataResults(actionId, tmpFile, out statusCode, out errorType, out errMessage, out errorDetails);
                try
                {
                    File.Delete(tmpFile);
                }
                catch { }

                // Only the first few error classifications of the text path are applied here; the
                // login, datasource, query and argument cases fall through to SyncServerException.
                if (String.Compare(errorType, "warning") == 0)
                {
                    throw new WarningException(String.Format("{1}\n\n(azione '{0}')", actionId, errMessage));
                }

                if (String.Compare(errorType, "InvalidCommandSyntax", true) == 0)
                {
                    throw new InvalidCommandSyntaxException(String.Format("Connessione con il server persa ('{0}' - comando non valido)", actionId));
                }

                if ((errMessage != null) && (errMessage.IndexOf("Session not found", StringComparison.CurrentCultureIgnoreCase) > 0))
                {
                    throw new WarningException(String.Format("Connessione con il server persa ('{0}' - sessione non trovata)", actionId));
                }

                if ((errMessage != null) && (errMessage.IndexOf("Licenza non valida", StringComparison.CurrentCultureIgnoreCase) > 0))
                {
                    throw new WarningException("Licenza non presente o non valida, la sincronizzazione è disabilitata.");
                }

                // tolgo eventuale messaggio di stack trace:
                // rimango con il primo nessaggio sino al delimitatore "---"

                // 1) primo considero sono il messaggio precedente i dettagli
                var errMessageHead = errMessage ?? "";

                int indexError = errMessageHead.IndexOf(":");
                if (indexError > 0)
                {
                    // 2) poi se trovo il delimitatore separatore tra messaggio e dettaglio tronco la stringa
                    // se non trovo il delimitatore considero l'intero messaggio
                    var separatorIndex = errMessageHead.IndexOf("---", indexError + 1);
                    if (separatorIndex > 0)
                    {
                        errMessageHead = errMessageHead.Substring(indexError + 1, separatorIndex - indexError - 1);
                    }
                }

                // Exception
                var innerEx = new Exception(errMessage);

                // TextException
                var exTxt = $"Stato Errore {statusCode}, Tipo Errore {errorType}: {errMessageHead}";

                throw new SyncServerException(String.Format("Esecuzione dell'azione '{0}' non riuscita", actionId), exTxt, innerEx);
            }

            return new ActionResponseBinary()
            {
                ActionId = actionId,
                Data = actionResponse
            };

        }

        /// <summary>
        /// Format action request.
        /// </summary>
        protected string FormatActionRequest(string actionId, string data)
        {
            // Encoding to base64?
            if (this.ActionDataEnconding == ActionDataEnconding.Base64)
            {
                // For example, "abc" is sent as "YWJj"; the encoding attribute written below tells
                // the server how to read the data.
                data = Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
            }

            // The data is inserted without XML escaping when not base64-encoded, so callers supply
            // already well-formed XML content.
            return
                string.Format(
                    "<action><name>{0}</name><data encoding=\"{1}\">{2}</data></action>", actionId,
                    (this.ActionDataEnconding == ActionDataEnconding.Base64) ? "base64" : "none", data);
        }

        /// <summary>
        /// The format string and its parameters are combined with String.Format only when the event
        /// has subscribers.
        /// </summary>
        protected virtual void OnUpdateStatus(string mesFormat, params string[] mesParams)
        {
            // Notify message
            if (this.StatusMessage != null)
            {
                this.StatusMessage(this, new MessageEventArgs(String.Format(mesFormat, mesParams)));
            }
        }

        protected string SerializeParameter(string name, object parValue)
        {
            return SerializeParameter(name, parValue, true);
        }

        /// <summary>
        /// Writes one XML element named after the parameter. With type info, the name, type and
        /// value are XML-escaped and the type is the short .NET type name, or "null" with an empty
        /// value for null.
        /// </summary>
        protected virtual string SerializeParameter(string name, object parValue, bool includeTypeInfo)
        {
            string parameters   = "";

            string value;
            string type;
            if (parValue == null)
            {
                value   = "";
                type    = "null";
            }
            else
            {
                if (parValue is DateTime)
                {
                    // In a custom format, ':' is replaced by the culture's time separator, so any
                    // '.' it produces is turned back into ':' to keep the wire format fixed.
                    value   = ((DateTime)parValue).ToString("yyyyMMdd HH:mm:ss").Replace('.', ':');
                    type    = typeof(DateTime).Name;
                }
                else
                {
                    value   = parValue.ToString();
                    type    = parValue.GetType().Name;
                }
            }

            if (includeTypeInfo)
            {
                parameters  = string.Format(@"<{0} type=""{1}"">{2}</{0}>", SecurityElement.Escape(name),
                                                                            SecurityElement.Escape(type),
                                                                            SecurityElement.Escape(value));
            }
            else
            {
                // Without type info, the name and value are inserted without escaping.
                parameters  = string.Format(@"<{0}>{1}</{0}>", name, value);
            }

            return parameters;
        }

        /// <summary>
        /// Builds the proto, credential and datasource elements that open every query and put
        /// parameter block; the values are inserted as they are.
        /// </summary>
        protected string SerializeStandardParameters(string credentials, string datasource)
        {
            return
                string.Format("<proto>{0}</proto><credential>{1}</credential><datasource>{2}</datasource>",
                                                                        ProtocolVersion, credentials, datasource);
        }
        #endregion Helper Method

        #region IDisposable Members

        /// <summary>
        /// Dispose object
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Dispose object
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Only sets the flag once; because the method is virtual, derived classes can override
            // it to release their own resources.
            if (!this.Disposed)
            {
                this.Disposed = true;
            }
        }

        #endregion IDisposable Members

        #region Serialize parameters Extension Methods
        /// <summary>
        /// Concatenates the serialized parameters in enumeration order; an empty sequence gives an
        /// empty string.
        /// </summary>
        protected string SerializeParameters(IEnumerable<Tuple<string, object>> parameters, bool includeTypeInfo = true)
        {
            var retValue = "";

            foreach (var param in parameters)
            {
                retValue += SerializeParameter(param.Item1, param.Item2, includeTypeInfo);
            }

            return retValue;
        }
        #endregion Serialize parameters Extension Methods

        #region Get Extension Methods

        public async Task<int> GetNamedData(MessageClient client, string credentials, string dataSource, string namedQuery, Action<Row, int, int> processRow, int timeout = 10000)
        {
            return await GetNamedData(client, credentials, dataSource, namedQuery, null, processRow, timeout);
        }
        public async Task<int> GetNamedData(MessageClient client, string credentials, string dataSource, string namedQuery, IEnumerable<Tuple<string, object>> parameters, Action<Row, int, int> processRow, int timeout = 10000)
        {
            return await GetNamedData(client, "get-data", credentials, dataSource, namedQuery, parameters, processRow, timeout);
        }
        /// <summary>
        /// Wraps the named query and its optional query-parameters block into the parameters
        /// element. Every failure, including a null processRow, is rethrown as a generic Exception
        /// that carries the query name and keeps the original as its inner exception.
        /// </summary>
        protected async Task<int> GetNamedData(MessageClient client, string commandName, string credentials, string dataSource, string namedQuery, IEnumerable<Tuple<string, object>> parameters, Action<Row, int, int> processRow, int timeout = 10000)
        {
            try
            {
                if (processRow == null)
                {
                    throw new ArgumentNullException("processRow");
                }

                var queryParameters = "";
                if (parameters != null)
                {
                    queryParameters =
                        "<query-parameters>" + this.SerializeParameters(parameters) + "</query-parameters>";
                }

                var parametersTxt =
                    string.Format("<parameters>{0}<named-query>{1}</named-query>{2}</parameters>",
                                    this.SerializeStandardParameters(credentials, dataSource), namedQuery, queryParameters);

                return await this.GetData(client, commandName, parametersTxt, timeout, processRow);

            }
            catch (Exception ex)
            {
                throw new Exception("Errore nell'esecuzione della named query " + namedQuery, ex);
            }
        }

        /// <summary>
        /// The query text is placed inside CDATA, so SQL characters such as '&lt;' need no
        /// escaping.
        /// </summary>
        public async Task<int> GetData(MessageClient client, string credentials, string dataSource, string query, Action<Row, int, int> processRow, int timeout = 10000)
        {
            if (processRow == null)
            {
                throw new ArgumentNullException("processRow");
            }

            var parameters = string.Format("<parameters>{0}<sql-query><![CDATA[{1}]]></sql-query></parameters>", this.SerializeStandardParameters(credentials, dataSource), query);
            return await this.GetData(client, parameters, timeout, processRow);
        }
        /// <summary>
        /// Returns the affected-row figure parsed by the private ExecuteNonQuery overload.
        /// </summary>
        public async Task<int> ExecuteNonQuery(MessageClient client, string credentials, string dataSource, string query,
            IEnumerable<Tuple<string, object>> queryParameters = null, int timeout = 10000)
        {
            var parQueryParameters  = "";
            if (queryParameters != null)
            {
                parQueryParameters =
                    "<query-parameters>" + this.SerializeParameters(queryParameters) + "</query-parameters>";
            }

            var parameters =
                string.Format("<parameters>{0}<sql-query><![CDATA[{1}]]></sql-query>{2}</parameters>", this.SerializeStandardParameters(credentials, dataSource), query, parQueryParameters);

            return await this.ExecuteNonQuery(client, parameters, timeout);
        }

        public async Task<int> ExecuteNonNamedQuery(MessageClient client, string credentials, string dataSource, string namedQuery,
            IEnumerable<Tuple<string, object>> queryParameters = null, int timeout = 10000)
        {
            var parQueryParameters = "";
            if (queryParameters != null)
            {
                parQueryParameters = "<query-parameters>" + this.SerializeParameters(queryParameters) + "</query-parameters>";
            }

            var parameters = string.Format("<parameters>{0}<named-query>{1}</named-query>{2}</parameters>", this.SerializeStandardParameters(credentials, dataSource), namedQuery, parQueryParameters);
            return await this.ExecuteNonQuery(client, parameters, timeout);
        }

        /// <summary>
        /// Runs the send on the thread pool and parses the number inside the data element. For
        /// example, "&lt;data&gt;5&lt;/data&gt;" gives 5. A reply too short to trim gives 0, and
        /// any other non-numeric text gives -1.
        /// </summary>
        private Task<int> ExecuteNonQuery(MessageClient client, string parameters, int timeout)
        {
            var exeTask = Task<int>.Run(
                () =>
                {
                    ActionResponseText response = this.SendTextAction(client, "execute-non-query", parameters, timeout);
                    var data                    = response.Data;

                    string dataBegin;
                    int trimBegin;
                    int trimEnd;
                    // A CDATA-wrapped reply opens with a 15-character prefix and closes with the
                    // 10-character "]]></data>", so 25 characters are removed in total. A plain
                    // reply removes 6 + 7 = 13.
                    if (response.Data.StartsWith("<data><![CDATA["))
                    {
                        dataBegin = "<data><![CDATA[";
                        trimBegin = dataBegin.Length;
                        trimEnd = trimBegin + 10;
                    }
                    else
                    {
                        dataBegin = "<data>";
                        trimBegin = dataBegin.Length;
                        trimEnd = 13;
                    }

                    int retVal = 0;
                    string retValStr;
                    try
                    {
                        retValStr = response.Data.Substring(trimBegin, response.Data.Length - trimEnd);
                    }
                    catch
                    {
                        retValStr = "0";
                    }

                    if (!int.TryParse(retValStr, out retVal))
                    {
                        retVal = -1;
                    }

                    return retVal;
                });

            exeTask.ConfigureAwait(true);
            return exeTask;
        }
        protected async Task<int> GetData(MessageClient client, string parameters, int timeout, Action<Row, int, int> processRow)
        {
            return await GetData(client, "get-data", parameters, timeout, processRow);
        }

        /// <summary>
        /// Runs the send on the thread pool and unwraps the data element into a temp file.
        /// ImportTable then streams the file through processRow, and the task returns the number of
        /// rows imported.
        /// </summary>
        protected Task<int> GetData(MessageClient client, string commandName, string parameters, int timeout, Action<Row, int, int> processRow, Action<DataTable> processSchema = null)
        {
            var exeTask = Task<int>.Run(
                () =>
                {
                    ActionResponseText response = this.SendTextAction(client, commandName, parameters, timeout);
                    var data                    = response.Data;

                    string dataBegin;
                    int trimBegin;
                    int trimEnd;
                    bool base64Encoded = false;
                    if (response.Data.StartsWith("<data><![CDATA["))
                    {
                        dataBegin = "<data><![CDATA[";
                        trimBegin = dataBegin.Length;
                        trimEnd = trimBegin + 10;
                    }
                    else if (response.Data.StartsWith("<data encoding=\"base64\">"))
                    {
                        dataBegin = "<data encoding=\"base64\">";
                        trimBegin = dataBegin.Length;
                        trimEnd = trimBegin + 7;
                        base64Encoded = true;
                    }
                    else
                    {
                        dataBegin = "<data>";
                        trimBegin = dataBegin.Length;
                        trimEnd = 13;
                    }

                    string tmpFile = Path.GetTempFileName();
                    if (base64Encoded)
                    {
                        File.WriteAllBytes(tmpFile, Convert.FromBase64String(response.Data.Substring(trimBegin, response.Data.Length - trimEnd)));
                    }
                    else
                    {
                        File.WriteAllText(tmpFile, response.Data.Substring(trimBegin, response.Data.Length - trimEnd));
                    }

                    int result = this.ImportTable(client, tmpFile, processRow, processSchema);
                    // The temp file is deleted through Try.Execute after the import finishes.
                    Try.Execute(() => File.Delete(tmpFile));

                    return result;
                });

            exeTask.ConfigureAwait(true);
            return exeTask;
        }

        public async Task<T> GetScalar<T>(MessageClient client, string credentials, string dataSource, string query, int timeout = 10000)
        {
            return await GetScalar<T>(client, credentials, dataSource, query, null, timeout);
        }

        public async Task<T> GetScalar<T>(MessageClient client, string credentials, string dataSource, string query, IEnumerable<Tuple<string, object>> parameters, int timeout = 10000)
        {
            var queryParameters = "";
            if (parameters != null)
            {
                queryParameters = "<query-parameters>" + this.SerializeParameters(parameters) + "</query-parameters>";
            }

            var parametersTxt =
                string.Format("<parameters>{0}<sql-query>{1}</sql-query>{2}</parameters>",
                                this.SerializeStandardParameters(credentials, dataSource), query, queryParameters);

            return await this.GetScalar<T>(client, parametersTxt, timeout);
        }

        /// <summary>
        /// Reads the value and value-type tags from the reply and converts the value to T with
        /// Convert.ChangeType.
        /// </summary>
        private Task<T> GetScalar<T>(MessageClient client, string parameters, int timeout)
        {
            var exeTask = Task<T>.Run(
                () =>
                {
                    ActionResponseText response = this.SendTextAction(client, "get-scalar", parameters, timeout);
                    var data = response.Data;

                    string valueType    = data.ExtractTag("value-type");
                    string value        = data.ExtractTag("value");
                    // An empty value falls back to default(T) as text; for an int this is "0",
                    // which converts to 0, while a reference type gives null.
                    if (String.IsNullOrEmpty(value))
                    {
                        value = default(T)?.ToString();
                    }

                    return (T)Convert.ChangeType(value, typeof(T));
                });

            exeTask.ConfigureAwait(true);
            return exeTask;
        }

        #endregion Get Extension Methods

        #region Put Extension Methods

        public virtual async Task<string> PutData(MessageClient client, string credentials, string dataSource, string[] tablesData)
        {
            return await PutData(client, credentials, dataSource, null, tablesData);
        }

        /// <summary>
        /// Wraps each table string in its own CDATA data element inside tables, adds the metadata
        /// tag and the parameters without a query-parameters wrapper, and returns the reply status.
        /// The send is quiet and uses a fixed 300000 ms timeout.
        /// </summary>
        public virtual Task<string> PutData(MessageClient client, string credentials, string dataSource, IEnumerable<Tuple<string, object>> parameters, string[] tablesData, string metadataTag = "", string putDataCommandName = "put-data")
        {
            var exeTask = Task<string>.Run(
                () =>
                {
                    var tableData = "";
                    foreach (var tableDataItem in tablesData)
                    {
                        tableData += string.Format("<table><data><![CDATA[{0}]]></data></table>", tableDataItem);
                    }

                    var queryParameters = "";
                    if (parameters != null)
                    {
                        queryParameters = this.SerializeParameters(parameters);
                    }

                    var parametersTxt =
                        "<parameters>" + this.SerializeStandardParameters(credentials, dataSource) +
                        "<metadata>" + metadataTag + "</metadata>" + queryParameters +
                        "<tables>" + tableData + "</tables></parameters>";

                    var response = this.SendTextAction(client, putDataCommandName, parametersTxt, 300000, true);
                    return response.Status;
                });

            exeTask.ConfigureAwait(true);
            return exeTask;
        }

        protected virtual void UnPacketDataResults(string actionId, string fileName, out string status, out string errType,
                                                out string error, out string data)
        {
            this.UnPacketDataResults(actionId, File.ReadAllBytes(fileName), out status, out errType, out error, out data);
        }

        /// <summary>
        /// Decodes the bytes as UTF-16 XML and fills the outputs from a result element whose name
        /// equals actionId or is empty. Defaults are an empty status, error and data, and an error
        /// type of "generic".
        /// </summary>
        protected virtual void UnPacketDataResults(string actionId, byte[] dataBytes, out string status, out string errType, out string error, out string data)
        {
            status = "";
            error = "";
            errType = "generic";
            data = "";

            try
            {
                if (dataBytes == null) throw new SyncNoDataException();

                // Recupero i risultati
                var strResults = Encoding.Unicode.GetString(dataBytes, 0, dataBytes.Length);

                var xmlDocument = new XmlDocument();
                // With a null resolver, no external resources referenced by the reply are loaded
                // while it is parsed.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(strResults);

                foreach (XmlNode result in xmlDocument.SelectNodes("/results/result"))
                {
                    XmlNode nodeName    = result.SelectSingleNode("name");
                    // A result with an empty name fills the outputs, but a later result whose name
                    // matches actionId overwrites them and ends the search.
                    if (nodeName.InnerText == actionId || String.IsNullOrEmpty(nodeName.InnerText))
                    {
                        status = result.ReadInnerText("status/code");

                        XmlNode dataNode = result.SelectSingleNode("data");
                        if (dataNode != null)
                        {
                            // Data is rewrapped in a plain data element, which is why callers
                            // remove the opening and closing tags by fixed lengths.
                            data = "<data>" + dataNode.InnerXml + "</data>";
                        }

                        error = result.ReadInnerText("status/message");
                        errType = result.ReadInnerText("status/type");

                        if (nodeName.InnerText == actionId)
                        {
                            break;
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                // Malformed XML is reported as a WarningException, which the retry overloads do
                // not resend on.
                throw new WarningException("Risposta del server non valida, riprovare.", ex);
            }
            catch
            {
                throw;
            }
        }

#endregion
    }
}
