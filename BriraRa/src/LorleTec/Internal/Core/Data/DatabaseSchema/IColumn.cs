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
		Guid,
		Unknown,

		// The names the sync tables use, each equal to the kind of its columns' SQL type.
		Byte = Int8, TinyInt = Int8, SByte = Int8, integer1 = Int8, NbUInt8 = Int8, Bln = Int8,
		Short = Int16, SmallInt = Int16, SmallInteger = Int16, U16 = Int16, integer2 = Int16, NbInt16 = Int16,
		Int = Int32, Integer = Int32, I32 = Int32, integer4 = Int32, NbInt32 = Int32,
		Long = Int64, BigInt = Int64, BigInteger = Int64, I64 = Int64, integer8 = Int64, NbInt64 = Int64,
		Bool = Boolean, Bit = Boolean, YesNo = Boolean, logical = Boolean, Log = Boolean, NbBoolBit = Boolean,
		VarChar = String, Str = String, Nzt = String, CharFixed = String, FixedSizeString = String,
		unicodeFixedLengthString = String, ansiVarLengthString = String,
		Text = LongText, Memo = LongText, RawText = LongText, unicodeLongString = LongText, unicodeVarLengthString = LongText,
		Date = DateTime, date = DateTime, Dat = DateTime,
		Numeric = Decimal, numeric = Decimal, Num = Decimal, Currency = Decimal,
		Float = Double,
		uniqueIdentifier = Guid, BlobFixedSize = Guid,
		binary = Binary, Blob = Binary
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
