// Stand-in for AutoUpdaterDotNET.AutoUpdater (AutoUpdater.NET, the program's customised fork), which no registry serves.
// A plain stand-in with no network: Start reads the update description only from a local file (file:// or a path), in
// AutoUpdater.NET's XML form (<item><version/><url/><changelog/></item>), and compares its version with the running
// program's. Any other address gives no update information. DownloadUpdate runs a local installer only.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using MvvmCross.Logging;

namespace AutoUpdaterDotNET
{
    public enum Mode
    {
        Normal,
        Forced,
        ForcedDownload
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }

        public string DownloadURL { get; set; }

        public string ChangelogURL { get; set; }

        public Version CurrentVersion { get; set; }

        public Version InstalledVersion { get; set; }
    }

    public static class AutoUpdater
    {
        public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        public static Mode UpdateMode;

        public static IMvxLog MvxLog;

        public static System.Drawing.Size? UpdateFormSize;

        public static bool RunUpdateAsAdmin = true;

        public static string DownloadPath;

        /// <summary>
        /// Checks the update description at the address and raises CheckForUpdateEvent with the result,
        /// or with null when there is no readable description.
        /// </summary>
        public static void Start(string appCast)
        {
            UpdateInfoEventArgs args = null;
            try
            {
                args = ReadLocalAppCast(appCast);
            }
            catch (Exception ex)
            {
                MvxLog?.Error($"Update description at {appCast} could not be read: {ex.Message}");
            }

            CheckForUpdateEvent?.Invoke(args);
        }

        /// <summary>
        /// Starts the installer when it is a local file; there is no download. True when the installer was started.
        /// </summary>
        public static bool DownloadUpdate(UpdateInfoEventArgs args)
        {
            var installer = LocalPath(args?.DownloadURL);
            if (installer == null || !File.Exists(installer))
            {
                MvxLog?.Info($"Update {args?.DownloadURL} is not a local file; nothing is downloaded.");
                return false;
            }

            var startInfo = new ProcessStartInfo(installer) { UseShellExecute = true };
            if (RunUpdateAsAdmin)
            {
                startInfo.Verb = "runas";
            }

            Process.Start(startInfo);
            return true;
        }

        private static UpdateInfoEventArgs ReadLocalAppCast(string appCast)
        {
            var path = LocalPath(appCast);
            if (path == null || !File.Exists(path))
            {
                MvxLog?.Info($"Update description {appCast} is not a local file; no update check without network.");
                return null;
            }

            var document = new XmlDocument();
            document.Load(path);
            var item = document.SelectSingleNode("item");
            var version = item?.SelectSingleNode("version")?.InnerText;
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }

            var installed = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            var current = new Version(version.Trim());
            return new UpdateInfoEventArgs
            {
                CurrentVersion = current,
                InstalledVersion = installed,
                IsUpdateAvailable = current > installed,
                DownloadURL = item.SelectSingleNode("url")?.InnerText?.Trim(),
                ChangelogURL = item.SelectSingleNode("changelog")?.InnerText?.Trim()
            };
        }

        private static string LocalPath(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return null;
            }

            if (Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                return uri.IsFile ? uri.LocalPath : null;
            }

            return address;
        }
    }
}
