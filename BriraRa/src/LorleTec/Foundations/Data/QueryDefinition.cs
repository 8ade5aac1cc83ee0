/*
 * Holds the parts of a query: paging, ordering, related objects to fetch, a cancellation token
 * and, in the generic form, a typed filter. QueryDefinitionExtensions builds it up, and
 * IReadOnlyDataService's Count and GetAll take it.
 */
using System;
using System.Linq.Expressions;
using System.Threading;

namespace LorleTec.Foundations.Data
{
    public abstract class QueryDefinition
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public OrderByInfo[] OrdersBy { get; set; }
        public Expression[] FetchRelations { get; set; }
        public CancellationToken CancellationToken { get; set; } = CancellationToken.None;

        public static QueryDefinition<TEntity> Create<TEntity>()
        {
            return new QueryDefinition<TEntity>();
        }
    }

    public class QueryDefinition<TEntity> : QueryDefinition
    {
        public Expression<Func<TEntity, bool>> Where { get; set; }
    }
}
