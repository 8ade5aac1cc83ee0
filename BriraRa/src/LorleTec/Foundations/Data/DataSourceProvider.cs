/*
 * Lists the database kinds a data source can name; Unknown is 255.
 */
namespace LorleTec.Foundations.Data
{
    public enum DataSourceProvider
    {
        MsSql,
        MsAccess,
        Odbc,
        SQLite,
        Unknown = 255
    }
}
