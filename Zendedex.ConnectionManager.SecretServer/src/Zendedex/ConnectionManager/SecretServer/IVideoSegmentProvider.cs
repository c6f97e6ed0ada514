using System;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.SecretServer
{
    /// <summary>
    /// Turns a session's screenshots, one after another, into recording segments (the platform
    /// layer measures the images; one provider per launched session's scope).
    /// </summary>
    public interface IVideoSegmentProvider : IDisposable
    {
        /// <summary>
        /// The frame (an encoded image, as the session's view gives it) as a segment: its image and
        /// how much of it changed since the previous frame.
        /// </summary>
        VideoSegment CreateSegment(byte[] screenshot);
    }
}
