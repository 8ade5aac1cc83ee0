using Mono.Data.Sqlite;
using One.Core.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace BriraRa.Data
{
    /// <summary>
    /// Fornisce le impostazioni e i metodi specifici per il database SQLite
    /// </summary>
    public class DataProviderSQLite : DataProvider
    {
        /// <summary>
        /// Runs once per process before any connection is created, setting SQLite to serialized
        /// threading so connections may be shared across threads.
        /// </summary>
        static DataProviderSQLite()
        {
            //Attivazione modalità thread serializzata
            SqliteConnection.SetConfig(SQLiteConfig.Serialized);
        }

        /// <summary>
        /// Informazione sul type del database di questo provider
        /// </summary>
        public override DbEngine EngineType
        {
            get
            {
                return DbEngine.SQLite;
            }
        }

        /// <summary>
        /// Aggiunge al comando SQL passato la limitazione al numero di righe
        /// </summary>
        public override string AddClauseLimit(int num, string sql)
        {
            // No space is trimmed or checked, so sql must not already end in a LIMIT clause or a
            // semicolon.
            return sql + string.Format(" LIMIT {0}", num);
        }

        /// <summary>
        /// La variabile per ricavare l'ultimo ID inserito in tabella.
        /// </summary>
        /// <returns></returns>
        public override string FunctionLastRowId()
        {
            return "last_insert_rowid()";

        }

        /// <summary>
        /// Funzione Sql che restituisce il primo valore non nullo tra quelli passati
        /// </summary>
        public override string FunctionIsNull(string val1, string val2)
        {
            // SQLite's ifnull takes exactly two arguments, unlike coalesce.
            return string.Format("ifnull({0}, {1})", val1, val2);
        }

        /// <summary>
        /// Lista di tutti i comandi creati da questo provider per la cui "connection" è necessario "detcconnettere
        /// </summary>
        private List<WeakReference> commands = new List<WeakReference>();

        /// <summary>
        /// Detaches the connection from every command still alive, so commands kept elsewhere no
        /// longer hold the database open, then forgets them all.
        /// </summary>
        public override void ClosingDatabase()
        {
            foreach (WeakReference wr in commands)
                if (wr.IsAlive)
                    ((SqliteCommand)wr.Target).Connection = null;
            commands.Clear();
        }

        /// <summary>
        /// Crea una Connesione di Tipo con la connectionString specificata
        /// </summary>
        public override DbConnection CreateConnection(string connectionString)
        {
            return new SqliteConnection(connectionString);
        }

        /// <summary>
        /// Crea un comando di Tipo
        /// </summary>
        public override DbCommand CreateCommand()
        {
            // Every created command is registered through a weak reference, so the list does not
            // keep it alive; ClosingDatabase can then detach its connection.
            var cmd = new SqliteCommand();
            cmd.Disposed += new EventHandler(cmd_Disposed);
            commands.Add(new WeakReference(cmd));
            return cmd;
        }

        //* messo cmq disposed sul comando
        //non va bene usare solo questo meccanismo perché tende a mantenere sull'heap i comandi usati, perché il GC non li posso raggiungere
        private void cmd_Disposed(object sender, EventArgs e)
        {
            // Removes the entry and breaks at once, since changing the list while enumerating it
            // would throw on the next step.
            foreach (WeakReference wr in commands)
            {
                if (object.Equals(wr.Target, sender))
                {
                    commands.Remove(wr);
                    break;
                }
            }
        }
        /// <summary>
        /// Crea un comando con di Tipo specificando la connessione come parametro
        /// </summary>
        public override DbCommand CreateCommand(DbConnection cn)
        {
            // Needs a SqliteConnection; any other DbConnection type fails the cast.
            SqliteCommand cmd = new SqliteCommand((SqliteConnection)cn);
            cmd.Disposed += new EventHandler(cmd_Disposed);
            commands.Add(new WeakReference(cmd));
            return cmd;
        }
        /// <summary>
        /// Crea un comando Sql con lo specificato testo del comando e connessione.
        /// </summary>
        public override DbCommand CreateCommand(string commandText, DbConnection cn)
        {
            SqliteCommand cmd = new SqliteCommand(commandText, (SqliteConnection)cn);
            cmd.Disposed += new EventHandler(cmd_Disposed);
            commands.Add(new WeakReference(cmd));
            return cmd;
        }
        /// <summary>
        /// Crea un adapter in base alla specifica "query" passata
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="cn"></param>
        /// <returns></returns>
        public override DbDataAdapter CreateDataAdapter(string sql, DbConnection cn)
        {
            return new SqliteDataAdapter(sql, (SqliteConnection)cn);
        }

        public override DbDataAdapter CreateDataAdapter(DbCommand cmd)
        {
            return new SqliteDataAdapter((SqliteCommand)cmd);
        }

        /// <summary>
        /// Metodo che effettua la procedura di compattazione del database e la ricreazione del file
        /// </summary>
        public override bool CompactDatabase(string connectionString, string fileNameTo)
        {     // SQLite non ha bisogno di compattazione
            // Returns false and never writes fileNameTo.
            return false;
        }

        public override bool CreateDatabase(string connectionString)
        {
            //E' sufficiente aprire una connessione con il file non esistente per creare un nuovo database SQLite .
            //La procedura sql tenterà di creare il file mancante.           
            using (DbConnection cnew = this.CreateConnection(connectionString))
            {
                // Opening a connection to a missing file makes SQLite create it; if it fails the
                // exception propagates and true is never returned.
                cnew.Open();
                return true;
            }
        }

        /// <summary>
        /// Determina se l'eccezione specificata indichi che la tabella richiesta non esista
        /// </summary>
        public override bool IsNoSuchTableException(Exception dbex)
        {
            // Matched on message text, case-insensitively, so this depends on the wording of the
            // SQLite error.
            return dbex.Message.IndexOf("no such table", StringComparison.InvariantCultureIgnoreCase) != -1;
        }
        /// <summary>
        /// Determina sulla base dell'eccezione di uno specifico database se si tratta del tentativo di inserimento di un duplicato sulla primary key.
        /// </summary>
        /// <param name="dbex"></param>
        /// <returns></returns>
        public override bool IsDuplicateKeyException(Exception dbex)
        {
            var sqliteEx = dbex as SqliteException;
            var ret = false;
            // Any constraint error counts, not only a unique one: NOT NULL or foreign key failures
            // also return true.
            if (sqliteEx != null && sqliteEx.ErrorCode == SQLiteErrorCode.Constraint)
            {
                ret = true;
            }
            else if (dbex.ToString().ToUpperInvariant().Contains("UNIQUE constraint failed".ToUpperInvariant()))
            {
                ret = true;
            }

            return ret;
        }

        public override string GetSqlConvertForDecimalField(string field, int decimals)
        {
            // Rounds in SQL to the given decimals; round(x, 2) turns 1.005 into a binary-float
            // result, not an exact decimal.
            return string.Format("round({0}, {1})", field, decimals); ;
        }
    }
}
