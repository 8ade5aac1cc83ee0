/*
 * Turns tracking back on by giving UpdateOpzioniCommand the SYS option BriraRa.Tracking.Enable
 * with value "True". The base command updates that Opzioni row for the session's company, or
 * inserts it if missing.
 */
using LorleTec.Core;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// riprendo il tracciamento
    /// </summary>
    public class ResumeTrackingCommand : UpdateOpzioniCommand
    {
        /// <summary>
        /// Sets the SYS option BriraRa.Tracking.Enable to "True" through UpdateOpzioniCommand.
        /// </summary>
        public ResumeTrackingCommand(SyncSessionBase session, string transactionId) : base(session, transactionId)
        {
        }

        #region Properties

        protected override string Fam
        {
            get
            {
                return "SYS";
            }
        }

        protected override string Nome
        {
            get
            {
                return "BriraRa.Tracking.Enable";
            }
        }

        protected override string Ambito
        {
            get
            {
                // A null Ambito is stored as an empty string on insert, and it appears as an empty
                // segment in the key text hashed for the new Id.
                return null;
            }
        }

        protected override string KeyValue
        {
            get
            {
                return "True";
            }
        }

        #endregion Properties
    }
}
