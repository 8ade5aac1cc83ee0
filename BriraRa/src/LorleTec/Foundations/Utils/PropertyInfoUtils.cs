/*
 * Gets the PropertyInfo a lambda selects, unwrapping one unary node, such as the Convert added
 * when a value-type property is returned as object.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace LorleTec.Foundations.Utils
{
    public static class PropertyInfoUtils
    {
        public static PropertyInfo GetPropertyInfoFromExpression<T>(Expression<T> expression)
        {
            MemberExpression memberExpression;
            if (expression.Body is UnaryExpression unaryExpression)
            {
                memberExpression = unaryExpression.Operand as MemberExpression;
                // A unary body around anything but a member access throws.
                if (memberExpression == null)
                {
                    throw new ArgumentException("Wrong unary expression", expression.ToString());
                }
            }
            else
            {
                memberExpression = expression.Body as MemberExpression;
            }

            // A body that is no member access, or a member that is a field, gives null rather than
            // an exception.
            return memberExpression?.Member as PropertyInfo;
        }
    }
}
