/*
 * Carries one recording chunk: its bytes, file number, image differential and tick count.
 */
namespace Mappings
{
    internal class RecordingChunk
    {
        public int FileNumber { get; set; }
        public int ImageDifferential { get; set; }
        public long Ticks { get; set; }
        public byte[] Data { get; internal set; }
    }
}
