/*
 * Finds the highest SysSyncData id for the session's publisher (PubId = session.Az) above the
 * previous sync point and stores it on the session as MaxSyncDataId. This gives later steps the
 * upper bound of rows to transfer; UpdateSyncSubStateCommand, for example, writes it as
 * UltSyncDataId. When no newer row exists, the bound falls back to PrecSyncDataId and the range is
 * empty.
 */
using System;
using System.Linq;
using LorleTec.Core;

namespace LorleTec.Sync.Common.Commands
{
    public class ReadSyncMaxIDCommand : SyncCommandBase
    {
        public ReadSyncMaxIDCommand(SyncSessionBase session, string transactionId, TableFilesGroup tableFilesGroup) :
            base(session, transactionId, tableFilesGroup)
        {
        }

        public ReadSyncMaxIDCommand(SyncSessionBase session, string transactionId, TableFile tableFile) :
            base(session, transactionId, tableFile)
        {
        }

        #region implement SyncCommandBase

        protected override bool ExecuteCommand()
        {
            try
            {
                // calcolo max banale su tutti i record
                var sql = $"select max(id) from SysSyncData where PubId = {session.Az} and Id > {session.PrecSyncDataId}";

                using (var cmd = session.CreateCommand(sql))
                {
                    var v1 = cmd.ExecuteScalar();

                    // MAX over no rows gives SQL NULL, which arrives as DBNull.Value, so both
                    // checks mean nothing is newer. Example: PrecSyncDataId 500 with no rows above
                    // it leaves MaxSyncDataId at 500.
                    if (v1 != null && v1 != DBNull.Value)
                    {
                        session.MaxSyncDataId = Conversions.ToLong(v1);
                    }
                    else
                    {
                        session.MaxSyncDataId = session.PrecSyncDataId;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any database or conversion failure is rethrown as SyncCommandException with the
                // original as inner exception.
                throw new SyncCommandException(ex.Message, ex);
            }
        }

        #endregion
    }
}
