using System;

namespace LorleTec.Sync.Common {
    /// <summary>
    /// <see cref="SyncSessionBase.GetCustomizeCommandEvent"/> arguments
    /// </summary>
    public class CustomizeCommandEventArgs : EventArgs {
        private DataSelect dataSelect;
        public DataSelect DataSelect { get { return dataSelect; } }

        /// <summary>
        /// Handlers may replace Sql. GetSqlValue reads it back after the event, so the last
        /// assignment is what gets used.
        /// </summary>
        public string Sql { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="dataSelect"><see cref="DataSelect"/></param>
        /// <param name="sql"><see cref="Sql"/></param>
        public CustomizeCommandEventArgs(DataSelect dataSelect, string sql) {
            this.dataSelect = dataSelect;
            this.Sql = sql;
        }
    }
}
