/*
 * Each text pairs a readable file kind with its wildcard pattern in parentheses. Being constants,
 * they are copied into callers at compile time. Strings re-exports all of them except
 * JsonFileExtension under the same names.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>Descriptions of the file types the select-file dialog offers.</summary>
    public static class SelectFileStrings
    {
        public const string RDPFileExtension = "Remote Desktop files (*.rdp)";
        public const string CSVFileExtension = "CSV files (*.csv)";
        public const string JsonFileExtension = "Connection files (*.json)";
        public const string PowershellScriptExtension = "PowerShell scripts (*.ps1)";
        public const string BashShellScriptExtension = "Shell scripts (*.sh)";
        public const string VaultSSHKeyFileExtension = "SSH key files (*.key)";
        public const string EncryptedKeyFileExtension = "Encrypted key files (*.enc)";
    }
}
