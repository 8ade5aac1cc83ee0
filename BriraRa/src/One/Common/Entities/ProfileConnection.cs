using System;
using System.Threading.Tasks;
using One.Common.Constants;
using One.Core.Data;
using Xamarin.Forms;

namespace One.Common.Entities
{
    /// <summary>
    /// Server connection profile. Url holds "address" or "address:port", and Address and Port read
    /// and rewrite those two parts of it.
    /// </summary>
    public class ProfileConnection : Entity
    {
        #region Constructors

        public ProfileConnection(string id)
        {
            Id = id;
        }

        #endregion //Constructors

        #region Enums
        enum CheckState
        {
            None,
            InProgress,
            Done
        }
        #endregion //Enums

        #region Fields
        /// <summary>
        /// The check state only moves from None to InProgress to Done, so the background check
        /// starts at most once per instance. It is read and written under syncObject.
        /// </summary>
        CheckState connectionCheckState;
        ConnectionTypes connectionType = ConnectionTypes.Unknown;
        object syncObject = new object();
        #endregion //Fields

        #region Properties

        /// <summary>
        /// Consente di restituire l'ID
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// Consente di restituire il nome del profilo di connessione come settato nel Property File
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Consente di restituire la url del profilo di connessione come settato nel Property File 
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Consente di restituire l'indirizzo del server impostato nella url.
        /// </summary>
        public string Address
        {
            get
            {
                string address = "";
                // Split always returns at least one element, so a null or empty Url gives "". For
                // example, "srv:8080" gives "srv".
                string[] data = (Url ?? "").Split(':');
                if (data.Length > 0)
                    address = data[0];
                return address;
            }

            set
            {
                if (Address != value)
                {
                    // The existing port is kept. "old:8080" set to "new" becomes "new:8080". An
                    // empty value with a port gives ":8080", and a port of 0 or one that does not
                    // parse is dropped.
                    string [] data = (Url ?? "").Split(':');
                    if (data.Length > 1)
                    {
                        int port = 0;
                        // Port text that does not parse counts as 0.
                        int.TryParse(data[1], out port);
                        if (string.IsNullOrEmpty(value))
                        {
                            if (port == 0)
                                Url = "";
                            else
                                Url = ":" + port.ToString();
                        }
                        else if (port == 0)
                            Url = value;
                        else
                            Url = value + ":" + port.ToString();
                    }
                    else
                        Url = value ?? "";
                }
            }
        }

        /// <summary>
        /// Consente di restituire il numero di porta del server impostato nella url.
        /// </summary>
        public int Port
        {
            get
            {
                int port = 0;
                string[] data = (Url ?? "").Split(':');
                // "srv:8080" gives 8080. No colon or a non-numeric second segment gives 0.
                if (data.Length > 1)
                    int.TryParse(data[1], out port);
                return port;
            }

            set
            {
                if (Port != value)
                {
                    string[] data = (Url ?? "").Split(':');
                    if (data.Length > 0)
                    {
                        // A value of 0 removes the suffix, so "srv:8080" becomes "srv". Any other
                        // value replaces the port, and "srv" becomes "srv:5".
                        if (value != 0)
                            Url = string.Format("{0}:{1}", data[0], value);
                        else
                            Url = data[0];
                    }
                }
            }
        }


        /// <summary>
        /// Consente di restituire vero se il profilo è valido.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // A bare ":" has neither an address nor a port.
                return (!string.IsNullOrEmpty(Url) && Url != ":");
            }
        }

        /// <summary>
        /// Consente di restituire vero se il profilo è quello di demo.
        /// </summary>
        public bool IsDemoServer { get; set; }


        /// <summary>
        /// Consente di restituire se il profilo è sulla rete "locale", quindi con visibilità alla rete locale
        /// </summary>
        public ConnectionTypes ConnectionType
        {
            get
            {
                lock (syncObject)
                {
                    // The first read starts the background check and returns Unknown. The result
                    // arrives later through PropertyChanged, so callers should bind rather than
                    // read once. Reads during the check, or after it ended as Unknown, also return
                    // Unknown and start no new check.
                    if (connectionType == ConnectionTypes.Unknown && connectionCheckState == CheckState.None)
                    {
                        CheckConnectionType();
                        return ConnectionTypes.Unknown;
                    }
                    else
                        return connectionType;
                }
            }

            private set
            {
                if (connectionType != value)
                {
                    connectionType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Consente di verificare se il profilo è sulla rete "locale", quindi con visibilità alla rete locale.
        /// </summary>
        private void CheckConnectionType()
        {
            connectionCheckState = CheckState.InProgress;

            // Network.GetConnectionType runs off the UI thread. Any exception maps to Unknown, and the
            // state still ends as Done, so there is no retry.
            Task.Factory.StartNew(() =>
                {
                    ConnectionTypes check;

                    try
                    {
                        check = Network.GetConnectionType(Url);
                    }
                    catch
                    {
                        check = ConnectionTypes.Unknown;
                    }

                    // The result is applied on the main thread, so PropertyChanged is raised
                    // there. The lock keeps the state and the value consistent with the getter.
                    Device.BeginInvokeOnMainThread(() =>
                        {
                            lock (syncObject)
                            {
                                connectionCheckState = CheckState.Done;
                                ConnectionType = check;
                            }
                        }
                    );
                }
            );
        }

        #endregion //Properties

        #region Public members
        /// <summary>
        /// Consente di restituire la Empty collection.
        /// </summary>
        public static readonly ProfileConnection Empty = new ProfileConnection("<empty>");
        #endregion //Public members

    }
}
