/*
 * Reads lambdas that access properties, such as x => x.Address.City, to get a separated property
 * path or the PropertyInfo of the last member. Both methods unwrap one Convert node and inspect
 * the member access under it.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace LorleTec.Foundations
{
    public static class ExpressionExtensions
    {
        public static string GetPropertyPath(this LambdaExpression expression, char separator = '.')
        {
            return GetPropertyPath(expression.Body, separator);
        }

        /// <summary>
        /// Recurses from the last member back toward the parameter, putting each parent's path and
        /// the separator before the member's name. x =&gt; x.Address.City gives "Address.City", or
        /// "Address/City" with '/'. Recursion stops at the parameter, which is not a member access.
        /// A body that is not a member access yields null.
        /// </summary>
        public static string GetPropertyPath(this Expression expression, char separator = '.')
        {
            string rc = null;
            MemberExpression memberExpression;
            // A Convert node wraps value-type members boxed to object.
            if (expression is UnaryExpression unaryExpression)
            {
                memberExpression = unaryExpression.Operand as MemberExpression;
                if (memberExpression == null)
                {
                    throw new ArgumentException("Wrong unary expression", expression.ToString());
                }
                if (memberExpression.Expression != null && memberExpression.Expression.NodeType == ExpressionType.MemberAccess)
                    rc = GetPropertyPath(memberExpression.Expression, separator) + separator;
            }
            else
            {
                memberExpression = expression as MemberExpression;
                if (memberExpression?.Member is PropertyInfo && memberExpression.Expression?.NodeType == ExpressionType.MemberAccess)
                    rc = GetPropertyPath(memberExpression.Expression, separator);
                if (rc != null)
                    rc += separator;
            }
            if (memberExpression?.Member is PropertyInfo property)
            {
                if (rc == null)
                    rc = property.Name;
                else
                    rc += property.Name;
            }

            return rc;
        }

        /// <summary>
        /// Expects a lambda's Body, not the lambda itself, which is neither unary nor member access
        /// and so yields null. Returns the last member in the chain, City for x =&gt;
        /// x.Address.City, or null when that member is a field.
        /// </summary>
        public static PropertyInfo GetPropertyInfo(this Expression expression)
        {
            MemberExpression memberExpression;
            if (expression is UnaryExpression unaryExpression)
            {
                memberExpression = unaryExpression.Operand as MemberExpression;
                if (memberExpression == null)
                {
                    throw new ArgumentException("Wrong unary expression", expression.ToString());
                }
                if (memberExpression.Expression != null && memberExpression.Expression.NodeType == ExpressionType.MemberAccess)
                    GetPropertyInfo(memberExpression.Expression);
            }
            else
                memberExpression = expression as MemberExpression;
            return memberExpression?.Member as PropertyInfo;
        }
    }
}
