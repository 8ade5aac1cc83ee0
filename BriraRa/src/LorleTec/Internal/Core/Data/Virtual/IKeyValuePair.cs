using LorleTec.Internal.Core.Data.DatabaseSchema;

namespace LorleTec.Internal.Core.Data.Virtual
{
	/// <summary>
	/// Provides an interface for getting column values indexed by column name
	/// </summary>
	public interface IKeyValuePair
	{
		/// <summary>
		/// Callers can check HasColumn first, because what this indexer does for an unknown column
		/// is left to each implementer.
		/// </summary>
		object this [string columnName] 
		{
			get;
		}
		/// <summary>
		/// Lets callers probe for a column before indexing.
		/// </summary>
		bool HasColumn(string columnName);
	}
}
