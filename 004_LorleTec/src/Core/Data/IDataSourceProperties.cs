using System.Data;
using System.Data.Common;

namespace LorleTec.Core.Data
{
    /// <summary>
    /// The settings of a data source that can open connections and data adapters on it.
    /// </summary>
    public interface IDataSourceProperties
    {
        string ConnectionString { get; }

        DbConnection NewConnection();

        DbDataAdapter NewDataAdapter();

        DbDataAdapter NewDataAdapter(IDbCommand selectCommand);

        bool Test();

        void Save();
    }
}
