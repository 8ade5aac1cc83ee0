/*
 * Contract for building a DbConnection from a data source's settings.
 */
using System.Data.Common;

namespace LorleTec.Foundations.Data
{
    public interface IDatabaseFactory
    {
        DbConnection CreateConnection(IDataSource data);
    }
}
