/*
 * Combines boolean lambdas over the same type into one lambda. True and False are starting points
 * for chains of And and Or. And and Or join two bodies with short-circuit AND or OR, and rewrite
 * the right lambda's parameter to the left one's through ParameterRebinder, so the result has a
 * single parameter.
 */
using System;
using System.Linq.Expressions;

namespace One.Core.Data
{
    /// <summary>
    /// Builds a condition piece by piece. The pieces are joined on one parameter, so the result is
    /// a plain lambda that QueryableEntity can turn into SQL.
    /// </summary>
    public static class PredicateBuilder
    {
        /// <summary>
        /// Start of an And chain: True&lt;T&gt;().And(x =&gt; x.A) gives x =&gt; true &amp;&amp;
        /// x.A, which QueryableEntity writes as (1=1 AND Table.A = 1). Or chains start with False
        /// instead.
        /// </summary>
        public static Expression<Func<T, bool>> True<T>()
        {
            return item => true;
        }

        public static Expression<Func<T, bool>> False<T>()
        {
            return item => false;
        }

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            // Without the rebinding, the right body would still refer to its own parameter, which
            // the new lambda does not declare.
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, Rebind(right, left.Parameters[0])), left.Parameters);
        }

        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            return Expression.Lambda<Func<T, bool>>(Expression.OrElse(left.Body, Rebind(right, left.Parameters[0])), left.Parameters);
        }

        private static Expression Rebind<T>(Expression<Func<T, bool>> lambda, ParameterExpression parameter)
        {
            return new ParameterRebinder(lambda.Parameters[0], parameter).Visit(lambda.Body);
        }

        private class ParameterRebinder : ExpressionVisitor
        {
            private readonly ParameterExpression from;
            private readonly ParameterExpression to;

            public ParameterRebinder(ParameterExpression from, ParameterExpression to)
            {
                this.from = from;
                this.to = to;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                // Matching is by reference, so only the right lambda's own parameter object is
                // replaced and any other parameter is kept.
                return node == from ? to : node;
            }
        }
    }
}
