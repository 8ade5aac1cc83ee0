/*
 * Holds the settings for one database connection: provider, server, catalog, credentials and
 * whether integrated security is used. Every shorter constructor chains into the six-argument one,
 * filling in MsSql as the provider, false for integrated security, or empty username and password.
 * Equality and hashing use only provider, server, catalog and username, so instances that differ
 * only in password, Area or IntegratedSecurity compare equal and hash alike.
 */
namespace LorleTec.Foundations.Data
{
    public class DataSourceInfo : IDataSource
    {
        /// <summary>
        /// No constructor sets Area, so it stays null until assigned.
        /// </summary>
        public virtual string Area { get; set; }

        public virtual DataSourceProvider Provider { get; set; }

        public virtual string Server { get; set; }

        public virtual string Catalog { get; set; }

        public virtual string DbUsername { get; set; }

        public virtual string DbPassword { get; set; }

        public virtual bool IntegratedSecurity { get; set; }

        public DataSourceInfo(DataSourceProvider provider, string server, string catalog, string username,
            string password, bool integratedSecurity)
        {
            Provider = provider;
            Server = server;
            Catalog = catalog;
            DbUsername = username;
            DbPassword = password;
            IntegratedSecurity = integratedSecurity;
        }
        public DataSourceInfo(DataSourceProvider provider, string server, string catalog, string username, string password)
            : this(provider, server, catalog, username, password, false)
        {
        }

        public DataSourceInfo(string server, string catalog, string username, string password)
            : this(DataSourceProvider.MsSql, server, catalog, username, password)
        {
        }

        /// <summary>
        /// With integrated security the username and password become empty strings, not null.
        /// </summary>
        public DataSourceInfo(string server, string catalog, bool integratedSecurity)
            : this(DataSourceProvider.MsSql, server, catalog, "", "", integratedSecurity)
        {
        }


        public override string ToString()
        {
            // The password is left out of the text.
            return $"[{GetType().Name}: Provider {Provider}, Server: {Server}, Catalog: {Catalog}, Username: {DbUsername}]";
        }

        public override bool Equals(object obj)
        {
            var instanceToCompare = obj as DataSourceInfo;
            if (instanceToCompare == null)
            {
                return false;
            }
            return
                Provider == instanceToCompare.Provider &&
                Server == instanceToCompare.Server &&
                Catalog == instanceToCompare.Catalog &&
                DbUsername == instanceToCompare.DbUsername;
        }

        public override int GetHashCode()
        {
            // Built from the same four fields that Equals compares, so equal instances always get
            // the same hash; a null field formats as an empty piece, e.g. "MsSql-srv--sa".
            return $"{Provider}-{Server}-{Catalog}-{DbUsername}".GetHashCode();
        }
    }
}
