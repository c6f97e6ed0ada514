/*
 * Holds a segment of video bytes, the latest JPEG screenshot and its image differential.
 */
namespace Zendedex.ConnectionManager.SecretServer.Models
{
    public class VideoSegment
    {
        public byte[] Content { get; set; }
        public byte[] LatestScreenshotJpeg { get; set; }
        public int ImageDifferential { get; set; }
    }
}
