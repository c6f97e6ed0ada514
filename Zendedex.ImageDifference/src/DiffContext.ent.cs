/*
 * Holds one comparison's state. Create, the only way to build one, sets the formats and an empty
 * thread-safe string-to-flag map. The master handle stays null until ApplyHandle sets it.
 */
using System.Collections.Concurrent;

namespace Zendedex.ImageDifference
{
    public class DiffContext
    {
        internal WriteableBitmapHandle Handle { get; set; }
        internal FormatConversion Formats { get; set; }
        internal ConcurrentDictionary<string, bool> CachedRegions { get; set; }

        private DiffContext()
        {
        }

        public void ApplyHandle(WriteableBitmapHandle master)
        {
            Handle = master;
        }

        public static DiffContext Create(FormatConversion formats)
        {
            return new DiffContext
                {
                    CachedRegions = new ConcurrentDictionary<string, bool>(),
                    Formats = formats
                };
        }
    }
}
