/*
 * Opens a URL, given as a string, in a browser.
 */
namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IBrowserManager
    {
        void OpenUrl(string url);
    }
}
