using System.Xml.Serialization;

namespace LorleTec.Sync.Common {
	/// <summary>
	/// An DataSQL instance represents sql statement related to a TableFile during a sync session
	/// </summary>
    public class DataSQL {
		/// <summary>
		/// Gets or sets the name of the statement.
		/// </summary>
		/// <value>
		/// The statement name.
		/// </value>
        public string Name { get; set; }
		/// <summary>
		/// Gets or sets the SQL.
		/// </summary>
		/// <value>
		/// The SQL.
		/// </value>
        public string Sql { get; set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DataSQL"/> class.
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
        public DataSQL(string name) : this(name, "") {
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataSQL"/> class.
		/// </summary>
		/// <param name='name'>
		/// Name.
		/// </param>
		/// <param name='sql'>
		/// Sql.
		/// </param>
        public DataSQL(string name, string sql) {
            // The one-argument constructor passes an empty string, so Sql starts empty rather than
            // null unless a caller passes null.
            Name = name;
            Sql = sql;
        }
    }
}
