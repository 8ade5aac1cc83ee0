/*
 * Builds a provider-specific connection string from an IDataSource and opens connections through
 * the factory in Configuration.Default.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using LorleTec.Foundations.Data;

namespace LorleTec.Foundations
{
    public static class IDataSourceExtensions
    {
        /// <summary>
        /// Process id, set once in the static constructor, so each process shows its own
        /// Application Name to SQL Server; area Sales in process 4120 gives One-Sales-4120.
        /// </summary>
        private static int instanceId = 0;

        static IDataSourceExtensions()
        {
            instanceId = Process.GetCurrentProcess().Id;
        }

        public static string GetConnectionString(this IDataSource dataSource)
        {
            var connectionString = "";
            // Only the three listed providers are handled; any other value throws
            // NotSupportedException.
            switch (dataSource.Provider)
            {
                case DataSourceProvider.MsSql:
                    connectionString = $"Data source={dataSource.Server};Initial catalog={dataSource.Catalog};Application Name=One-{dataSource.Area}-{instanceId};";
                    // Integrated Security uses the Windows account and leaves out the user name
                    // and password.
                    if (dataSource.IntegratedSecurity)
                        connectionString += "Integrated Security=true;";
                    else
                        connectionString += $"User Id={dataSource.DbUsername};Password={dataSource.DbPassword};";
                    break;
                case DataSourceProvider.MsAccess:
                    connectionString = $"Provider=Microsoft.Jet.OLEDB.4.0; Data Source={dataSource.Catalog}; User Id=admin; Password=";
                    break;
                case DataSourceProvider.SQLite:
                    connectionString = $"Data Source={dataSource.Catalog};Version=3;New=True;";
                    break;
                default:
                    throw new NotSupportedException($"Provider dati non supportato {dataSource.Provider}");
            }

            return connectionString;
        }

        public static DbConnection Connect(this IDataSource dataSource)
        {
            // The factory creates the connection and it is opened here; the caller owns it and
            // must dispose it.
            var connection = Configuration.Default.DatabaseFactory.CreateConnection(dataSource);
            connection.Open();
            return connection;
        }
    }
}
