/*
 * Holds a reusable 96-dpi canvas in the output media format; BoxImage centers images onto it and
 * returns it, so each call overwrites the previous result.
 */
using System.Windows;

namespace Zendedex.ImageDifference
{
    public class BoxingContext
    {
        internal WriteableBitmapHandle Handle { get; set; }

        internal BoxingContext()
        {
        }

        public static BoxingContext Create(int width, int height, FormatConversion formats, BitmapInvoker invoker)
        {
            var context = new BoxingContext { Handle = ImageManipulation.CreateWriteableBitmap(invoker, width, height, 96.0, 96.0, formats, null) };
            return context;
        }
    }
}
