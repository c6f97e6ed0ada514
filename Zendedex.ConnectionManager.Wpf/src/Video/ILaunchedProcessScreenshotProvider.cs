/*
 * Contract for producing one Bitmap from two lists of integer process identifiers.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Zendedex.ConnectionManager.Wpf.Video
{
    public interface ILaunchedProcessScreenshotProvider
    {
        Bitmap CreateScreenshot(List<int> processes, List<int> processesByCoordinates);
    }
}
