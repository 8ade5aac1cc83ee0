/*
 * Fluent setters for QueryDefinition: each writes into the definition it receives and returns that
 * same instance, so calls chain and the object is changed in place rather than copied. Ordering
 * must start with OrderBy, which throws once any ordering exists, and go on with ThenOrderBy,
 * which throws while none exists; OrdersBy appends with neither check. Fetch and every ordering
 * method grow their arrays by one element per call through AddFetch and AddOrderBy.
 */
using System;
using System.Linq.Expressions;
using System.Threading;

namespace LorleTec.Foundations.Data
{
    public static class QueryDefinitionExtensions
    {
        /// <summary>
        /// The generic overloads return QueryDefinition&lt;TEntity&gt; so a chain can go on to
        /// Where, OrderBy or Fetch.
        /// </summary>
        public static QueryDefinition<TEntity> CancellationToken<TEntity>(this QueryDefinition<TEntity> definition, CancellationToken cancellationToken)
        {
            definition.CancellationToken = cancellationToken;
            return definition;
        }

        /// <summary>
        /// For callers holding only the base type; the result no longer offers the generic methods.
        /// </summary>
        public static QueryDefinition CancellationToken(this QueryDefinition definition, CancellationToken cancellationToken)
        {
            definition.CancellationToken = cancellationToken;
            return definition;
        }

        /// <summary>
        /// Stored as given; no range check is made on skip or take.
        /// </summary>
        public static QueryDefinition<TEntity> Skip<TEntity>(this QueryDefinition<TEntity> definition, int skip)
        {
            definition.Skip = skip;
            return definition;
        }

        public static QueryDefinition Skip(this QueryDefinition definition, int skip)
        {
            definition.Skip = skip;
            return definition;
        }

        public static QueryDefinition<TEntity> Take<TEntity>(this QueryDefinition<TEntity> definition, int take)
        {
            definition.Take = take;
            return definition;
        }

        public static QueryDefinition Take(this QueryDefinition definition, int take)
        {
            definition.Take = take;
            return definition;
        }
        public static QueryDefinition<TEntity> OrderBy<TEntity>(this QueryDefinition<TEntity> definition,
            Expression<Func<TEntity, object>> fieldSelector, bool descending = false)
        {
            // A selector whose path comes back null is rejected before anything is added.
            var fieldName = fieldSelector.GetPropertyPath();
            if (fieldName == null)
            {
                throw new ArgumentException("selettore non valido");
            }

            // Goes through the string overload, so the first-ordering check still applies.
            OrderBy(definition, fieldName, descending);
            return definition;
        }

        public static QueryDefinition<TEntity> OrderBy<TEntity>(this QueryDefinition<TEntity> definition,
            string fieldName, bool descending = false)
        {
            var orderBy = new OrderByInfo
            {
                FieldName = fieldName,
                Descending = descending
            };

            return OrderBy(definition, orderBy);
        }

        public static QueryDefinition<TEntity> OrderBy<TEntity>(this QueryDefinition<TEntity> definition,
            OrderByInfo orderByInfo)
        {
            // E.g. OrderBy(a).OrderBy(b) throws on the second call; b must be added with
            // ThenOrderBy.
            if (definition.OrdersBy != null && definition.OrdersBy.Length > 0)
                throw new InvalidOperationException("Utilizzare OrderBy per gli ordinamenti successivi");

            AddOrderBy(definition, orderByInfo);
            return definition;
        }

        public static QueryDefinition<TEntity> ThenOrderBy<TEntity>(
            this QueryDefinition<TEntity> definition, string fieldName, bool descending = false)
        {
            var orderBy = new OrderByInfo
            {
                FieldName = fieldName,
                Descending = descending
            };

            ThenOrderBy(definition, orderBy);
            return definition;
        }

        public static QueryDefinition<TEntity> ThenOrderBy<TEntity>(
            this QueryDefinition<TEntity> definition, Expression<Func<TEntity, object>> fieldSelector,
            bool descending = false)
        {
            var fieldName = fieldSelector.GetPropertyPath();
            if (fieldName == null)
            {
                throw new ArgumentException("selettore non valido");
            }

            ThenOrderBy(definition, fieldName, descending);
            return definition;
        }

        public static QueryDefinition<TEntity> ThenOrderBy<TEntity>(this QueryDefinition<TEntity> definition,
            OrderByInfo orderByInfo)
        {
            // An array of length zero counts as no ordering, same as null.
            if (definition.OrdersBy == null || definition.OrdersBy.Length <= 0)
                throw new InvalidOperationException(
                    "Utilizzare OrderBy per specificare il primo ordinamento, poi ThenOrderBy per gli ordinamenti successivi");

            AddOrderBy(definition, orderByInfo);
            return definition;
        }

        public static QueryDefinition<TEntity> OrdersBy<TEntity>(this QueryDefinition<TEntity> definition,
            params OrderByInfo[] ordersByInfo)
        {
            // A null params array adds nothing; each item, null items included, is appended in
            // order with no first-ordering check.
            if (ordersByInfo != null)
            {
                foreach (var item in ordersByInfo)
                {
                    AddOrderBy(definition, item);
                }
            }

            return definition;
        }

        public static QueryDefinition<TEntity> Where<TEntity>(this QueryDefinition<TEntity> definition,
            Expression<Func<TEntity, bool>> where)
        {
            // Replaces any earlier filter rather than combining with it.
            definition.Where = where;
            return definition;
        }

        public static QueryDefinition<TEntity> Fetch<TEntity>(this QueryDefinition<TEntity> definition,
            Expression<Func<TEntity, object>> relatedObject)
        {
            AddFetch(definition, relatedObject);
            return definition;
        }

        /// <summary>
        /// Keeps the selector's own result type; with the object overload a value-type member is
        /// wrapped in a Convert node.
        /// </summary>
        public static QueryDefinition<TEntity> Fetch<TEntity, TRelated>(this QueryDefinition<TEntity> definition,
            Expression<Func<TEntity, TRelated>> relatedObject)
        {
            AddFetch(definition, relatedObject);
            return definition;
        }

        private static void AddFetch<TEntity, TRelated>(this QueryDefinition<TEntity> definition,
            Expression<Func<TEntity, TRelated>> relatedObject)
        {
            // Array.Resize copies into a new array, so an array read earlier from FetchRelations
            // is not changed; e.g. two calls go from null to length 1 to length 2, in call order.
            var ar = definition.FetchRelations;

            if (ar == null || ar.Length == 0)
            {
                ar = new Expression[1];
            }
            else
            {
                Array.Resize(ref ar, ar.Length + 1);
            }

            ar[ar.Length - 1] = relatedObject;
            definition.FetchRelations = ar;
        }

        private static void AddOrderBy<TEntity>(this QueryDefinition<TEntity> definition,
            OrderByInfo orderByInfo)
        {
            // Same growth scheme as AddFetch; element order is the sort-key order, first key at
            // index 0.
            var ar = definition.OrdersBy;
            if (ar == null || ar.Length == 0)
            {
                ar = new OrderByInfo[1];
            }
            else
            {
                Array.Resize(ref ar, ar.Length + 1);
            }

            ar[ar.Length - 1] = orderByInfo;
            definition.OrdersBy = ar;
        }
    }
}
