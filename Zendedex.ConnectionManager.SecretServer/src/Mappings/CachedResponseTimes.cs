using System;
using System.Collections.Concurrent;

namespace Mappings
{
    /// <summary>
    /// When each cached call (by key) was last answered.
    /// </summary>
    internal static class CachedResponseTimes
    {
        private static readonly ConcurrentDictionary<string, DateTime> entries = new ConcurrentDictionary<string, DateTime>();

        public static void AddCacheEntry(string key)
        {
            entries[key] = DateTime.Now;
        }
    }
}
