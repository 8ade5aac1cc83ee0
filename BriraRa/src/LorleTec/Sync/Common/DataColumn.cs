/*
 * Describes the columns of a sync table and renders them as SQL select lists. A DataColumns is
 * bound to one table name and stores DataColumn entries keyed by the qualified name
 * 'table.column', each with an alias that defaults to 'table_column'. The collection can be
 * narrowed by unqualified name, joined into plain or aliased comma-separated lists, or turned into
 * a TableSchema whose column names drop the table prefix.
 */
using System.Text;

namespace LorleTec.Sync.Common
{
	using System;
	using System.Linq;
	using System.Collections.Generic;

	using VC = LorleTec.Core.Conversions;
	using LorleTec.Internal.Core.Data.DatabaseSchema;

	public class DataColumn
	{
		public string Name { get; protected set; }
		public string Alias { get; protected set; }
		public StorageType Type { get; protected set; }
		public bool Nullable { get; protected set; }

		public DataColumn (string name, string alias, StorageType type) : this(name, alias, type, true)
		{
		}
		
		public DataColumn (string name, string alias, StorageType type, bool nullable)
		{
			Name = name;
			Alias = alias;
			Type = type;
			Nullable = nullable;
		}

		/// <summary>
		/// Returns the part after the first dot, or the whole name when there is no dot, so
		/// 'Art.Code' gives 'Code'.
		/// </summary>
		public string NameWithoutTable
		{
			get
			{
				string[] names = Name.Split(new char[] {'.'});
				return names.Length > 1 ? names[1] : Name;
			}
		}

		public string ToSql()
		{
			return Name;
		}

		public string ToSqlWithAlias()
		{
			return ToSqlWithAlias(false);
		}

		/// <summary>
		/// With empty set, the column is replaced by the SQL literal of its type's default empty
		/// value. A select can then yield the alias without reading the source column.
		/// </summary>
		public string ToSqlWithAlias(bool empty)
		{
			if (empty)
			{
				string defaultNull = VC.ToSql(VC.GetDefaultEmptyValueForSql(Type.ToNetType()), "''", false);
				return string.Format("{0} as {1}", defaultNull, Alias);				
			}

			return string.Format("{0} as {1}", Name, Alias);
		}

		public override string ToString()
		{
			return string.Format("Name:{0} Alias:{1} NameWithoutTable:{2} Type:{3} Nullable:{4}", Name, Alias, NameWithoutTable, Type, Nullable);
		}
	}

	public class DataColumns
	{
		protected string tableName;
		protected System.Collections.Generic.IDictionary<string, DataColumn> columns;

		protected DataColumns(string tableName, System.Collections.Generic.IDictionary<string, DataColumn> columns)
		{
			this.tableName = tableName;
			this.columns = columns;
		}

		public DataColumns(string tableName) : this(tableName, new System.Collections.Generic.Dictionary<string, DataColumn>())
		{
		}

		public System.Collections.Generic.IDictionary<string, DataColumn> Columns
		{
			get { return columns; }
		}

		/// <summary>
		/// Matches unqualified names ignoring case and returns a new collection for the same table
		/// that holds the same DataColumn objects; requested names with no match are ignored.
		/// </summary>
		public DataColumns GetColumns(params string[] fieldsString)
		{
			var filteredColumns = from c in columns 
									 where fieldsString.Contains(c.Value.NameWithoutTable, StringComparer.OrdinalIgnoreCase) 
									 select new { c.Key, c.Value };

			return new DataColumns(tableName, filteredColumns.ToDictionary(c => c.Key, c => c.Value));
		}

		/// <summary>
		/// A nullable text column (the varchar columns of the sync tables).
		/// </summary>
		public DataColumns AddColumn (string name)
		{
			return AddColumn(name, StorageType.String);
		}

		public DataColumns AddColumn (string name, StorageType type)
		{
			return AddColumn(name, type, true);
		}
		
		/// <summary>
		/// The default alias joins table and column with an underscore: table Art and name Code
		/// give Name 'Art.Code' and Alias 'Art_Code'.
		/// </summary>
		public DataColumns AddColumn (string name, StorageType type, bool nullable)
		{
			return AddColumn(name, tableName + "_" + name, type, nullable);
		}

		public DataColumns AddColumn (string name, string alias, StorageType type)
		{
			return AddColumn(name, alias, type, true);
		}

		public DataColumns AddColumn (string name, string alias, StorageType type, bool nullable)
		{
			DataColumn newColumn = new DataColumn(tableName + "." + name, alias, type, nullable);
			// Dictionary.Add throws ArgumentException when the qualified name is already present.
			columns.Add(newColumn.Name, newColumn);
			return this; // fluent interface
		}
		
		/// <summary>
		/// Copies entries under their existing keys; a key already present throws, and the entries
		/// copied before it stay added.
		/// </summary>
		public void AddColumns (DataColumns columns)
		{
			foreach (KeyValuePair<string, DataColumn> col in columns.Columns) {
				this.columns.Add(col.Key, col.Value);
			}
		}

		/// <summary>
		/// Each name is followed by ', ' and the last two characters are cut off; an empty
		/// collection yields an empty string.
		/// </summary>
		public virtual string ToSql()
		{
			var sql = new StringBuilder(columns.Count);
			foreach(DataColumn column in columns.Values)
			{
				sql.AppendFormat("{0}, ", column.ToSql());
			}
			
			if (sql.Length > 0) {
				sql.Remove(sql.Length - 2, 2); // remove last ', '
			}
			
			return sql.ToString();
		}
		
		public string ToSqlWithAlias()
		{
			return ToSqlWithAlias(false);
		}

		public string ToSqlWithAlias(bool empty)
		{ 
			var sql = new StringBuilder(columns.Count);
			foreach(DataColumn column in columns.Values)
			{
				sql.AppendFormat("{0}, ", column.ToSqlWithAlias(empty));
			}
			
			if (sql.Length > 0) {
				sql.Remove(sql.Length - 2, 2); // remove last ', '
			}
			
			return sql.ToString();
		}
		
		public string[] ToArray ()
		{
			return (from c in columns select c.Value.NameWithoutTable).ToArray();
		}
		
		/// <summary>
		/// Columns from addedColumns come first, named by their alias, followed by this
		/// collection's columns under their unqualified names.
		/// </summary>
		public TableSchema ToTableSchema (params DataColumn[][] addedColumns)
		{
			TableSchema table = new TableSchema();
			
			table.Name = tableName;
			
			foreach (var dataColumns in addedColumns)
			{
				foreach (DataColumn column in dataColumns)
				{
					table.Columns.Add(new Column(column.Alias, column.Type));
				}
			}
			
			foreach (DataColumn column in columns.Values)
			{
				Column newColumn = new Column(column.NameWithoutTable, column.Type);
				table.Columns.Add(newColumn);
			}
			
			return table;
		}

		public override string ToString()
		{
			return ToSql();
		}

		/// <summary>
		/// The query is lazy: it runs when enumerated, against the dictionary as it is at that
		/// time.
		/// </summary>
		public IEnumerable<DataColumn> FilterGuidAndVerRec()
		{
			return from c in columns
						where string.Compare(c.Value.NameWithoutTable, "Guid", true) != 0 &&
								string.Compare(c.Value.NameWithoutTable, "VerRec", true) != 0
						select c.Value;
		}

	}
}
