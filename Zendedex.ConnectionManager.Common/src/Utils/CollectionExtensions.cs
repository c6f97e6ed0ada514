/*
 * Adds an extension that treats a null sequence the same as one with no elements.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return null == enumerable || !enumerable.Any();
        }
    }
}
