using System;
using System.Drawing;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Wpf.Video
{
    /// <summary>
    /// Turns a session's screenshots, one after another, into recording segments.
    /// </summary>
    public interface IVideoSegmentProvider : IDisposable
    {
        /// <summary>
        /// The frame as a segment: its image and how much of it changed since the previous frame.
        /// </summary>
        VideoSegment CreateSegment(Bitmap screenshot);
    }
}
