/*
 * Contract for the settings a database connection is built from, read by the factories;
 * DataSourceInfo implements it.
 */
namespace LorleTec.Foundations.Data
{
    public interface IDataSource
    {
        string Area { get; set; }

        DataSourceProvider Provider { get; set; }

        string Server { get; set; }

        string Catalog { get; set; }

        string DbUsername { get; set; }

        string DbPassword { get; set; }

        bool IntegratedSecurity { get; set; }
    }
}
