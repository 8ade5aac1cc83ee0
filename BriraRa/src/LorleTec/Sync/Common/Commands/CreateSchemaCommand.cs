/*
 * Rebuilds the database tables of one TableFile from the SQL held in its DataSchemas. For each
 * schema it runs the drop statement, the create statement, then keys, indexes, constraints and
 * triggers, each through a command created by the session. The first failing statement stops the
 * whole run and is rethrown as SyncCommandException. Helper overloads can also run SQL read from a
 * file.
 */
using System;
using LorleTec.Sync.Common.Diagnostic;
using System.IO;
using System.Data.Common;

namespace LorleTec.Sync.Common.Commands
{
   /// <summary>
   /// Comando di creazione schema tabella
   /// </summary>
   public class CreateSchemaCommand : SyncCommandBase
   {
      public CreateSchemaCommand(SyncSessionBase session, TableFile tableFile)
         : base(session, null, tableFile)
      {

      }

      protected override bool ExecuteCommand()
      {
         try
         {
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // The order matters: the table is dropped before it is recreated, and keys, indexes,
            // constraints and triggers follow the create statement because they refer to the
            // table.
            foreach (DataSchema ds in tableFile.DataSchemas.Values)
            {

               ExecuteStantement(ds.TableDrop.Sql);

               ExecuteStantement(ds.Table.Sql);
               foreach (DataSQL d in ds.Keys.Values)
               {
                  ExecuteStantement(d.Sql);
               }

               foreach (DataSQL d in ds.Indexes.Values)
               {
                  ExecuteStantement(d.Sql);
               }

               foreach (DataSQL d in ds.Constraints.Values)
               {
                  ExecuteStantement(d.Sql);
               }

               foreach (DataSQL d in ds.Triggers.Values)
               {
                  ExecuteStantement(d.Sql);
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

      protected string ReadFile(string fileName)
      {
         string ret = "";
         using (StreamReader sr = File.OpenText(fileName))
         {
            ret = sr.ReadToEnd();
         }
         return ret;
      }

      /// <summary>
      /// Returns the affected-row count from ExecuteNonQuery; the command is disposed afterwards.
      /// </summary>
      protected int ExecuteStantement(string sql)
      {
         int ret = 0;
         using (DbCommand dbCommand = session.CreateCommand(sql))
         {
            ret = dbCommand.ExecuteNonQuery();
         }
         return ret;
      }

      /// <summary>
      /// Runs the SQL text of path/fileName only if that file exists; a missing file runs nothing
      /// and returns 0.
      /// </summary>
      protected int ExecuteStantement(string path, string fileName)
      {
         fileName = Path.Combine(path, fileName);
         if (File.Exists(fileName))
         {

            string sql = ReadFile(fileName);

            return ExecuteStantement(sql);

         }
         return 0;
      }
   }
}
