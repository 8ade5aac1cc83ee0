using System.Collections.Generic;

namespace One.Core.Data
{

	/// <summary>
	/// Represents a repository that can be queried with an expression.
	/// </summary>
	/// <typeparam name="TEntity">The type of the entity.</typeparam>
	public interface IQueryableRepository<TEntity>
	{

		/// <summary>
		/// Returns every entity matching the given filter; the result is lazily enumerable by type.
		/// </summary>
		IEnumerable<TEntity> Query(Filter filter);
    }



}
