/*
 * Compares, merges, pads and rescales WPF bitmaps wrapped in handles that carry a BitmapInvoker;
 * calls on WPF objects go through that invoker, while the raw pixel loops read back buffers
 * directly. In the typical path, DifferenceUsingTransparency rewrites the secondary image so only
 * changed pixels stay opaque. UnionUsingTransparency then stamps those opaque pixels onto the
 * master and reports the changed share. BoxImage and ScaleImage bring images to a common size
 * first, because the pixel routines require equal width, height and format. The GDI+ conversions
 * copy raw bytes, so each format pair in FormatConversion must share one byte layout.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PngBitmapDecoder = System.Windows.Media.Imaging.PngBitmapDecoder;
using PngBitmapEncoder = System.Windows.Media.Imaging.PngBitmapEncoder;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Zendedex.ImageDifference
{
    public static class ImageManipulation
    {
        #region Memory

        /// <summary>
        /// C runtime memory routines, used on unmanaged back buffers to compare, copy and fill
        /// whole rows byte by byte.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
        private static extern int MemCmp(IntPtr b1, IntPtr b2, UIntPtr count);

        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MemCpy(IntPtr dest, IntPtr src, UIntPtr count);

        [DllImport("msvcrt.dll", EntryPoint = "memset", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr MemSet(IntPtr dest, int c, int byteCount);

        #endregion

        /// <summary>
        /// Loads an encoded image from a byte array into a BitmapImage and passes it to act; the
        /// memory stream is disposed as soon as act returns, so work on the image belongs inside
        /// act.
        /// </summary>
        static void WrapBitmapImage(byte[] data, Action<BitmapImage> act)
        {
            using (var ms = new MemoryStream(data))
            {
                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();
                act(bitmapImage);
            }
        }

        #region Header Methods


        /// <summary>
        /// Returning an invalid image will help indicate algorithm issue, as it should reflect the entire image, or
        /// none of it.
        /// </summary>
        public static WriteableBitmapHandle DifferenceUsingTransparency(WriteableBitmapHandle master,
                                                                        WriteableBitmapHandle secondary,
                                                                        FormatConversion formats)
        {
            // All six checks run before any lock is taken, so a failed precondition throws without
            // leaving either bitmap locked.
            ContractSlim.Assume(formats.OutputMediaFormat == PixelFormats.Bgra32,
                                "master.Width == difference.Width");
            ContractSlim.Assume(master.Format == PixelFormats.Bgra32,
                                "master.Width == difference.Width");
            ContractSlim.Assume(master.Width == secondary.Width,
                                "master.Width == difference.Width");
            ContractSlim.Assume(master.Height == secondary.Height,
                                "master.Height == difference.Height");
            ContractSlim.Assume(master.Format == formats.OutputMediaFormat,
                                "master.Format == formats.OutputMediaFormat");
            ContractSlim.Assume(master.Invoker == secondary.Invoker,
                                "master.Invoker == secondary.Invoker");

            // Both handles share one invoker, checked above, so every Lock, AddDirtyRect and
            // Unlock goes through the same instance; both back buffers stay locked while the loop
            // reads and writes them.
            var invoker = master.Invoker;
            invoker.Invoke(master, writeable => writeable.Lock());
            invoker.Invoke(secondary, writeable => writeable.Lock());

            // Derived from the stride rather than the format: a Bgra32 image 100 pixels wide with
            // a 400-byte stride gives 4. Despite its name, stride holds the total buffer size in
            // bytes, so the loop walks every pixel of every row in one pass.
            var bytesPerPixel = master.BackBufferStride / master.Width;
            var stride = master.BackBufferStride * master.Height;
            unsafe
            {
                var original = (byte*)(void*)master.BackBuffer;
                var difference = (byte*)(void*)secondary.BackBuffer;

                for (var i = 0; i < stride; i += bytesPerPixel)
                {
                    var differencePixel = (uint*) (difference + i);
                    // Reading a Bgra32 pixel as a little-endian uint puts alpha in the top byte,
                    // so masking with 0x00FFFFFF compares only red, green and blue. Example:
                    // master 0x80112233 and secondary 0x10112234 differ, so the secondary pixel
                    // becomes 0xFF112234; a secondary 0x10112233 would become 0, fully
                    // transparent.
                    var originalPixel = (*(uint*) (original + i)) & 0x00FFFFFF;
                    var diffPixel = *differencePixel & 0x00FFFFFF;
                    if (originalPixel != diffPixel)
                    {
                        //We have hit a change, we make this pixel opaque
                        *differencePixel = diffPixel | 0xFF000000;
                    }
                    else
                    {
                        //No change, transparent
                        *differencePixel = 0;
                    }
                }
            }

            // Secondary is marked dirty, since it is secondary's buffer that was rewritten.
            invoker.Invoke(secondary, writeable => writeable.AddDirtyRect(new Int32Rect(0, 0, secondary.Width, secondary.Height)));

            // Unlocking comes after the dirty rectangle is added, since a WriteableBitmap accepts
            // dirty rectangles only while locked.
            invoker.Invoke(master, writeable => writeable.Unlock());
            invoker.Invoke(secondary, writeable => writeable.Unlock());
            
            // The secondary handle is returned after being overwritten in place, so its original
            // pixels are lost; this output is the form UnionUsingTransparency reads as its
            // difference argument.
            return secondary;
        }

        /// <summary>
        /// <para>This variation of union will modify the master image to include differences only.</para>
        /// <para>This algorithm depends on the stamped image (secondary) to have transparency in all areas</para>
        /// that are identical to the "master" image.
        /// </summary>
        /// <param name="master"></param>
        /// <param name="difference"></param>
        /// <param name="formats"></param>
        /// <param name="diffPercentage"></param>
        /// <returns></returns>
        public static WriteableBitmapHandle UnionUsingTransparency(WriteableBitmapHandle master,
                                                                   WriteableBitmapHandle difference,
                                                                   FormatConversion formats,
                                                                   out int diffPercentage)
        {
            // The same checks as in DifferenceUsingTransparency, with difference in place of
            // secondary, also made before any lock.
            ContractSlim.Assume(master.Format == PixelFormats.Bgra32,
                                "master.Width == difference.Width");
            ContractSlim.Assume(formats.OutputMediaFormat == PixelFormats.Bgra32,
                                "master.Width == difference.Width");
            ContractSlim.Assume(master.Width == difference.Width,
                                "master.Width == difference.Width");
            ContractSlim.Assume(master.Height == difference.Height,
                                "master.Height == difference.Height");
            ContractSlim.Assume(master.Format == formats.OutputMediaFormat,
                                "master.Format == formats.OutputMediaFormat");
            ContractSlim.Assume(master.Invoker == difference.Invoker,
                                "master.Invoker == difference.Invoker");

            var invoker = master.Invoker;
            invoker.Invoke(master, writeable => writeable.Lock());
            invoker.Invoke(difference, writeable => writeable.Lock());

            // Computed as in DifferenceUsingTransparency, so both buffers are walked pixel by
            // pixel at matching byte offsets.
            var bytesPerPixel = master.BackBufferStride / master.Width;
            var stride = master.Height * master.BackBufferStride;

            unsafe
            {
                var original = (byte*)master.BackBuffer.ToPointer();
                var diff = (byte*)difference.BackBuffer.ToPointer();
                var changedPixels = 0;

                for (var i = 0; i < stride; i += bytesPerPixel)
                {
                    var differencePixel = (*(uint*)(diff + i));
                    // Only fully opaque difference pixels count as changes; any alpha below 0xFF,
                    // including the zeroed pixels DifferenceUsingTransparency writes, leaves the
                    // master pixel untouched. A matching pixel is copied whole, alpha included,
                    // over the master.
                    if ((differencePixel & 0xFF000000) == 0xFF000000)
                    {
                        *((int*)(original + i)) = (int)differencePixel;
                        changedPixels += 1;
                    }
                }
                // The share is truncated toward zero: a 200 by 100 image with 500 opaque pixels
                // gives 500 / 20000 = 2.5 percent, reported as 2.
                diffPercentage = (int)(((double)changedPixels / (master.Width * master.Height)) * 100);
            }
            invoker.Invoke(master, writeable => writeable.AddDirtyRect(new Int32Rect(0, 0, master.Width, master.Height)));

            invoker.Invoke(master, writeable => writeable.Unlock());
            invoker.Invoke(difference, writeable => writeable.Unlock());

            // The master is modified in place and returned; the difference image is only read.
            return master;
        }

        /// <summary>
        /// Get the bitmap representation
        /// </summary>
        /// <param name="handle">handle generated from <see cref="GetBitmapSource"/> </param>
        /// <param name="formats">drawing family specifications</param>
        /// <returns></returns>
        public static Bitmap GetBitmap(BitmapSourceHandle handle, FormatConversion formats)
        {
            // Pixels are copied byte for byte, so besides this check, OutputDrawingFormat must lay
            // out pixels the same way as OutputMediaFormat.
            ContractSlim.Assume(handle.Format == formats.OutputMediaFormat, "handle.Format == formats.OutputMediaFormat");

            var invoker = handle.Invoker;
            // The Bitmap is built through the invoker because its size is read from the
            // BitmapSource; the Invoke result comes back as an object and is cast.
            Bitmap bitmap = (Bitmap)invoker.Invoke(handle, source => new Bitmap(source.PixelWidth, source.PixelHeight, formats.OutputDrawingFormat));
            var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, formats.OutputDrawingFormat);

            // Int32Rect.Empty makes CopyPixels copy the whole source; the buffer size is the
            // locked data's height times stride, so the GDI+ stride decides the row layout written
            // at Scan0.
            invoker.Invoke(handle, source => source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride));

            // The bits are unlocked only after the copy, since Scan0 is valid only while they are
            // locked.
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// Performs the same raw copy as the handle overload, but on the calling thread without an
        /// invoker and with both formats passed directly; only the media format is checked against
        /// the source.
        /// </summary>
        public static Bitmap GetBitmap(BitmapSource source, System.Drawing.Imaging.PixelFormat bitmapFormat, PixelFormat mediaFormat)
        {
            ContractSlim.Assume(source.Format == mediaFormat, "source.Format == bitmapFormat");

            var bitmap = new Bitmap(source.PixelWidth, source.PixelHeight, bitmapFormat);
            var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmapFormat);

            source.CopyPixels(Int32Rect.Empty, data.Scan0, data.Height * data.Stride, data.Stride);
            bitmap.UnlockBits(data);

            return bitmap;
        }

        public static BitmapSourceHandle GetBitmapSource(BitmapInvoker invoker, Bitmap bitmap, FormatConversion formats)
        {
            // The bytes are read as InputMediaFormat, so besides this check, InputMediaFormat must
            // describe the same layout as InputDrawingFormat.
            ContractSlim.Assume(formats.InputDrawingFormat == bitmap.PixelFormat, "formats.InputDrawingType == bitmap.PixelFormat");

            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, bitmap.PixelFormat);
            // BitmapSource.Create reads from Scan0 while the bits are locked and takes its DPI
            // from the bitmap's GDI+ resolution; the bits are unlocked only once the source
            // exists.
            var source = (BitmapSourceHandle)invoker.Invoke(() => BitmapSource.Create(bitmapData.Width, bitmapData.Height,
                                                                  bitmap.HorizontalResolution,
                                                                  bitmap.VerticalResolution,
                                                                  formats.InputMediaFormat,
                                                                  null,
                                                                  bitmapData.Scan0,
                                                                  bitmapData.Stride*bitmapData.Height,
                                                                  bitmapData.Stride).ToHandle(invoker));

            bitmap.UnlockBits(bitmapData);

            return source;
        }

        public static WriteableBitmapHandle BoxImage(BoxingContext context, WriteableBitmapHandle toBox)
        {
            // Only the formats are checked here; each row is written at a centered offset into the
            // canvas, so toBox must be no larger than the context canvas in either dimension.
            ContractSlim.Assume(toBox.Format == context.Handle.Format, "toBox.Format == context.Handle.Format");

            var invoker = toBox.Invoker;

            // When the sizes match, toBox itself is returned rather than the context canvas, so
            // the caller may get either handle back.
            if (context.Handle.Width == toBox.Width && context.Handle.Height == toBox.Height)
            {
                //if the box matches exactly, do nothing
                return toBox;
            }

            // The offsets center the image using integer halves: a 200 by 100 canvas and a 150 by
            // 60 image give 100 - 75 = 25 and 50 - 30 = 20. A 101-wide canvas with a 50-wide image
            // gives 50 - 25 = 25, leaving 26 pixels on the right.
            var horzOffset = (context.Handle.Width / 2) - (toBox.Width / 2);
            var vertOffset = (context.Handle.Height / 2) - (toBox.Height / 2);
            // bpp comes from toBox's stride; the canvas shares its format, as checked above, so
            // the same value offsets both buffers.
            var bpp = toBox.BackBufferStride / toBox.Width;

            var reverseStride = toBox.Height * toBox.BackBufferStride;

            invoker.Invoke(context.Handle, writeable => writeable.Lock());
            invoker.Invoke(toBox, writeable => writeable.Lock());

            var originalAddress = toBox.BackBuffer;

            var originalStride = toBox.BackBufferStride;
            var newStride = context.Handle.BackBufferStride;

            // The whole canvas is zeroed before copying, so areas outside the image are all-zero
            // bytes, fully transparent in Bgra32, and nothing from a previous boxing survives.
            MemSet(context.Handle.BackBuffer, 0, (context.Handle.Height * context.Handle.BackBufferStride));

            for (var row = 0; row < toBox.Height; row++)
            {
                // Each row is copied separately because the source and canvas strides differ; only
                // Width * bpp bytes per row are copied, not the full source stride.
                var original = originalAddress + ((row) * originalStride);
                var toInsert = context.Handle.BackBuffer + ((vertOffset + row) * newStride) + (horzOffset * bpp);
                var toCopy = (UIntPtr)(toBox.Width * bpp);

                MemCpy(toInsert, original, toCopy);
            }

            invoker.Invoke(context.Handle, writeable => writeable.AddDirtyRect(new Int32Rect(0, 0, writeable.PixelWidth, writeable.PixelHeight)));

            invoker.Invoke(context.Handle, writeable => writeable.Unlock());
            invoker.Invoke(toBox, writeable => writeable.Unlock());
            
            // The returned handle is the context's own canvas, so a later BoxImage with the same
            // context overwrites it.
            return context.Handle;
        }

        public static WriteableBitmapHandle BoxImage(WriteableBitmapHandle imageToBox, int width, int height, FormatConversion formats)
        {
            // A new 96-dpi canvas in the output media format is made on every call, so results
            // from this overload never share a buffer.
            var context = BoxingContext.Create(width, height, formats, imageToBox.Invoker);
            return BoxImage(context, imageToBox);
        }

        /// <summary>
        /// Modify the original's resolution without modifying the original coordinates.
        /// </summary>
        /// <param name="imageToScale"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="formats"></param>
        /// <returns></returns>
        public static WriteableBitmapHandle ScaleImage(WriteableBitmapHandle imageToScale, int width, int height, FormatConversion formats)
        {
            // A matching size returns the same handle, not a copy.
            if (imageToScale.Width == width
                && imageToScale.Height == height)
            {
                return imageToScale;
            }

            // A target smaller by less than 2 pixels in each dimension is handled by cropping
            // instead of resampling; this only fits when the target is no larger than the image.
            if (imageToScale.Width >= width && imageToScale.Width - width < 2
                && imageToScale.Height >= height && imageToScale.Height - height < 2)
            {
                // This branch keeps the top-left part and drops at most one trailing column and
                // one trailing row; unlike the resampling path, it applies no format conversion.
                var cropped = CreateCroppedBitmapSource(imageToScale, new Int32Rect(0, 0, width, height));

                return CreateWriteableBitmap(cropped);
            }

            // One ratio is used for both axes, the smaller one, so the aspect ratio is kept and
            // the result fits inside the target but can be smaller in one dimension. Scaling 400
            // by 300 to 200 by 200 gives ratios 0.5 and 0.667, so 0.5 is used and the result is
            // 200 by 150. Ratios above 1 enlarge.
            var widthRatio = (width * 1.0)/imageToScale.Width;
            var heightRatio = (height * 1.0) / imageToScale.Height;

            var resolution = Math.Min(widthRatio, heightRatio);

            var transformed = CreateTransformedBitmapSource(imageToScale, resolution);
            // The scaled image is converted to OutputMediaFormat before being made writeable, so
            // the result has the format the pixel routines check for.
            var format = CreateFormatConvertedBitmap(transformed, formats);

            var writeable = CreateWriteableBitmap(format);

            return writeable;
        }

        /// <summary>
        /// Returns the percentage of rows that differ between both images.
        /// </summary>
        public static int CalculateDifference(WriteableBitmapHandle a, WriteableBitmapHandle b)
        {
            // Equal strides are required because one stride value steps through both buffers.
            ContractSlim.Assume(a.Width == b.Width, "a.Width == b.Width");
            ContractSlim.Assume(a.Height == b.Height, "a.Height == b.Height");
            ContractSlim.Assume(a.Format == b.Format, "a.Format == b.Format");
            ContractSlim.Assume(a.BackBufferStride == b.BackBufferStride, "a.BackBufferStride == b.BackBufferStride");

            var sum = 0;
            var height = a.Height;
            var backBufferStride = a.BackBufferStride;

            for (var row = 0; row < height; row++)
            {
                var base1 = (((IntPtr) a.BackBuffer) + (row * backBufferStride));
                var base2 = (((IntPtr) b.BackBuffer) + (row * backBufferStride));
                // Each row is compared as one block of backBufferStride bytes, so any bytes past
                // the last pixel in a row are compared too, and a single differing byte marks the
                // whole row.
                var result = MemCmp(base1, base2, new UIntPtr((uint)backBufferStride));
                if (result != 0)
                    sum += 1; //each row that contains changes
            }
            // Returns a truncated percentage of differing rows: 3 of 100 rows gives 3, while 1 of
            // 150 gives 0.67, truncated to 0.
            return (int) ((sum/(height*1.0))*100);
        }

        #endregion

        #region BitmapSources methods

        public static BitmapSourceHandle CreateBitmapSourceFromStream(Stream stream, BitmapInvoker invoker)
        {
            // The stream is neither closed nor rewound here, so the caller keeps ownership of it
            // and of its position.
            return (BitmapSourceHandle)invoker.Invoke(() =>
                                      {
                                          var bitmap = new BitmapImage();
                                          bitmap.BeginInit();
                                          bitmap.StreamSource = stream;
                                          bitmap.EndInit();

                                          return bitmap.ToHandle(invoker);
                                      });
        }

        /// <summary>
        /// Convert the colors of the image into something more usable. This causes undesired effects to be removed (for non-standard colors).
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static BitmapSourceHandle CreateFormatConvertedBitmap(BitmapSourceHandle source, FormatConversion formats, BitmapPalette palette = null, double alphaThreshold = 1.0)
        {
            // Converts into OutputMediaFormat; by default no palette is given and the alpha
            // threshold is 1.0. The new handle shares the source's invoker.
            return (BitmapSourceHandle)source.Invoker.Invoke(source, bitmapSource => new FormatConvertedBitmap(bitmapSource, formats.OutputMediaFormat, palette, alphaThreshold).ToHandle(source.Invoker));
        }

        public static BitmapSourceHandle CreateCroppedBitmapSource(BitmapSourceHandle source, Int32Rect dimensions)
        {
            // dimensions is a rectangle in source pixels; ScaleImage passes one anchored at the
            // top-left corner.
            return (BitmapSourceHandle)source.Invoker.Invoke(source, bitmapSource => new CroppedBitmap(source.BitmapSource, dimensions).ToHandle(source.Invoker));
        }

        public static BitmapSourceHandle CreateTransformedBitmapSource(BitmapSourceHandle source, double ration)
        {
            return (BitmapSourceHandle)source.Invoker.Invoke(source, bitmapSource =>
                                                 {
                                                     // The same ratio on both axes scales the image
                                                     // uniformly; for example, 0.5 halves each dimension.
                                                     var transform = new ScaleTransform(ration, ration);
                                                     return new TransformedBitmap(source.BitmapSource, transform).ToHandle(source.Invoker);
                                                 });
        }

        #endregion

        #region Writeable methods

        public static WriteableBitmapHandle CreateWriteableBitmap(BitmapSourceHandle source)
        {
            // Copies the source into a new WriteableBitmap, whose back buffer the pixel routines
            // then read and write.
            return (WriteableBitmapHandle)source.Invoker.Invoke(source, bitmapSource => new WriteableBitmap(bitmapSource).ToHandle(source.Invoker));
        }

        public static WriteableBitmapHandle CreateWriteableBitmap(BitmapInvoker invoker, int width, int height, double dpiX, double dpiY, FormatConversion formats, BitmapPalette palette)
        {
            // Creates a blank bitmap in OutputMediaFormat, whatever InputMediaFormat is;
            // BoxingContext calls this with 96 dpi on both axes.
            return (WriteableBitmapHandle)invoker.Invoke(() => new WriteableBitmap(width, height, dpiX, dpiY, formats.OutputMediaFormat, palette).ToHandle(invoker));
        }

        #endregion


    }
}
