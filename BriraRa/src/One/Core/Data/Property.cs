using System;
using System.Linq.Expressions;
using LorleTec.Foundations.Utils;

namespace One.Core.Data
{
    /// <summary>
    /// Property names taken from expressions, so that a rename is caught by the compiler.
    /// </summary>
    public static class Property
    {
        /// <summary>
        /// The name of the property of T that the expression reads, e.g. Name&lt;Attiv&gt;(() =&gt; CodCont)
        /// gives "CodCont".
        /// </summary>
        public static string Name<T>(Expression<Func<object>> property)
        {
            return PropertyInfoUtils.GetPropertyInfoFromExpression(property).Name;
        }
    }
}
