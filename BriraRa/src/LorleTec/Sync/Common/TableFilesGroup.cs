/*
 * Abstract base for a named set of TableFile objects keyed by table name, with an optional parent
 * group and an optional transaction table kept outside that set. Subclasses fill the set through
 * AddTableFile or AddTableFilesGroup. Callers read the tables as stored, with the transaction
 * table appended, or ordered so that each table's listed dependencies come first. Send and receive
 * phases are exposed as enums and empty virtual hooks, and IsInitRequired asks each table in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorleTec.Sync.Common
{
   public abstract class TableFilesGroup
   {
      public enum SendGroupPhase
      {
         Begin,
         PostBeginTransaction,
         PreCommitTransaction,
         PreRollbackTransaction,
         End
      }

      public enum ReceiveGroupPhase
      {
         Begin,
         PostBeginTransaction,
         PreCommitTransaction,
         PreRollbackTransaction,
         End
      }

      protected string name;
      protected string syncSubTabella;
      protected TableFile transactTable;
      protected IDictionary<string, TableFile> tableFiles;

      public TableFilesGroup(SyncSessionBase session, string name) : this(session, null, name, name)
      {
      }

      public TableFilesGroup(SyncSessionBase session, string name, string syncSubTabella) : this(session, null, name, syncSubTabella)
      {
      }

      public TableFilesGroup(SyncSessionBase session, TableFilesGroup parentGroup, string name) : this(session, parentGroup, name, name)
      {
      }

      /// <summary>
      /// The shorter constructors pass a null parent and, when no syncSubTabella is given, reuse
      /// name for it.
      /// </summary>
      public TableFilesGroup(SyncSessionBase session, TableFilesGroup parentGroup, string name, string syncSubTabella)
      {
         this.name = name;
         this.syncSubTabella = syncSubTabella;
         this.transactTable = null;

         ParentGroup = parentGroup;
         this.tableFiles = new Dictionary<string, TableFile>();
      }

      public string Name
      {
         get
         {
            return name;
         }
      }

      public TableFilesGroup ParentGroup { get; private set; }

      public string SyncSubTabella
      {
         get
         {
            return syncSubTabella;
         }
      }

      public TableFile TransactTable
      {
         get { return transactTable; }
         set
         {
            transactTable = value;
         }
      }

      public IDictionary<string, TableFile> TableFiles
      {
         get
         {
            return tableFiles;
         }
      }

      /// <summary>
      /// Returns a new list; the transaction table is added to a copy, so tableFiles itself never
      /// holds it. Dictionary.Add throws ArgumentException if a table of the same name is already
      /// in the group.
      /// </summary>
      public IList<TableFile> TableFilesWithTransact
      {
         get
         {
            if (transactTable != null)
            {
               Dictionary<string, TableFile> ts = new Dictionary<string, TableFile>(tableFiles);
               ts.Add(transactTable.Name, transactTable);
               return ts.Values.ToList();
            }
            else
            {
               return tableFiles.Values.ToList();
            }
         }
      }

      /// <summary>
      /// Adding a name that is already present throws ArgumentException from Dictionary.Add.
      /// </summary>
      protected void AddTableFile(TableFile tableFile)
      {
         tableFiles.Add(tableFile.Name, tableFile);
      }

      /// <summary>
      /// Copies only the other group's TableFiles; its transaction table and parent are not taken
      /// over.
      /// </summary>
      protected void AddTableFilesGroup(TableFilesGroup tableFilesGroup)
      {
         foreach (TableFile tf in tableFilesGroup.TableFiles.Values)
         {
            AddTableFile(tf);
         }
      }

      /// <summary>
      /// Places each table after the names in its own Depends list, keeps only the first occurrence
      /// of each name, then maps names back to tables ignoring case and drops names not in this
      /// group. With A depending on B, then B: [B, A, B] becomes [B, A]. Only each table's direct
      /// Depends list is used.
      /// </summary>
      public IList<TableFile> TableFilesByDependency
      {
         get
         {
            List<String> deps = new List<string>();
            foreach (TableFile tf in tableFiles.Values)
            {
               foreach (string td in tf.Depends)
               {
                  deps.Add(td);
               }
               deps.Add(tf.Name);
            }

            //rimuove doppioni
            for (int i = deps.Count - 1; i >= 0; i--)
            {
               // Walking backwards lets RemoveAt drop later duplicates without shifting entries
               // not yet visited; IndexOf gives the first position, so any i beyond it is a
               // repeat.
               if ((i > deps.IndexOf(deps[i])))
               {
                  deps.RemoveAt(i);
               }
            }

            List<TableFile> tableFileList = new List<TableFile>(tableFiles.Count);
            foreach (String tableFileName in deps)
            {

               KeyValuePair<string, TableFile> tableFile = tableFiles.FirstOrDefault(i => string.Compare(i.Key, tableFileName, true) == 0);
               if (tableFile.Value != null)
               {
                  tableFileList.Add(tableFile.Value);
               }
            }

            return tableFileList;
         }
      }


      /// <summary>
      /// Empty hook that does nothing unless a subclass overrides it to act at the given phase.
      /// </summary>
      public virtual void SendPhaseChanged(SyncSessionBase session, ISyncTransaction transaction, SendGroupPhase phase)
      {
      }

      public virtual void ReceivedPhaseChanged(SyncSessionBase session, ISyncTransaction transaction, SendGroupPhase phase)
      {

      }

      /// <summary>
      /// Returns true as soon as any table reports that initialization is needed; an empty group
      /// returns false.
      /// </summary>
      public virtual bool IsInitRequired(SyncSessionBase session, string transactionId)
      {
         bool ret = false;
         foreach (TableFile i in tableFiles.Values)
         {
            ret = i.IsInitRequired(session, transactionId);
            if (ret == true)
            {
               break;
            }
         }
         return ret;
      }

      private class DepItem
      {
         public string Name { get; set; }
         public string Depend { get; set; }

         public DepItem(string name, string depend)
         {
            Name = name;
            Depend = depend;
         }
      }
   }
}
