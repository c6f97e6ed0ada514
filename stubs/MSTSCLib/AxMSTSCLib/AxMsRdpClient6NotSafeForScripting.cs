// Stand-in for AxMSTSCLib.AxMsRdpClient6NotSafeForScripting, the Windows Forms wrapper that AxImp generates around the
// Remote Desktop ActiveX control (mstscax.dll), which no registry serves. A plain device stand-in: it keeps the
// settings set on it, and Connect() makes no connection but reports a disconnect, as the real control does when it
// cannot connect, so the caller's error path runs.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

    public delegate void IMsTscAxEvents_OnUserNameAcquiredEventHandler(object sender, IMsTscAxEvents_OnUserNameAcquiredEvent e);

    /// <summary>
    /// The program's handler answers whether the close may go ahead, so this delegate returns bool.
    /// </summary>
    public delegate bool IMsTscAxEvents_OnConfirmCloseEventHandler(object sender, IMsTscAxEvents_OnConfirmCloseEvent e);

    public class AxMsRdpClient6NotSafeForScripting : Control, ISupportInitialize
    {
        /// <summary>
        /// The disconnect reason the ActiveX control gives when the socket connection fails.
        /// </summary>
        public const int ConnectFailedReason = 516;

        private readonly MsRdpClientAdvancedSettings advancedSettings = new MsRdpClientAdvancedSettings();
        private readonly MsRdpClientSecuredSettings securedSettings = new MsRdpClientSecuredSettings();
        private readonly MsRdpClientNonScriptable ocx = new MsRdpClientNonScriptable();

        public event EventHandler OnConnected;
        public event EventHandler OnLoginComplete;
        public event EventHandler OnAuthenticationWarningDisplayed;
        public event EventHandler OnAuthenticationWarningDismissed;
        public event EventHandler OnLeaveFullScreenMode;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        public event IMsTscAxEvents_OnUserNameAcquiredEventHandler OnUserNameAcquired;
        public event IMsTscAxEvents_OnConfirmCloseEventHandler OnConfirmClose;

        public string Server { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public string FullScreenTitle { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public int ColorDepth { get; set; } = 32;

        /// <summary>
        /// 0 disconnected, 1 connected, 2 connecting. This stand-in never connects.
        /// </summary>
        public short Connected { get; private set; }

        public ExtendedDisconnectReasonCode ExtendedDisconnectReason { get; private set; }

        private bool fullScreen;

        public bool FullScreen
        {
            get => fullScreen;
            set
            {
                var left = fullScreen && !value;
                fullScreen = value;
                if (left)
                {
                    OnLeaveFullScreenMode?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public IMsRdpClientAdvancedSettings AdvancedSettings => advancedSettings;

        public IMsRdpClientAdvancedSettings7 AdvancedSettings7 => advancedSettings;

        public IMsRdpClientSecuredSettings2 SecuredSettings2 => securedSettings;

        public object GetOcx() => ocx;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// No Remote Desktop client is present: the attempt ends at once with a connect-failed disconnect.
        /// </summary>
        public void Connect()
        {
            Connected = 0;
            ExtendedDisconnectReason = ExtendedDisconnectReasonCode.exDiscReasonNoInfo;
            OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(ConnectFailedReason));
        }

        public ControlCloseStatus RequestClose()
        {
            if (Connected == 0)
            {
                return ControlCloseStatus.controlCloseCanProceed;
            }

            var allow = OnConfirmClose?.Invoke(this, new IMsTscAxEvents_OnConfirmCloseEvent(true)) ?? true;
            return allow ? ControlCloseStatus.controlCloseCanProceed : ControlCloseStatus.controlCloseWaitForEvents;
        }

        public string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason)
        {
            if (disconnectReason == ConnectFailedReason)
            {
                return $"Remote Desktop could not connect to {Server}: the Remote Desktop ActiveX client is not part of this build.";
            }

            return $"Remote Desktop disconnected (reason {disconnectReason}, extended reason {extendedDisconnectReason}).";
        }
    }
}
