/*
 * Selects ascending or descending LINQ ordering from a flag, so callers sort without branching.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class ListOrderExtension
    {
        /// <summary>
        /// This applies only as a secondary key after an existing ordering.
        /// </summary>
        public static IOrderedEnumerable<T> ThenOrder<T, TKey>(this IOrderedEnumerable<T> source, Func<T, TKey> selector, bool ascending)
        {
            if (ascending)
            {
                return source.ThenBy(selector);
            }
            else
            {
                return source.ThenByDescending(selector);
            }
        }

        /// <summary>
        /// This starts a new ordering. Chain ThenOrder after it for further keys.
        /// </summary>
        public static IOrderedEnumerable<T> Order<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector, bool ascending)
        {
            if (ascending)
            {
                return source.OrderBy(selector);
            }
            else
            {
                return source.OrderByDescending(selector);
            }
        }
    }
}
