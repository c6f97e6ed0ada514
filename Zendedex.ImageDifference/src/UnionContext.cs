/*
 * Instances come only from Create, which sets the format conversion; Handle stays null until
 * internal code assigns it.
 */
namespace Zendedex.ImageDifference {
    public class UnionContext {
        internal WriteableBitmapHandle Handle { get; set; }
        internal FormatConversion Formats { get; set; }

        private UnionContext() { }

        public static UnionContext Create(FormatConversion formats) {
            return new UnionContext { Formats = formats };
        }
    }
}
