/*
 * Wraps a WriteableBitmap for the invoker, passing it to the base handle and capturing its
 * back-buffer pointer and stride once at construction.
 */
using System.Windows.Media.Imaging;

namespace Zendedex.ImageDifference {
    public class WriteableBitmapHandle : BitmapSourceHandle {
        public WriteableBitmapHandle(WriteableBitmap writeable, BitmapInvoker invoker) : base(writeable, invoker) {
            WriteableBitmap = writeable;
            BackBuffer = writeable.BackBuffer;
            BackBufferStride = writeable.BackBufferStride;
        }

        internal WriteableBitmap WriteableBitmap { get; private set; }
        internal System.IntPtr BackBuffer { get; set; }
        internal int BackBufferStride { get; set; }
    }
}
