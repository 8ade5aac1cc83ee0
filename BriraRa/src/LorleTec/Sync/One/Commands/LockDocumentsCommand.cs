/*
 * Sets SyncSta from 1 to 2 on the company's DocTes rows whose ReplUid is an agent in TbAgenti with
 * PrivDoc 1 or 2 (NULL counts as 0). SQL Server sessions return true without running the update,
 * and failures are rethrown as SyncCommandException.
 */
using System;
using System.Data;
using System.Data.Common;
using LorleTec.Core;
using LorleTec.Sync.Common;
using LorleTec.Sync.Common.Commands;

namespace LorleTec.Sync.One.Commands
{
    public class LockDocumentsCommand : SyncCommandBase
    {
        public LockDocumentsCommand(SyncSessionBase session, string transactionId)
            : base(session, transactionId)
        {
        }

        protected override bool ExecuteCommand()
        {
            if (session.SQLType == SyncSessionBase.SQLTypeEnum.TipoSQLServer)
            {
                return true;
            }

            try
            {
                string sql = "UPDATE DocTes SET SyncSta = 2 ";
                sql += "WHERE Az = {0} AND SyncSta = 1 AND ";
                sql += "EXISTS (SELECT * FROM TbAgenti ";
                sql += "WHERE Az = DocTes.Az AND Cod = DocTes.ReplUid AND ";
                sql += "(coalesce(PrivDoc, 0) = 1 OR coalesce(PrivDoc, 0) = 2))";
                // Only the company code is put into the SQL text, formatted by Conversions.ToSql
                // into the {0} placeholder.
                sql = string.Format(sql, Conversions.ToSql(session.Az));

                using (IDbCommand cmd = session.CreateCommand(sql))
                {
                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new SyncCommandException(ex.Message, ex);
            }
        }
    }
}
