using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Zendedex.ConnectionManager.Win.RegUtils;

namespace Zendedex.ConnectionManager.WixRemoveRegistry
{
    /// <summary>
    /// Setup helper run with no argument (uninstall), an argument containing "install", or one
    /// containing "clean".
    /// </summary>
    internal class Program
    {
        private static readonly string backupFile = "backup.reg";
        private const string SharedAppDataFolderPath = "Zendedex\\Connection Manager";

        private static void Main(string[] args)
        {
            // Any argument that matches neither "install" nor "clean" does nothing. "uninstall"
            // also contains "install", so it runs Install.
            if (args.Count() == 0)
            {
                Uninstall();
            }
            else if (args[0].ToLowerInvariant().Contains("install"))
            {
                Install();
            }
            else if (args[0].ToLowerInvariant().Contains("clean"))
            {
                Clean();
            }
        }

        private static void Install()
        {
            var isLPHInstalled = RegUtils.IsLPHInstalled();
            // Read before the handler is replaced below, though this value is never used
            // afterwards.
            var curentTcmhReg = RegUtils.IsLPHActiveHandler();

            //Correct handler key if needed
            var correctReg = "\"" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Zendedex.ConnectionManager.Win.ProtocolHandler.exe" + "\"" + " \"%1\"";
            // The backup must be written before SetActiveHandlerForAllUsers overwrites the
            // handler, or the prior handler could not be restored on uninstall.
            if (isLPHInstalled)
            {
                RegUtils.SaveRegBackUp("HKEY_LOCAL_MACHINE\\SOFTWARE\\Classes\\sslauncher", Path.Combine(RegUtils.GetCMInstallPath(), backupFile));
            }
            RegUtils.SetActiveHandlerForAllUsers(correctReg);
        }

        private static void Uninstall()
        {
            try
            {
                DeleteSharedFolder();
                // If cm version the active handler - clear current user key if needed.
                if (RegUtils.IsLPHActiveHandler())
                {
                    RegUtils.ClearCurentUserRegistryIfSetted();
                }

                // If LPH installed as active but CM not installed - clear current user key and restore old LPH handler
                else if (RegUtils.IsLPHInstalled())
                {
                    RegUtils.ClearCurentUserRegistryIfSetted();
                    RegUtils.ClearPHRegKey();
                    // The backup is read from the CM install path, where Install writes it.
                    var backUpFilePath = Path.Combine(RegUtils.GetCMInstallPath(), backupFile);
                    RegUtils.ImportRegFromBackUp(backUpFilePath);
                }
                else
                {
                    // Clear all keys                                                       
                    RegUtils.ClearCurentUserRegistryIfSetted();
                    RegUtils.ClearPHRegKey();
                }

                //Cleaning up the 'Launcher'-keys that CM may have created
                RegUtils.ClearAllUsersLauncherKeys();

            }
            catch (Exception)
            {
                //If somthing unexpected happen - doing nothing(safe reasons)
            }
        }

        /// <summary>
        /// Errors here are swallowed, so a locked or denied folder never stops the registry cleanup
        /// that follows.
        /// </summary>
        private static void DeleteSharedFolder()
        {
            try
            {
                var sharedPathFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), SharedAppDataFolderPath);
                if (Directory.Exists(sharedPathFolder))
                {
                    // Recursive delete removes the whole shared data tree for all users.
                    Directory.Delete(sharedPathFolder, true);
                }
            }
            catch (Exception)
            {
                //If somthing unexpected happen - doing nothing(safe reasons)
            }
        }

        private static void Clean()
        {
            RegUtils.ClearCMInstallerReg();
        }
    }
}
