/*
 * Groups the values handed to session launchers as Serializable types. The base class carries
 * credentials, recording and session options, the target host and port, private key material and
 * timeouts. Subclasses add Mstsc display and device options, PuTTY OpenSSH key and video options,
 * and custom process settings. CustomLauncherArguments derives from PuttyLauncherArguments, so a
 * custom launch also carries every base and PuTTY property.
 */
using System;

namespace Zendedex.ConnectionManager.SecretServer.Models.SoapService
{
    /// <summary>
    /// SerializableAttribute is not inherited, which is why each derived class below repeats it.
    /// </summary>
    [Serializable]
    internal class LauncherArguments
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public bool record { get; set; }

        public bool hideRecordingIndicator { get; set; }

        public string sessionkey { get; set; }

        public int sessionCallbackIntervalSeconds { get; set; }

        public bool fipsEnabled { get; set; }

        public string Machine { get; set; }

        public string LauncherVersion { get; set; }

        public string Url { get; set; }

        public string Server { get; set; }

        public string FingerprintSHA1String { get; set; }

        public string Host { get; set; }

        /// <summary>
        /// A plain int, so an unset port reads as 0, not null.
        /// </summary>
        public int Port { get; set; }

        public string SSHPrivateKey { get; set; }

        public string SSHPrivateKeyPassPhrase { get; set; }

        public int MaxSessionLength { get; set; }

        public int InactivityTimeoutMinutes { get; set; }

        public string CredentialProxyType { get; set; }
    }

    [Serializable]
    internal class MstscLauncherArguments : LauncherArguments
    {
        public bool ScreenMode { get; set; }

        public string Computer { get; set; }

        public string Domain { get; set; }

        public bool Clipboard { get; set; }

        public bool Drive { get; set; }

        public bool Print { get; set; }

        public string Admin { get; set; }

        public int DesktopWidth { get; set; }

        public int DesktopHeight { get; set; }

        public int MstscLauncherOption { get; set; }

        public bool UseSshProxy { get; set; }

        public bool SmartCard { get; set; }

        public string SshProxyHost { get; set; }

        public int SshProxyPort { get; set; }

        public string SshProxyUserName { get; set; }

        public string SshProxyPassword { get; set; }

        public string RemoteComputer { get; set; }
    }

    [Serializable]
    internal class PuttyLauncherArguments : LauncherArguments
    {
        public string SSHPrivateKeyOpenSSH { get; set; }

        public bool EnableSSHVideoRecording { get; set; }
    }

    [Serializable]
    internal class CustomLauncherArguments : PuttyLauncherArguments
    {
        /// <summary>
        /// Unrelated to MstscLauncherArguments.Domain because neither class derives from the other.
        /// The same holds for the UseSshProxy and SshProxy properties below.
        /// </summary>
        public string Domain { get; set; }

        public string WinProcessName { get; set; }

        public string WinProcessArgs { get; set; }

        public bool WinLaunchAsUser { get; set; }

        public string WinFileToRun { get; set; }

        public bool UseWindowFormFiller { get; set; }

        public bool WinLoadUserProfile { get; set; }

        public bool WinUseShellExecute { get; set; }

        /// <summary>
        /// These unprefixed process properties sit beside the Win-prefixed ones above as separate
        /// values. Nothing here links them or copies one set into the other.
        /// </summary>
        public string Processname { get; set; }

        public bool LaunchAsUser { get; set; }

        public bool UseShellExecute { get; set; }

        public string ProcessArgs { get; set; }

        public string FileToRun { get; set; }

        public string WindowsEscapeCharacter { get; set; }

        public string WindowsCharactersToEscape { get; set; }

        public bool RecordMultipleWindows { get; set; }

        public string AdditionalProcessesToRecord { get; set; }

        public bool UseSshProxy { get; set; }

        public bool UseSSHTunnel { get; set; }

        public string ProcessTunnelArgs { get; set; }

        public string WinProcessTunnelArgs { get; set; }

        public string SshProxyHost { get; set; }

        public int SshProxyPort { get; set; }

        public string SshProxyUserName { get; set; }

        public string SshProxyPassword { get; set; }

        public string TunnelRemoteHost { get; set; }

        /// <summary>
        /// Nullable, unlike SshProxyPort, so a missing tunnel port stays null instead of defaulting
        /// to 0.
        /// </summary>
        public int? TunnelRemotePort { get; set; }
    }
}
