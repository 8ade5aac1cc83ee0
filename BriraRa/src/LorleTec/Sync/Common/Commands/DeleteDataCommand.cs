/*
 * Empties the tables of one TableFile by running each DataSchema's DeleteData SQL through a
 * command created by the session, passing no transaction id to the base class. The first failing
 * statement stops the loop, so later schemas are not touched, and the error is rethrown as
 * SyncCommandException.
 */
using System;
using System.Data.Common;
using System.Diagnostics;

namespace LorleTec.Sync.Common.Commands
{
   /// <summary>
   /// Comando di eliminazione dati tabella
   /// </summary>
   public class DeleteDataCommand : SyncCommandBase
   {
      //per esecuzione vedere  SyncCommandBase.Execute()
      public DeleteDataCommand(SyncSessionBase session, TableFile tableFile) : base(session, null, tableFile)
      {
      }

      protected override bool ExecuteCommand()
      {
         try
         {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            foreach (DataSchema ds in tableFile.DataSchemas.Values)
            {
               using (DbCommand dbCommand = session.CreateCommand(ds.DeleteData.Sql))
               {
                  dbCommand.ExecuteNonQuery();
               }
            }
            sw.Stop();

            return true;
         }
         catch (Exception e)
         {
            throw new SyncCommandException(e.Message, e);
         }
      }
   }
}
