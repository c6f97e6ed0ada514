/*
 * Static helpers that read, write and delete the registration of the "sslauncher" URL protocol in
 * the Windows registry, and that back up and restore registry keys by running regedit. The handler
 * checks read the default value of the machine-wide shell\open\command key and test which
 * executable name it contains. The setters write the protocol key and its command under HKLM or
 * HKCU. GetActivePH reads the per-user command first and falls back to the machine one, which is
 * why SetActiveHandlerForCurrentUser clears the per-user tree before deciding whether to write.
 * Install lookups scan Windows Installer component records, and the cleanup methods delete
 * per-user and installer entries whose values mention the product.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace Zendedex.ConnectionManager.Win.RegUtils
{
    /// <summary>
    /// Holds no state; every member is static and opens and releases its own registry keys per
    /// call.
    /// </summary>
    public class RegUtils
    {
        /// <summary>
        /// Exports RegKey and its subtree to the .reg file at SavePath with "regedit /e". Any
        /// quotes already in either argument are removed and a single pair is added around it, so a
        /// path with spaces stays one argument. For example, C:\my backup.reg becomes "C:\my
        /// backup.reg". A null argument becomes an empty quoted string.
        /// </summary>
        public static void SaveRegBackUp(string RegKey,string SavePath)
        {
            var savePath = "\"" + SavePath?.Replace("\"", string.Empty) + "\"";
            var regKey = "\"" + RegKey?.Replace("\"", string.Empty) + "\"";

            // Reg key Example:
            // regKey = "\"HKEY_LOCAL_MACHINE\\SOFTWARE\\SecretServerX.Net.X\\\""
            using var regProcess = new Process();
            regProcess.StartInfo.FileName = "regedit.exe";
            regProcess.StartInfo.UseShellExecute = false;
            // Process.Start can return null, hence the null-conditional wait. Waiting means the
            // export file is complete before the method returns, so a caller can read or copy it
            // at once.
            using var p2 = System.Diagnostics.Process.Start("regedit.exe", "/e " + savePath + " " + regKey);
            p2?.WaitForExit();
        }

        /// <summary>
        /// Imports a .reg file silently with "regedit /S" and blocks until regedit exits. When the
        /// file does not exist, including a null path for which File.Exists is false, nothing runs
        /// and no error is raised. The exit code is not read, so a failed import is not reported.
        /// </summary>
        public static void ImportRegFromBackUp(string importFile)
        {

            using var regProcess = new Process();
            if (File.Exists(importFile))
            {
                regProcess.StartInfo.FileName = "regedit.exe";
                regProcess.StartInfo.UseShellExecute = false;
                // Quotes are stripped and re-added as in the export, so the file path reaches
                // regedit as one argument.
                using var p2 = System.Diagnostics.Process.Start("regedit.exe", "/S \"" + importFile.Replace("\"", string.Empty) + "\"");
                p2?.WaitForExit();
            }
        }

        /// <summary>
        /// Checks only for the bootstrapper file in a fixed folder under Program Files; the
        /// registry is not consulted. In a 32-bit process on 64-bit Windows this special folder
        /// resolves to the x86 Program Files folder.
        /// </summary>
        public static bool IsLPHInstalled()
        {
            var file = "RDPWin.Bootstrapper.exe";

            if (File.Exists(Environment
                .GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                $@"\Zendedex Software Ltd\Secret Server Protocol Handler\{file}"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the default value of the machine-wide sslauncher open command and returns true
        /// when it contains the bootstrapper file name. A missing key gives false. A missing
        /// default value makes ToString fail on null, and that, like any access error, is caught
        /// and turned into false. A per-user override in HKCU is not examined.
        /// </summary>
        public static bool IsLPHActiveHandler()
        {
            var isLPHHandler = false;
            try
            {
                // get the registry key for what is now being used as the default for ssshortcut
                var ssSlauncherShellOpenCommandSubKey = @"SOFTWARE\Classes\sslauncher\shell\open\command";
                using (var currentUsershellOpenCommandkey = Registry.LocalMachine.OpenSubKey(ssSlauncherShellOpenCommandSubKey, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (currentUsershellOpenCommandkey != null)
                    {
                        var activeProtoclHandler = currentUsershellOpenCommandkey.GetValue("");
                        // string.Contains is an ordinal, case-sensitive match, so the file name
                        // must appear with exactly this casing.
                        if (activeProtoclHandler.ToString().Contains("RDPWin.Bootstrapper.exe"))
                            isLPHHandler = true;
                        currentUsershellOpenCommandkey.Close();
                    }
                }

                return isLPHHandler;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same lookup as IsLPHActiveHandler but matches "ProtocolHandler.exe". The two checks are
        /// independent, so both return false when the command names some other program.
        /// </summary>
        public static bool IsCMActiveHandler()
        {
            var isCMhandler = false;
            try
            {
                // get the registry key for what is now being used as the default for ssshortcut
                var ssSlauncherShellOpenCommandSubKey = @"SOFTWARE\Classes\sslauncher\shell\open\command";
                using (var currentUsershellOpenCommandkey = Registry.LocalMachine.OpenSubKey(ssSlauncherShellOpenCommandSubKey, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    if (currentUsershellOpenCommandkey != null)
                    {
                        var activeProtoclHandler = currentUsershellOpenCommandkey.GetValue("");
                        if (activeProtoclHandler.ToString().Contains("ProtocolHandler.exe"))
                            isCMhandler = true;
                        currentUsershellOpenCommandkey.Close();
                    }
                }

                return isCMhandler;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Registers sslauncher as a URL protocol under HKLM\SOFTWARE\Classes and stores path
        /// unchanged as the open command. The path must therefore already be the complete command
        /// line, including any quoting or arguments. Writing to HKLM needs administrative rights;
        /// without them CreateSubKey throws and the catch returns false.
        /// </summary>
        public static bool SetActiveHandlerForAllUsers(string path)
        {
            var success = false;
            var command = path;
            try
            {
                // get the regisry key for ssshortcut
                 var ssshortcutSubKey = @"SOFTWARE\Classes\sslauncher";
                
                using (var createdSubkey = Registry.LocalMachine.CreateSubKey(ssshortcutSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    // set the value & default of ssshortcut key in registry
                    createdSubkey?.SetValue("", "URL:Secret Server Launcher Protocol", RegistryValueKind.String);
                    // The empty "URL Protocol" value marks the class key as a URL scheme, and the
                    // default value is its display name.
                    createdSubkey?.SetValue("URL Protocol", "", RegistryValueKind.String);

                }

                 ssshortcutSubKey = @"SOFTWARE\Classes\sslauncher\shell\open\command";

                using (var createdSubkey =
                    Registry.LocalMachine.CreateSubKey(ssshortcutSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (createdSubkey != null)
                    {
                        createdSubkey.SetValue("", command, RegistryValueKind.String);
                        createdSubkey.Close();
                        success = true;
                    }

                }

                return success;
            }
            catch
            {
                // success becomes true only after the command value is written and the key is
                // closed, so any exception before that point reports false.
                return success;
            }
        }


        /// <summary>
        /// Always deletes the current user's sslauncher tree first. It then writes path to HKCU in
        /// two cases: when path names the bootstrapper and the machine-wide handler is not already
        /// the bootstrapper, or when path names ProtocolHandler.exe. For example, if HKLM already
        /// points at RDPWin.Bootstrapper.exe and path is the bootstrapper, nothing is written and
        /// the user falls back to the machine entry. Any other path leaves HKCU without an entry.
        /// </summary>
        public static void SetActiveHandlerForCurrentUser(string path)
        {
            // Clearing first ensures no stale per-user command survives, which matters because
            // GetActivePH prefers HKCU over HKLM.
            ClearCurentUserRegistryIfSetted();
            if (!IsLPHActiveHandler() && path.Contains("RDPWin.Bootstrapper"))
            {
                SetHandlerInCU(path);
            }
            else if (path.Contains("ProtocolHandler.exe"))
            {
                SetHandlerInCU(path);
            }
        }

        /// <summary>
        /// Performs the same two writes as SetActiveHandlerForAllUsers under HKEY_CURRENT_USER,
        /// which needs no elevation. Its only caller ignores the returned flag.
        /// </summary>
        private static bool SetHandlerInCU(string path)
        {
            var success = false;
            var command = path;
            try
            {
                var ssshortcutSubKey = @"Software\Classes\sslauncher";

                using (var createdSubkey =
                    Registry.CurrentUser.CreateSubKey(ssshortcutSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    createdSubkey?.SetValue("", "URL:Secret Server Launcher Protocol", RegistryValueKind.String);
                    createdSubkey?.SetValue("URL Protocol", "", RegistryValueKind.String);
                }

                ssshortcutSubKey = @"Software\Classes\sslauncher\shell\open\command";
                using (var createdSubkey =
                    Registry.CurrentUser.CreateSubKey(ssshortcutSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree))
                {
                    if (createdSubkey != null)
                    {
                        createdSubkey.SetValue("", command, RegistryValueKind.String);
                        createdSubkey.Close();

                        success = true;
                    }
                }

                return success;
            }
            catch
            {
                return success;
            }
        }

        /// <summary>
        /// Returns a list holding at most one bootstrapper path. It first scans the Installer
        /// component records of the LocalSystem SID S-1-5-18, which covers per-machine installs,
        /// and returns the first value that contains the file name and exists on disk. Failing
        /// that, it tries the fixed Program Files path. If neither matches, the list is empty.
        /// </summary>
        public static IEnumerable<string> GetAvailableProtocolHandlers()
        {
            var file = "RDPWin.Bootstrapper.exe";
            var validPath = new List<string>();
            var subkeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components";
            using (var key = Registry.LocalMachine.OpenSubKey(subkeyName))
            {
                if (key != null)
                {
                    // Subkeys are opened lazily as Select is enumerated. OpenSubKey returns null
                    // for a key that vanished meanwhile, which the null-conditional calls below
                    // tolerate.
                    foreach (var subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))

                    {
                        var valueNames = subkey?.GetValueNames();
                        if (valueNames != null)
                            foreach (var name in valueNames)
                            {
                                var value = subkey?.GetValue(name) as string;
                                // The file name may appear anywhere in the value. File.Exists then
                                // skips records whose file is no longer on disk.
                                if (!string.IsNullOrWhiteSpace(value) && value.Contains(file))
                                    if (File.Exists(value))
                                    {
                                        validPath.Add(value);
                                        key.Close();
                                        return validPath;
                                    }
                            }
                    }

                    key.Close();
                }
            }

            // Fallback when no installer record matched; it uses the same folder that
            // IsLPHInstalled checks.
            var ipath = Environment
                .GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                        $@"\Zendedex Software Ltd\Secret Server Protocol Handler\{file}";
            if (File.Exists(ipath))
            {
                validPath.Add(ipath);
                return validPath;
            }
            return validPath;
        }

        /// <summary>
        /// Returns the raw command string registered for sslauncher, including any quotes or
        /// arguments. The current user's entry is tried first, because per-user classes override
        /// machine classes in the merged HKEY_CLASSES_ROOT view. The machine entry is used only
        /// when the user value is missing, not a string or blank. If neither is set, an empty
        /// string is returned.
        /// </summary>
        public static string GetActivePH()
        {
            var installedPath = string.Empty;
            // first check if the current user registry is not setted up
            // check the command registry in order to get which is the active default handler for ssshortcut protocols
            var ssSlauncherShellOpenCommandSubKey = @"Software\Classes\sslauncher\shell\open\command";
            using (var currentUsershellOpenCommandkey = Registry.CurrentUser.OpenSubKey(ssSlauncherShellOpenCommandSubKey))
            {
                if (currentUsershellOpenCommandkey != null)
                {
                    if (currentUsershellOpenCommandkey.GetValue("") is string val &&
                        !string.IsNullOrWhiteSpace(val))
                    {
                        installedPath = val;
                        currentUsershellOpenCommandkey.Close();
                        return installedPath;
                    }
                }
            }
            ssSlauncherShellOpenCommandSubKey = @"SOFTWARE\Classes\sslauncher\shell\open\command";
            using (var openCommandKey = Registry.LocalMachine.OpenSubKey(ssSlauncherShellOpenCommandSubKey))
            {
                if (openCommandKey != null)
                {
                    if (openCommandKey.GetValue("") is string val &&
                        !string.IsNullOrWhiteSpace(val))
                    {
                        installedPath = val;
                        openCommandKey.Close();

                        return installedPath;
                    }
                }
            }
            return installedPath;
        }

        /// <summary>
        /// Deletes the whole per-user sslauncher tree. Passing false makes a missing key a no-op
        /// instead of an exception.
        /// </summary>
        public static void ClearCurentUserRegistryIfSetted()
        {
            string ssshortcutSubKey = @"Software\Classes\sslauncher";
            Registry.CurrentUser.DeleteSubKeyTree(ssshortcutSubKey, false);
        }

        /// <summary>
        /// Removes the machine-wide sslauncher registration. This needs write access to HKLM, and a
        /// missing key is ignored.
        /// </summary>
        public static void ClearPHRegKey()
        {
            var ssshortcutSubKey = string.Empty;
            ssshortcutSubKey = @"SOFTWARE\Classes\sslauncher";

            Registry.LocalMachine.DeleteSubKeyTree(ssshortcutSubKey, false);
        }

        /// <summary>
        /// Uses the same component scan as GetAvailableProtocolHandlers but matches any appName
        /// substring. It returns the first matching value whose file exists, or an empty string if
        /// none does.
        /// </summary>
        public static string GetAppliationInstallPath(string appName)
        {
            var installedPath = string.Empty;
            var subkeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components";
            using (var key = Registry.LocalMachine.OpenSubKey(subkeyName))
            {
                if (key != null)
                {
                    foreach (var subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))

                    {
                        var valueNames = subkey?.GetValueNames();
                        if (valueNames != null)
                            foreach (var name in valueNames)
                            {
                                if (subkey?.GetValue(name) is string value &&
                                    !string.IsNullOrWhiteSpace(value) && value.Contains(appName) &&
                                    File.Exists(value))
                                {
                                    installedPath = value;
                                    key.Close();
                                    return installedPath;
                                }
                            }
                    }

                    key.Close();
                }
            }
            return installedPath;
        }

        /// <summary>
        /// Reads "Path" from the product's HKLM key. It returns an empty string when the key is
        /// missing, and null when the key exists but Path is absent or not a string.
        /// Registry.LocalMachine uses the view of the process bitness, so a 32-bit process reads
        /// the WOW6432Node copy.
        /// </summary>
        public static string GetCMInstallPath()
        {
            var installedPath = string.Empty;
            string regKey = @"SOFTWARE\Zendedex Software Ltd\Zendedex Connection Manager";

            using (var view64 = Registry.LocalMachine.OpenSubKey(regKey))
            {
                if (view64 != null)
                {
                    installedPath = view64.GetValue("Path") as string;
                    view64.Close();
                }
            }

            return installedPath;
        }

        /// <summary>
        /// Works in three passes. First, it deletes each per-user installer product key under HKCU
        /// that has a string value containing the vendor name. Second, it deletes the application's
        /// own HKCU settings tree. Third, it walks the HKLM Installer UserData keys and deletes
        /// each key that holds a value naming the product. Nothing here is caught, so a denied HKLM
        /// delete propagates to the caller.
        /// </summary>
        public static void ClearCMInstallerReg()
        {
            var subkeyName = @"Software\Microsoft\Installer\Products";
            using (var key = Registry.CurrentUser.OpenSubKey(subkeyName))
            {
                if (key != null)
                {
                    foreach (var subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))

                    {
                        if (subkey != null)
                        {
                            var valueNames = subkey.GetValueNames();
                            if (valueNames != null)
                                foreach (var name in valueNames)
                                {
                                    if (subkey.GetValue(name) is string value && !string.IsNullOrWhiteSpace(value) &&
                                        value.Contains("Zendedex"))
                                    {
                                        // RegistryKey.Name is the full path starting with the hive
                                        // name, while DeleteSubKeyTree expects a path relative to
                                        // the hive. "HKEY_CURRENT_USER" has 17 characters, so
                                        // Substring(18) also drops the backslash and leaves
                                        // "Software\Microsoft\Installer\Products\<key>".
                                        var subkeyPath = subkey.Name.Substring(Registry.CurrentUser.Name.Length + 1);
                                        Registry.CurrentUser.DeleteSubKeyTree(subkeyPath, false);
                                    }
                                }
                        }
                    }

                    key.Close();
                }
            }

            subkeyName = @"Software\Zendedex\Zendedex Connection Manager";
            Registry.CurrentUser.DeleteSubKeyTree(subkeyName, false);

            // The walk goes three levels deep: one key per SID, then each of its subkeys, then
            // their subkeys, whose values are tested.
            subkeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\";
            using (var key = Registry.LocalMachine.OpenSubKey(subkeyName))
            {
                if (key != null)
                {
                    foreach (var subkey in key.GetSubKeyNames().Select(keyName => key.OpenSubKey(keyName)))
                    {
                        subkey.GetSubKeyNames();
                        foreach (var subSubKey in
                            subkey.GetSubKeyNames().Select(keyName => subkey.OpenSubKey(keyName)))
                        {
                            if (subSubKey != null)
                            {
                                var valueNames = subSubKey.GetSubKeyNames().Select(keyName => subSubKey.OpenSubKey(keyName));
                                foreach (var name in valueNames)
                                {
                                    if (name != null)
                                    {
                                        var valueNames2 = name.GetValueNames();
                                        foreach (var name2 in valueNames2)
                                        {
                                            if (name.GetValue(name2) is string value && !string.IsNullOrWhiteSpace(value) &&
                                                value.Contains("Zendedex Connection Manager"))
                                            {
                                                // Same hive-stripping as above: "HKEY_LOCAL_MACHINE"
                                                // has 18 characters, so Substring(19) gives the path
                                                // relative to HKLM.
                                                var valueNameskeyPath = name.Name.Substring(Registry.LocalMachine.Name.Length + 1);
                                                Registry.LocalMachine.DeleteSubKeyTree(valueNameskeyPath, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    key.Close();
                }
            }
        }

        /// <summary>
        /// Opens every hive loaded under HKEY_USERS for writing and deletes a top-level
        /// "sslauncher" subkey wherever one exists. Errors for one user, such as denied access, are
        /// swallowed so the remaining users are still processed.
        /// </summary>
        public static void ClearAllUsersLauncherKeys()
        {
            var users = Registry.Users.GetSubKeyNames().Select(keyName => Registry.Users.OpenSubKey(keyName, true));
            foreach (var userkey in users)
            {
                try
                {
                    using (var launcherCommandOpenRegistryKey = userkey.OpenSubKey(@"sslauncher", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                    {
                        if (launcherCommandOpenRegistryKey != null)
                        {
                            var keyPath = string.Empty;
                            // Rebuilds the path relative to HKEY_USERS.
                            // "HKEY_USERS\<sid>\sslauncher" is split on backslashes and the first
                            // part is blanked. Path.Combine then drops the empty leading part,
                            // producing "<sid>\sslauncher".
                            var path = launcherCommandOpenRegistryKey.Name.Split('\\');
                            path[0] = "";

                            foreach (var s in path)
                                keyPath = Path.Combine(keyPath, s);

                            // The handle is closed before the delete, so this process does not
                            // hold the key it is about to remove.
                            launcherCommandOpenRegistryKey.Close();
                            // Without the false flag this throws if the key disappeared in
                            // between; the catch below absorbs that.
                            Registry.Users.DeleteSubKeyTree(keyPath);
                        }
                    }
                }
                catch
                {
                    // ignored
                }

                userkey.Close();
            }
        }
    }
}
