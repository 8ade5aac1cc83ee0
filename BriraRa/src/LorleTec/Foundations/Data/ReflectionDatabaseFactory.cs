using System;
using System.IO;
using System.Reflection;

namespace LorleTec.Foundations.Data
{
    internal class ReflectionDatabaseFactory : DefaultDatabaseFactory
    {
        /// <summary>
        /// Shared by every instance and written without locking, so simultaneous first calls may
        /// each do the lookup.
        /// </summary>
        static Type sqlConnectionType = null;
        static Type oleDbConnectionType = null;
        static Type sqliteConnectionType = null;
        protected override Type GetConnectionType(IDataSource dataSource)
        {
            Type connType = null;
            switch (dataSource.Provider)
            {
                case DataSourceProvider.MsSql:
                    // Query SQL dalla 4.5 in poi sta in qui, facciamo tipo la gatta morta e cerchiamo di caricarla dalla cartella
                    // per non avere errori in X e UWP che probabilmente ci sono.
                    if (sqlConnectionType == null)
                    {
                        // The relative path is resolved against the current working directory.
                        if (File.Exists("System.Data.dll"))
                        {
                            // GetType returns null when the assembly lacks the type, letting the
                            // next step try.
                            sqlConnectionType = Assembly.LoadFrom("System.Data.dll").GetType("System.Data.SqlClient.SqlConnection");
                        }
                        if (sqlConnectionType == null)
                        {
                            //Per quando non serve caricarlo dalla cartella
                            // .GetName().Version.ToString() restituisce "4.0.0.0"
                            sqlConnectionType = Assembly.Load("System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089").GetType("System.Data.SqlClient.SqlConnection");
                        }
                        if (sqlConnectionType == null && File.Exists("Microsoft.Data.SqlClient.dll"))
                        {
                            sqlConnectionType = Assembly.LoadFrom("Microsoft.Data.SqlClient.dll").GetType("Microsoft.Data.SqlClient.SqlConnection");
                        }
                    }
                    connType = sqlConnectionType;
                    break;
                case DataSourceProvider.MsAccess:
                    if (oleDbConnectionType == null)
                    {
                        if (File.Exists("System.Data.OleDb.dll"))
                        {
                            oleDbConnectionType = Assembly.LoadFrom("System.Data.OleDb.dll").GetType("System.Data.OleDb.OleDbConnection");
                        }
                        if (oleDbConnectionType == null)
                        {
                            // .GetName().Version.ToString() restituisce "4.0.0.0"
                            oleDbConnectionType = Assembly.Load("System.Data, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089").GetType("System.Data.OleDb.OleDbConnection");
                        }
                    }
                    connType = oleDbConnectionType;
                    break;
                case DataSourceProvider.SQLite:
                    if (sqliteConnectionType == null)
                    {
                        // No fallback here: LoadFrom throws if the file is missing.
                        sqliteConnectionType = Assembly.LoadFrom("System.Data.SQLite.dll").GetType("System.Data.SQLite.SQLiteConnection");
                    }
                    connType = sqliteConnectionType;
                    break;
            }
            // Null for any provider without a case.
            return connType;
        }
    }
}
