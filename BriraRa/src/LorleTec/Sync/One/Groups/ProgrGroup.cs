using System;
using LorleTec.Core;
using LorleTec.Sync.Common;
using LorleTec.Sync.One.Tables;

namespace LorleTec.Sync.One.Groups
{
    public class ProgrGroup : TableFilesGroup
    {
        /// <summary>
        /// Builds the group with no parent group.
        /// </summary>
        public ProgrGroup(SyncSessionBase session)
            : this(session, null)
        {
        }

        public ProgrGroup(SyncSessionBase session, TableFilesGroup parentGroup)
            : base(session, parentGroup, "ProgrGroup")
        {
            AddTableFile(new ProgrAnag(session, this));
            AddTableFile(new ProgrArt(session, this));
            AddTableFile(new ProgrLotti(session, this));
            AddTableFile(new ProgrSta(session, this));
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void SendPhaseChanged(SyncSessionBase session, ISyncTransaction transaction, SendGroupPhase phase)
        {
            base.SendPhaseChanged(session, transaction, phase);
        }

        public override bool IsInitRequired(SyncSessionBase session, string transactionId)
        {
            bool result = base.IsInitRequired(session, transactionId);

            // The extra check only runs when the base says no init is needed, so it can turn a no
            // into a yes but never the reverse.
            if (!result)
            {
                // Verifica agent: BriraRa 3.4.0 (progressivi)
                string userAgent = session.UserAgent ?? "";
                session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} controllo ottimizzazione init (progressivi).", userAgent));
                
                // The version is read between "BriraRa/" (8 characters) and the first space,
                // e.g. "BriraRa/3.4.1 (Android)" gives "3.4.1".
                if (userAgent.StartsWith("BriraRa/"))
                {
                    // A space is needed after the version. An agent such as "BriraRa/3.4.1" with
                    // nothing after it counts as unrecognised.
                    int indexOf = userAgent.IndexOf(' ', 8);

                    if (indexOf != -1)
                    {
                        string version = userAgent.Substring(8, indexOf - 8);

                        // Version throws FormatException on text that is not numeric, for example
                        // "3.x". That ends IsInitRequired with an exception. "3.4.1" passes the
                        // check.
                        if (new Version(version) >= new Version("3.4.0.0"))
                        {
                            // Only change-log rows newer than the client's previous sync id and
                            // belonging to the four progress tables are counted.
                            string sql = string.Format("select count(*) as c from SysSyncData where PubId = {0} and Id > {1} and Tabella in ('ProgrAnag', 'ProgrArt', 'ProgrLotti', 'ProgrSta')", session.Az, session.PrecSyncDataId);

                            long recordCount = 0;

                            using (var conn = session.CreateConnection(session.DbConnectionString))
                            {
                                conn.Open();

                                using (var cmd = session.CreateCommand(sql, conn))
                                {    
                                    var v = cmd.ExecuteScalar();

                                    // A null or DBNull count leaves recordCount at 0 and result
                                    // false.
                                    if (v != null && v != DBNull.Value)
                                    {
                                        recordCount = Conversions.ToLong(v);

                                        // For example, 150001 entries force an init, while 150000
                                        // entries do not.
                                        result = recordCount > 150000;
                                    }
                                }
                            }

                            session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} vers. {1} controllo ottimizzazione init (progressivi) - RecordCount {2} -> IntRequired {3}", userAgent, version, recordCount, result));
                        }
                        else
                        {
                            session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} controllo ottimizzazione init (progressivi) - versione troppo vecchia {1}.", userAgent, version));
                        }
                    }
                    else
                    {
                        session.DiagnosticMessage(this, string.Format("BriraRa User Agent. {0} controllo ottimizzazione init (progressivi) - agente non riconosciuto.", userAgent));
                    }
                }
            }

            return result;
        }
    }
}
