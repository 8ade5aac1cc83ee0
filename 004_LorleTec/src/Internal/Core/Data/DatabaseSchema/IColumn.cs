namespace LorleTec.Internal.Core.Data.DatabaseSchema
{
	/// <summary>
	/// Columns have a storage designation. This is a list of all possible storage
	/// types. Different database systems implement their own subset of these, so
	/// they should be translated to a database specific storage type when writing
	/// schema or verifying that a schema is valid and a column can be created.
	/// </summary>
	public enum StorageType
	{
		/// <summary>
		/// Values take their implicit numbers by position, so inserting or reordering members
		/// changes any stored or serialized numeric value.
		/// </summary>
		AnsiChar,
		AnsiString,
		AnsiLongText,
		Char,
		LongText,
		String,
		Boolean,
		Int8,
		Int16,
		Int32,
		Int64,
		Single,
		Double,
		Decimal,
		DateTime,
		Binary,
		Guid
	}

	/// <summary>
	/// For index columns, specify the sort order.
	/// </summary>
	public enum Order
	{
		/// <summary>
		/// Asc is 0, so an unset Order defaults to ascending.
		/// </summary>
		Asc,
		Desc
	}

	/// <summary>
	/// generic interface for columns.
	/// </summary>
	public interface IColumn 
	{
		/// <summary>
		/// Name of the column
		/// </summary>
		string Name { get; }
	}
}
