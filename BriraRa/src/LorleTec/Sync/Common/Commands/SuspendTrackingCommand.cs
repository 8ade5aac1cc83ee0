/*
 * Turns tracking off by giving UpdateOpzioniCommand the SYS option BriraRa.Tracking.Enable with
 * value "False". The base command updates that Opzioni row for the session's company, or inserts
 * it if missing.
 */
using LorleTec.Core;
using LorleTec.Core.Extensions;

namespace LorleTec.Sync.Common.Commands
{
    /// <summary>
    /// sospendo il tracciamento
    /// </summary>
    public class SuspendTrackingCommand : UpdateOpzioniCommand
    {
        /// <summary>
        /// Sets the SYS option BriraRa.Tracking.Enable to "False" through UpdateOpzioniCommand.
        /// </summary>
        public SuspendTrackingCommand(SyncSessionBase session, string transactionId) : base(session, transactionId)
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
                return null;
            }
        }

        protected override string KeyValue
        {
            get
            {
                // Val is a string column, so the flag is stored as the text "False", the
                // counterpart of the "True" written by ResumeTrackingCommand.
                return "False";
            }
        }

        #endregion Properties
    }
}
