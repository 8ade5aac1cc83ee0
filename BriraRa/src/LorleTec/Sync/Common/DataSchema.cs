/*
 * Collects the SQL for one table's schema: the constructor seeds the table, drop and delete
 * statements from the table name and creates four empty dictionaries, which the Add methods fill
 * keyed by each statement's Name.
 */
namespace LorleTec.Sync.Common
{
	/// <summary>
	/// Holds the create, drop and delete SQL for one table, plus keyed keys, constraints, indexes
	/// and triggers.
	/// </summary>
	public class DataSchema
	{
		/// <summary>
		/// The properties below return these same dictionaries, so entries added through them share
		/// keys with the Add methods.
		/// </summary>
		protected System.Collections.Generic.IDictionary<string, DataSQL> keys;
		protected System.Collections.Generic.IDictionary<string, DataSQL> constraints;
		protected System.Collections.Generic.IDictionary<string, DataSQL> indexes;
		protected System.Collections.Generic.IDictionary<string, DataSQL> triggers;
	
		public DataSQL Table { get; set; }
		public DataSQL TableDrop { get; set; }
		public DataSQL DeleteData { get; set; }

		public DataSchema(string name)
		{
			Table = new DataSQL(name);
			TableDrop = new DataSQL(name);
			// Only DeleteData is given SQL text here; for name Orders it gets "DELETE FROM
			// Orders".
			DeleteData = new DataSQL(name, "DELETE FROM " + name);
			
			keys = new System.Collections.Generic.Dictionary<string, DataSQL>();
			constraints = new System.Collections.Generic.Dictionary<string, DataSQL>();
			indexes = new System.Collections.Generic.Dictionary<string, DataSQL>();
			triggers = new System.Collections.Generic.Dictionary<string, DataSQL>();
		}
		
		public System.Collections.Generic.IDictionary<string, DataSQL> Keys
		{
			get { return keys; }
		}
		
		public System.Collections.Generic.IDictionary<string, DataSQL> Constraints
		{
			get { return constraints; }
		}
		
		public System.Collections.Generic.IDictionary<string, DataSQL> Indexes
		{
			get {  return indexes; }
		}
		
		public System.Collections.Generic.IDictionary<string, DataSQL> Triggers
		{
			get { return triggers; }
		}
		
		/// <summary>
		/// Keyed by sql.Name, so a duplicate name throws.
		/// </summary>
		public void AddKey(DataSQL sql)
		{
			keys.Add(sql.Name, sql);
		}
		
		/// <summary>
		/// As with keys, a repeated Name throws, because Dictionary.Add rejects duplicate keys.
		/// </summary>
		public void AddConstraints(DataSQL sql)
		{
			constraints.Add(sql.Name, sql);
		}
		
		public void AddIndexes(DataSQL sql)
		{
			indexes.Add(sql.Name, sql);
		}

		public void AddTriggers(DataSQL sql)
		{
			triggers.Add(sql.Name, sql);
		}
	}		
}
