using ProtoBuf;

namespace Zendedex.ImageDifference
{
    /// <summary>
    /// Field numbers are the wire identity; changing or reusing them breaks previously serialized
    /// data.
    /// </summary>
    [ProtoContract]
    public class Region
    {
        /// <summary>
        /// Left most position, worldview, regions are always rectangles.
        /// </summary>
        [ProtoMember(1)]
        public int X { get; set; }

        /// <summary>
        /// Top most position, worldview, regions are always rectangles.
        /// </summary>
        [ProtoMember(2)]
        public int Y { get; set; }

        /// <summary>
        /// Width of the rectangle.
        /// </summary>
        [ProtoMember(3)]
        public int Width { get; set; }

        /// <summary>
        /// Height of the rectangle.
        /// </summary>
        [ProtoMember(4)]
        public int Height { get; set; }

        /// <summary>
        /// Has this region changed since the last time it was checked.
        /// </summary>
        [ProtoMember(5)]
        public bool Changed { get; set; }

        /// <summary>
        /// Dynamic content, Contains the image region representing this region.
        /// </summary>
        [ProtoMember(6)]
        public byte[] PngData { get; set; }

        /// <summary>
        /// Dynamic content. This key is used to look up image data as a result of: recognized dynamic regions.
        ///
        /// e.g. months of the year, though they may not be the same width, 
        /// once we recognize the image, we can reuse the initial perfect hash as the regions key.
        ///
        /// Use this key to lookup imageData in the cache instead of recalculating imageData again and again.
        /// </summary>
        [ProtoMember(7)]
        public string CacheKey { get; set; }
    }
}
