using System;
using LorleTec.Internal.Core.Data.DatabaseSchema;
using System.Collections.Generic;

namespace LorleTec.Internal.Core.Data.Virtual
{
	/// <summary>
	/// Specifies an interface for looping through a collection of rows.
	/// </summary>
	public interface IDataProvider : IDisposable 
	{
		/// <summary>
		/// Returns the schema for the rows in the collection.
		/// </summary>
		TableSchema Schema { get; }

		/// <summary>
		/// Returns an enumerator that loops through the collection.
		/// </summary>
		IEnumerator<Row> CreateEnumerator(RowCollection rowColl);
		/// <summary>
		/// Adds a row to the base table.
		/// </summary>
		void AddRow(Row row);
		/// <summary>
		/// Returns the number of rows in the collection.
		/// </summary>
		int RowCount {get;}
	}

	///<summary>
	/// Represents a generic collection of rows that can be individually accessed by column name.
	///</summary>
	public interface IRowCollection<Row> : System.Collections.Generic.IEnumerable<Row> 
	{
		/// <summary>
		/// Creates a new Row for this collection
		/// </summary>
		/// <returns>Empty row collection</returns>
		Row New();
		/// <summary>
		/// Adds a row to the collection.
		/// </summary>
		void Add(Row row);
		/// <summary>
		/// Gets the number of elements contained in the Collection.
		/// </summary>
		int Count { get; }
	}
}
