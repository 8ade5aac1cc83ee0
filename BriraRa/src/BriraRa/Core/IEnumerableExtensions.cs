/*
 * Adds two sequence helpers. One counts the items of a non-generic sequence. The other runs an
 * action on each item of a generic sequence, in enumeration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace BriraRa.Core
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Extension method for use in .NET 2.0
        /// </summary>
        public static int Count(this IEnumerable source)
        {
            // Any ICollection reports its own size, so it is returned directly. Other sources are
            // enumerated once to the end, which runs any deferred work they hold.
            if (source is ICollection)
            {
                return ((ICollection)source).Count;
            }

            int count = 0;
            IEnumerator iterator = source.GetEnumerator();
            while (iterator.MoveNext())
            {
                count++;
            }
            return count;
        }

        /// <summary>
        /// Extension method for use in .NET 2.0
        /// </summary>
        [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Reviewed.")]
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            // The using block disposes the enumerator even when the action throws, and an
            // exception stops the loop at that item.
            using (var enumerator = source.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    action(enumerator.Current);
                }
            }
        }
    }
}
