/*
 * Base factory that turns a data source into a DbConnection: subclasses choose the connection
 * type, CreateConnection builds it by reflection from the connection string, and OpenConnection
 * also opens it.
 */
using System;
using System.Data.Common;

namespace LorleTec.Foundations.Data
{
    public abstract class DefaultDatabaseFactory : IDatabaseFactory
    {
        protected abstract Type GetConnectionType(IDataSource dataSource);

        public virtual DbConnection OpenConnection(IDataSource dataSource)
        {
            var conn = CreateConnection(dataSource);
            conn.Open();
            return conn;
        }

        public virtual DbConnection CreateConnection(IDataSource dataSource)
        {
            var connType = GetConnectionType(dataSource);
            // A null type means the provider has no connection class.
            if (connType == null)
            {
                throw new NotSupportedException($"Provider non supportato {dataSource.Provider}");
            }

            // The type must have a public constructor taking one string, the connection string.
            return (DbConnection)Activator.CreateInstance(connType, dataSource.GetConnectionString());
        }
    }
}
