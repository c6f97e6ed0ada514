/*
 * Opens a URL by handing it to the operating system through a process start.
 */
using System.Diagnostics;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    sealed class BrowserManager : IBrowserManager
    {
        public BrowserManager() { }

        public void OpenUrl(string url)
        {
            // The URL is passed as the file name, so the shell picks the program that handles it.
            Process.Start(url);
        }
    }
}
