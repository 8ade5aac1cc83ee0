namespace LorleTec.Foundations.Data
{
	/// <summary>
	/// Specing Data source provides
    /// </summary>
	public enum DataSourceProvider
	{
		MsSql,
		MsAccess,
		Odbc,
		SQLite,
		/// <summary>
		/// Unknown is pinned at 0xff so that the listed providers keep their implicit values 0 to
		/// 3; MsSql, being 0, is also the default of an unset field.
		/// </summary>
		Unknown = 0xff
	}

	/// <summary>
	/// Summary description for IDataSource.
	/// </summary>
	public interface IDataSource
	{
		/// <summary>
		/// Name of this service area e.g. Core
		/// </summary>
		string Area { get; set;}

		/// <summary>
		/// Database engine type
		/// </summary>
		DataSourceProvider Provider { get; set;}

		/// <summary>
		/// DataBase server
		/// </summary>
		string Server { get; set;}

		/// <summary>
		/// Catalog on the server (database name)
		/// </summary>
		string Catalog { get; set;}

		/// <summary>
		/// User name to login to the server
		/// </summary>
		string DbUsername { get; set;}

		/// <summary>
		/// Password to login to the server
		/// </summary>
		string DbPassword { get; set;}

		/// <summary>
		/// Determines whether or not we use integrated security
		/// </summary>
		bool IntegratedSecurity { get; set;}
	}
}
