/*
 * Describes one database connection target: provider, server, catalog and credentials, with the
 * shorter constructors chaining down to the six-argument one. The four-argument overloads default
 * the provider to MsSql, and the one taking integratedSecurity passes empty strings as username
 * and password. Equality and hashing use the same four fields. Two instances that differ only in
 * password, integrated security or Area are therefore equal and hash alike.
 */
using System;

namespace LorleTec.Foundations.Data
{
	public class DataSourceInfo : IDataSource 
	{
		public virtual string Area { get; set; }
		public virtual DataSourceProvider Provider { get; set; }
		public virtual string Server { get; set; }
		public virtual string Catalog { get; set; }
		public virtual string DbUsername { get; set; }
		public virtual string DbPassword { get; set; }
		public virtual bool IntegratedSecurity { get; set; }

		public DataSourceInfo (DataSourceProvider provider, string server, string catalog, string username, string password, bool integratedSecurity)
		{
			Provider = provider;
			Server = server;
			Catalog = catalog;
			DbUsername = username;
			DbPassword = password;
			IntegratedSecurity = integratedSecurity;
		}

		public DataSourceInfo (DataSourceProvider provider, string server, string catalog, string username, string password) : 
			this(provider, server, catalog, username, password, false)
		{
		}
		
		public DataSourceInfo (string server, string catalog, string username, string password) :
			this(DataSourceProvider.MsSql, server, catalog, username, password)
		{
		}

		public DataSourceInfo (string server, string catalog, bool integratedSecurity) :
			this(DataSourceProvider.MsSql, server, catalog, "", "", integratedSecurity)
		{
		}

		public override string ToString ()
		{
			return String.Format("[{0}: Provider {1}, Server: {2}, Catalog: {3}, Username: {4}]",
			                     GetType().Name, Provider, Server, Catalog, DbUsername);
		}
		
		/// <summary>
		/// Compares only Provider, Server, Catalog and DbUsername, with ordinal string equality; an
		/// instance of a subclass also passes the as-cast.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as DataSourceInfo;
			if (other == null) {
				return false;
			}
			return this.Provider == other.Provider &&
				this.Server == other.Server &&
				this.Catalog == other.Catalog &&
				this.DbUsername == other.DbUsername;
		}
		
		public override int GetHashCode()
		{
			return String.Format("{0}-{1}-{2}-{3}", Provider, Server, Catalog, DbUsername).GetHashCode();
		}
	}
}
