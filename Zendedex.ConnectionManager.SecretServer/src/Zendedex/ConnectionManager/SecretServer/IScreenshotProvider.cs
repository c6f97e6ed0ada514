/*
 * Produces a screenshot as an untyped object for callers such as SaveScreenshot.
 */
namespace Zendedex.ConnectionManager.SecretServer
{
    public interface IScreenshotProvider
    {
        object CreateScreenshot();
    }
}
