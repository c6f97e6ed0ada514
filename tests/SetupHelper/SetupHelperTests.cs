/*
 * Drives the setup helper executable end to end under Mono in three modes (install, no argument,
 * and clean) and checks the registry keys and folders it leaves behind. xUnit builds a new
 * instance for each test, so the constructor clears every key the tests touch and copies the
 * helper, its registry library and regedit.exe into a fresh temp folder, and Dispose clears the
 * keys again and deletes that folder and the shared data folder. Each test seeds registry values
 * and files, runs the helper through RunHelper, then checks the results with Get and Exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace Zendedex.ConnectionManager.Tests.SetupHelper
{
    /// <summary>
    /// Runs the setup helper (001) as a user does, "mono Zendedex.ConnectionManager.WixRemoveRegistry.exe [mode]"
    /// from its folder (where the regedit stand-in lies), and reads Mono's registry and the file system after.
    /// </summary>
    public class SetupHelperTests : IDisposable
    {
        /// <summary>
        /// The machine-wide launcher key. Its open command is the value that the helper switches
        /// between the other launcher and the protocol handler.
        /// </summary>
        private const string Launcher = @"SOFTWARE\Classes\sslauncher";
        private const string LauncherCommand = Launcher + @"\shell\open\command";
        private const string CMKey = @"SOFTWARE\Zendedex Software Ltd\Zendedex Connection Manager";
        private const string UserLauncher = @"Software\Classes\sslauncher";
        /// <summary>
        /// A classes hive of another user under HKEY_USERS. Uninstall must remove the launcher key
        /// there too, not only under the current user.
        /// </summary>
        private const string OtherUserClasses = "S-1-5-21-4242-setuptest_Classes";
        private const string Products = @"Software\Microsoft\Installer\Products\";
        private const string Settings = @"Software\Zendedex\Zendedex Connection Manager";
        private const string Components = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\";
        /// <summary>
        /// Product and component key names used only by these tests; ClearRegistry deletes exactly
        /// these names so that a neighbouring real entry is not touched.
        /// </summary>
        private const string CMProduct = "AAA0000000000000000000000SETUPTEST";
        private const string OtherProduct = "BBB0000000000000000000000SETUPTEST";
        private const string CMComponent = "CCC0000000000000000000000SETUPTEST";
        private const string LphCommand = "\"C:\\Program Files\\Zendedex Software Ltd\\Secret Server Protocol Handler\\RDPWin.Bootstrapper.exe\" \"%1\"";

        /// <summary>
        /// Unique per test instance, so copied binaries and backup files never collide between
        /// tests.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "setuphelper-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Lies inside dir, so deleting dir recursively also removes it. Tests store it under CMKey
        /// "Path", and install writes backup.reg into it.
        /// </summary>
        private string InstallPath => Path.Combine(dir, "Connection Manager");
        /// <summary>
        /// Under CommonApplicationData, which is outside dir, so Dispose has to delete it
        /// separately.
        /// </summary>
        private readonly string sharedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zendedex\\Connection Manager");

        public SetupHelperTests()
        {
            // Clearing first removes keys a crashed earlier run left behind, since the registry
            // outlives the temp folder.
            ClearRegistry();
            Directory.CreateDirectory(InstallPath);
            var output = AppDomain.CurrentDomain.BaseDirectory;
            // The helper is started from dir by relative name, so all three files must sit there;
            // File.Copy cannot clash because dir is new.
            foreach (var file in new[] { "Zendedex.ConnectionManager.WixRemoveRegistry.exe", "Zendedex.ConnectionManager.Win.RegUtils.dll", "regedit.exe" })
                File.Copy(Path.Combine(output, file), Path.Combine(dir, file));
        }

        public void Dispose()
        {
            ClearRegistry();
            Directory.Delete(dir, true);
            // Uninstall should already have removed it; this covers a run that failed first.
            if (Directory.Exists(sharedFolder))
                Directory.Delete(sharedFolder, true);
        }

        [Fact]
        public void Install_BacksUpTheOtherLauncherAndRegistersTheProtocolHandlerBesideTheHelper()
        {
            // Makes the helper see the other launcher as installed, which is what makes install
            // back up the existing command.
            MarkOtherLauncherInstalled();
            Set(Registry.LocalMachine, LauncherCommand, "", LphCommand);
            Set(Registry.LocalMachine, CMKey, "Path", InstallPath);

            RunHelper("install");

            // Install must turn the key into a URL protocol: a display name, an empty "URL
            // Protocol" value, and a command pointing at the protocol handler in the helper's own
            // folder (dir), not InstallPath.
            Assert.Equal("URL:Secret Server Launcher Protocol", Get(Registry.LocalMachine, Launcher, ""));
            Assert.Equal("", Get(Registry.LocalMachine, Launcher, "URL Protocol"));
            Assert.Equal("\"" + dir + "\\Zendedex.ConnectionManager.Win.ProtocolHandler.exe\" \"%1\"", Get(Registry.LocalMachine, LauncherCommand, ""));
            // The old command survives only in backup.reg inside InstallPath.
            Assert.Contains("RDPWin.Bootstrapper.exe", File.ReadAllText(Path.Combine(InstallPath, "backup.reg")));
        }

        [Fact]
        public void Uninstall_DeletesSharedFolderClearsLauncherKeysAndRestoresTheOtherLauncher()
        {
            MarkOtherLauncherInstalled();
            Set(Registry.LocalMachine, LauncherCommand, "", "\"" + dir + "\\Zendedex.ConnectionManager.Win.ProtocolHandler.exe\" \"%1\"");
            Set(Registry.LocalMachine, CMKey, "Path", InstallPath);
            // Written as UTF-16 like a regedit export, with backslashes doubled and quotes escaped
            // for .reg syntax, so C:\Program becomes C:\\Program and " becomes \".
            File.WriteAllText(Path.Combine(InstallPath, "backup.reg"), "Windows Registry Editor Version 5.00\r\n\r\n[HKEY_LOCAL_MACHINE\\" + LauncherCommand + "]\r\n@=\"" + LphCommand.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"\r\n", Encoding.Unicode);
            // The value "x" only makes the key exist; uninstall must delete the whole sslauncher
            // subtree in both hives.
            Set(Registry.CurrentUser, UserLauncher + @"\shell\open\command", "", "x");
            Set(Registry.Users, OtherUserClasses + @"\sslauncher\shell\open\command", "", "x");
            Directory.CreateDirectory(sharedFolder);
            File.WriteAllText(Path.Combine(sharedFolder, "settings.json"), "{}");

            // With no argument the helper runs its uninstall path.
            RunHelper();

            Assert.False(Directory.Exists(sharedFolder));
            Assert.False(Exists(Registry.CurrentUser, UserLauncher));
            // Restored from backup.reg rather than deleted, because the other launcher is marked
            // installed.
            Assert.Equal(LphCommand, Get(Registry.LocalMachine, LauncherCommand, ""));
            Assert.False(Exists(Registry.Users, OtherUserClasses + @"\sslauncher"));
        }

        [Fact]
        public void Clean_RemovesOnlyTheProgramsInstallerEntriesAndSettings()
        {
            // Clean must pick entries by content: this product by its ProductName, the component
            // by a value whose path lies under the program's folder, while the other product
            // remains.
            Set(Registry.CurrentUser, Products + CMProduct, "ProductName", "Zendedex Connection Manager");
            Set(Registry.CurrentUser, Products + OtherProduct, "ProductName", "Other Product");
            Set(Registry.CurrentUser, Settings, "Theme", "Dark");
            Set(Registry.LocalMachine, Components + CMComponent, "01", @"C:\Program Files\Zendedex\Zendedex Connection Manager\Zendedex.ConnectionManager.Wpf.exe");

            RunHelper("clean");

            Assert.False(Exists(Registry.CurrentUser, Products + CMProduct));
            Assert.True(Exists(Registry.CurrentUser, Products + OtherProduct));
            Assert.False(Exists(Registry.CurrentUser, Settings));
            Assert.False(Exists(Registry.LocalMachine, Components + CMComponent));
        }

        private void RunHelper(params string[] args)
        {
            // Arguments are joined with spaces and not quoted, and "mono" is resolved from PATH.
            var start = new ProcessStartInfo("mono", "Zendedex.ConnectionManager.WixRemoveRegistry.exe " + string.Join(" ", args))
            {
                WorkingDirectory = dir,
                UseShellExecute = false
            };
            using var process = Process.Start(start);
            // WaitForExit returns false after 60 s, failing the test instead of hanging it; a
            // nonzero exit code fails it too.
            Assert.True(process.WaitForExit(60000));
            Assert.Equal(0, process.ExitCode);
        }

        /// <summary>
        /// IsLPHInstalled looks for the launcher under Program Files; Mono gives an empty Program Files folder,
        /// so the code's path names a file in the helper's working folder.
        /// </summary>
        private void MarkOtherLauncherInstalled() =>
            File.WriteAllText(Path.Combine(dir, Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                @"\Zendedex Software Ltd\Secret Server Protocol Handler\RDPWin.Bootstrapper.exe"), "");

        /// <summary>
        /// The false argument makes DeleteSubKeyTree ignore keys that do not exist, so this runs
        /// safely on a clean registry.
        /// </summary>
        private static void ClearRegistry()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Launcher, false);
            Registry.LocalMachine.DeleteSubKeyTree(CMKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(Components + CMComponent, false);
            Registry.CurrentUser.DeleteSubKeyTree(UserLauncher, false);
            Registry.CurrentUser.DeleteSubKeyTree(Products + CMProduct, false);
            Registry.CurrentUser.DeleteSubKeyTree(Products + OtherProduct, false);
            Registry.CurrentUser.DeleteSubKeyTree(Settings, false);
            Registry.Users.DeleteSubKeyTree(OtherUserClasses, false);
        }

        /// <summary>
        /// CreateSubKey opens or creates every key along the path, so seeding needs no parent keys
        /// first.
        /// </summary>
        private static void Set(RegistryKey root, string path, string name, string value)
        {
            using var key = root.CreateSubKey(path);
            key.SetValue(name, value);
        }

        /// <summary>
        /// Returns null when either the key or the value is missing, which lets assertions tell
        /// absence from an empty string.
        /// </summary>
        private static object Get(RegistryKey root, string path, string name)
        {
            using var key = root.OpenSubKey(path);
            return key?.GetValue(name);
        }

        private static bool Exists(RegistryKey root, string path)
        {
            using var key = root.OpenSubKey(path);
            return key != null;
        }
    }
}
