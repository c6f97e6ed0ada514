/*
 * Controls screenshot capture: start, save one image from a given provider, then stop.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer;

namespace Mappings
{
    internal interface ISecretScreenshotAdapter
    {
        Task StartCapture();
        Task SaveScreenshot(IScreenshotProvider screenshotProvider);
        Task StopCapture();
    }
}
