/*
 * Applies an expression filter to an entity sequence. The sequence must be a QueryableEntity<T> at
 * run time, because the cast with as turns any other sequence into null.
 */
using One.Core.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace One.Core.Extensions
{
    public static class QueryableEntityExtensions
    {
        public static IEnumerable<T> DynamicWhere<T>(this IEnumerable<T> query, Expression<Func<T, bool>> whereExpression)
            where T : Entity
        {
            return (query as QueryableEntity<T>).Where(whereExpression);
        }
    }
}
