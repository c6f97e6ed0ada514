using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ImageDifference;

namespace Zendedex.ConnectionManager.Wpf.Video
{
    /// <summary>
    /// One per session (lifetime scope): keeps the previous frame and measures each new frame against
    /// it with the image-difference library (percentage of changed rows; 100 for the first frame or
    /// after a size change).
    /// </summary>
    public sealed class VideoSegmentProvider : IVideoSegmentProvider
    {
        private static readonly FormatConversion Formats = new FormatConversion
        {
            InputDrawingFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb,
            InputMediaFormat = PixelFormats.Bgra32,
            OutputDrawingFormat = System.Drawing.Imaging.PixelFormat.Format32bppArgb,
            OutputMediaFormat = PixelFormats.Bgra32
        };

        private readonly BitmapInvoker invoker = new BitmapInvoker();
        private WriteableBitmapHandle previousFrame;

        public VideoSegment CreateSegment(byte[] image)
        {
            using (var screenshot = new Bitmap(new MemoryStream(image)))
            using (var frame = screenshot.Clone(new Rectangle(0, 0, screenshot.Width, screenshot.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                var currentFrame = ImageManipulation.CreateWriteableBitmap(ImageManipulation.GetBitmapSource(invoker, frame, Formats));

                var difference = 100;
                if (previousFrame != null && previousFrame.Width == currentFrame.Width && previousFrame.Height == currentFrame.Height)
                {
                    difference = ImageManipulation.CalculateDifference(previousFrame, currentFrame);
                }

                previousFrame = currentFrame;

                return new VideoSegment
                {
                    Content = Encode(frame, ImageFormat.Png),
                    LatestScreenshotJpeg = Encode(frame, ImageFormat.Jpeg),
                    ImageDifferential = difference
                };
            }
        }

        private static byte[] Encode(Image image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return stream.ToArray();
            }
        }

        public void Dispose()
        {
            previousFrame = null;
            invoker.Dispose();
        }
    }
}
