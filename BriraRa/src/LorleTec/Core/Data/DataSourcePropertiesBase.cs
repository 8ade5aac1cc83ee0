using System.Data;
using System.Data.Common;
using LorleTec.Foundations.Data;

namespace LorleTec.Core.Data
{
    /// <summary>
    /// Generic base class for referencing a database.
    /// </summary>
    public abstract class DataSourcePropertiesBase : DataSourceInfo, IDataSourceProperties
    {
        /// <summary>
        /// Starts with empty strings and false for the base's three constructor arguments; derived
        /// classes are expected to fill in real settings.
        /// </summary>
        public DataSourcePropertiesBase() : base("", "", false)
        {
        }

        /// <summary>
        /// Interrogates and returns OleDb ConnectionString used to connect to a .NEt data source
        /// </summary>
        /// <returns>Derived class need to implement this </returns>
        public abstract string ConnectionString { get; }

        /// <summary>
        /// Creates new connection
        /// </summary>
        /// <returns>New connection</returns>
        public abstract DbConnection NewConnection();

        /// <summary>
        /// Creates new data adapter
        /// </summary>
        /// <returns>New adapter </returns>
        public abstract DbDataAdapter NewDataAdapter();

        /// <summary>
        /// Creates new data adapter with the specified select command.
        /// </summary>
        /// <returns>New adapter </returns>
        public virtual DbDataAdapter NewDataAdapter(IDbCommand selectCommand)
        {
            // Builds on the parameterless overload so each derived class only has to supply one
            // adapter factory.
            DbDataAdapter adapter = NewDataAdapter();
            // The cast throws InvalidCastException unless selectCommand derives from DbCommand; a
            // null command passes through as a null SelectCommand.
            adapter.SelectCommand = (DbCommand)selectCommand;
            return adapter;
        }
        /// <summary>
        /// Tests connection to to data source
        /// </summary>
        /// <returns>true if connection to data source is valid</returns>
        public abstract bool Test();

        /// <summary>
        /// Save to data store where appropriate
        /// </summary>
        public abstract void Save();
    }
}
