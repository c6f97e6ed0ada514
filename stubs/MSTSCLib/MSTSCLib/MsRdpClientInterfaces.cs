// Stand-in for the MSTSCLib COM interop (the Remote Desktop ActiveX control's interfaces), which no registry serves.
// Only the members the program calls; the settings objects simply hold the values set on them.
using System.Collections.Generic;

namespace MSTSCLib
{
    public enum ControlCloseStatus
    {
        controlCloseCanProceed = 0,
        controlCloseWaitForEvents = 1
    }

    /// <summary>
    /// Only the no-information value 0 is named in this stub, unlike the real MSTSCLib enum, which
    /// also names the other extended disconnect reasons.
    /// </summary>
    public enum ExtendedDisconnectReasonCode
    {
        exDiscReasonNoInfo = 0
    }

    public interface IMsTscNonScriptable
    {
        string ClearTextPassword { set; }
    }

    public interface IMsRdpDrive
    {
        string Name { get; }

        bool RedirectionState { get; set; }
    }

    /// <summary>
    /// The COM indexed property DriveByIndex[uint] as a plain indexer.
    /// </summary>
    public interface IMsRdpDriveIndexer
    {
        IMsRdpDrive this[uint index] { get; }
    }

    public interface IMsRdpDriveCollection
    {
        uint DriveCount { get; }

        IMsRdpDriveIndexer DriveByIndex { get; }
    }

    public interface IMsRdpClientNonScriptable4 : IMsTscNonScriptable
    {
        IMsRdpDriveCollection DriveCollection { get; }
    }

    public interface IMsRdpClientAdvancedSettings
    {
        int RDPPort { get; set; }

        int overallConnectionTimeout { get; set; }

        bool SmartSizing { get; set; }

        bool RedirectDrives { get; set; }

        bool RedirectPrinters { get; set; }

        bool RedirectSmartCards { get; set; }

        bool ConnectToServerConsole { get; set; }
    }

    public interface IMsRdpClientAdvancedSettings7 : IMsRdpClientAdvancedSettings
    {
        uint AuthenticationLevel { get; set; }

        uint AudioRedirectionMode { get; set; }

        bool EnableCredSspSupport { get; set; }

        bool ConnectionBarShowMinimizeButton { get; set; }

        bool RedirectClipboard { get; set; }

        bool ConnectToAdministerServer { get; set; }

        bool AudioCaptureRedirectionMode { get; set; }
    }

    public interface IMsRdpClientSecuredSettings2
    {
        int KeyboardHookMode { get; set; }
    }

    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    public class IMsTscAxEvents_OnUserNameAcquiredEvent
    {
        public string bstrUserName;

        public IMsTscAxEvents_OnUserNameAcquiredEvent(string bstrUserName)
        {
            this.bstrUserName = bstrUserName;
        }
    }

    public class IMsTscAxEvents_OnConfirmCloseEvent
    {
        public bool pfAllowClose;

        public IMsTscAxEvents_OnConfirmCloseEvent(bool pfAllowClose)
        {
            this.pfAllowClose = pfAllowClose;
        }
    }

    /// <summary>
    /// Settings holder behind AdvancedSettings/AdvancedSettings7.
    /// </summary>
    public class MsRdpClientAdvancedSettings : IMsRdpClientAdvancedSettings7
    {
        public int RDPPort { get; set; } = 3389;
        public int overallConnectionTimeout { get; set; } = 120;
        public bool SmartSizing { get; set; }
        public bool RedirectDrives { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectSmartCards { get; set; }
        public bool ConnectToServerConsole { get; set; }
        public uint AuthenticationLevel { get; set; }
        public uint AudioRedirectionMode { get; set; }
        public bool EnableCredSspSupport { get; set; }
        public bool ConnectionBarShowMinimizeButton { get; set; } = true;
        public bool RedirectClipboard { get; set; } = true;
        public bool ConnectToAdministerServer { get; set; }
        public bool AudioCaptureRedirectionMode { get; set; }
    }

    public class MsRdpClientSecuredSettings : IMsRdpClientSecuredSettings2
    {
        public int KeyboardHookMode { get; set; } = 2;
    }

    /// <summary>
    /// A local drive offered for redirection, as the ActiveX client lists them.
    /// </summary>
    public class MsRdpDrive : IMsRdpDrive
    {
        public MsRdpDrive(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool RedirectionState { get; set; }
    }

    /// <summary>
    /// The local drives (System.IO.DriveInfo) as the client's drive collection.
    /// </summary>
    public class MsRdpDriveCollection : IMsRdpDriveCollection, IMsRdpDriveIndexer
    {
        private readonly List<IMsRdpDrive> drives = new List<IMsRdpDrive>();

        public MsRdpDriveCollection()
        {
            foreach (var drive in System.IO.DriveInfo.GetDrives())
            {
                drives.Add(new MsRdpDrive(drive.Name));
            }
        }

        public uint DriveCount => (uint)drives.Count;

        public IMsRdpDriveIndexer DriveByIndex => this;

        public IMsRdpDrive this[uint index] => drives[(int)index];
    }

    /// <summary>
    /// What GetOcx() hands out: the non-scriptable side of the client.
    /// </summary>
    public class MsRdpClientNonScriptable : IMsRdpClientNonScriptable4
    {
        /// <summary>
        /// In the real control this password can only be set; this stub adds an internal getter, so
        /// code in the same assembly can read the value back.
        /// </summary>
        public string ClearTextPassword { internal get; set; }

        public IMsRdpDriveCollection DriveCollection { get; } = new MsRdpDriveCollection();
    }
}
