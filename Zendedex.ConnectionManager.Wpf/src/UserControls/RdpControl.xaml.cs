/*
 * Hosts a Windows Forms RDP ActiveX client inside a WPF control and runs one remote desktop
 * session: it resolves the endpoint (directly or through an SSH tunnel), configures the client,
 * connects, switches full screen, takes screenshots and tears down. Connect applies the settings
 * and then takes a process-wide semaphore, which the connected and disconnected handlers release.
 * DestroyClient sets closeFlag, and CleanResources then runs either at once or from the close and
 * disconnect events. A full-screen reconnect destroys the client and waits on disconnectCompleted,
 * which CleanResources completes. It then recreates the WinForms control and reconnects with
 * internalReconnect set, so OnConnected stays silent.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using AxMSTSCLib;
using MSTSCLib;
using MvvmCross;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.WinForms;
using Zendedex.ConnectionManager.Wpf.Properties;
using Zendedex.ConnectionManager.Wpf.Utills;
using Timer = System.Timers.Timer;
using WinapiUtils = Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for RdpControl.xaml
    /// </summary>
    public partial class RdpControl
    {
        public enum ConnectionStatusEnum : short
        {
            Disconnected,
            Connected,
            Connecting
        }
        /// <summary>
        /// Compared against the discReason of OnDisconnected. The shown code consults only
        /// LocalNotError, RemoteByUser, ByServer, ClientEndedLicensingProtocol and
        /// ConnectionCanceled.
        /// </summary>
        public enum DisconnectReason
        {
            NoInfo = 0,
            LocalNotError = 1,
            RemoteByUser = 2,
            ByServer = 3,
            ClientDecompressionError = 3080,
            ConnectionTimedOut = 264,
            ClientEndedLicensingProtocol = 263,
            DecryptionError = 3078,
            DNSLookupFailed = 260,
            DNSLookupFailed2 = 1288,
            EncryptionError = 2822,
            GetHostByNameFailed = 1540,
            HostNotFound = 520,
            InternalError = 1032,
            InternalSecurityError = 2310,
            InternalSecurityError2 = 2566,
            InvalidEncryption = 1286,
            InvalidIP = 2052,
            InvalidServerSecurityInfo = 1542,
            InvalidSecurityData = 1030,
            InvalidIPAddr = 776,
            LicensingFailed = 2056,
            LicensingTimeout = 2312,
            OutOfMemory = 262,
            OutOfMemory2 = 518,
            OutOfMemory3 = 774,
            ServerCertificateUnpackErr = 1798,
            SocketClosed = 2308,
            SocketConnectFailed = 516,
            SocketRecvFailed = 1028,
            TimeoutOccurred = 1796,
            TimerError = 1544,
            WinsockSendFailed = 772,
            AUTHENTICATION_FAILED_DISABLED = 2823,
            AUTHENTICATION_FAILED_EXPIRED = 3591,
            AUTHENTICATION_FAILED_LOCKED_OUT = 3335,
            AUTHENTICATION_FAILED_RESTRICTION = 3079,
            AUTHENTICATION_FAILED_GENERIC_DECODED = 6919,
            AUTHENTICATION_FAILED_ON_POLICY = 5639,
            AUTHENTICATION_FAILED_POLICY_REQUIRED_BY_SERVER = 8455,
            AUTHENTICATION_FAILED_WRONG_FAILURE = 2055,
            AUTHENTICATION_FAILED_NONE_AUTHENTICATING_AUTHORITY = 6151,
            AUTHENTICATION_FAILED_WRONG_USER = 2567,
            AUTHENTICATION_FAILED_PASSWORD_EXPIRED = 3847,
            AUTHENTICATION_FAILED_PASSWORD_MUST_CHANGE = 4615,
            AUTHENTICATION_FAILED_TLM_ONLY = 5895,
            AUTHENTICATION_FAILED_NO_CARD_BLOCKED = 8711,
            AUTHENTICATION_FAILED_NO_CARD_WRONG_PIN = 7175,
            ConnectionCanceled = 7943
        }
        /// <summary>
        /// GetRdpPort falls back to this when Port is empty, cannot be parsed or parses to zero.
        /// </summary>
        private const int DefaultRdpPort = 3389;

        /// <summary>
        /// Null until CreateClient runs, which is what IsClientCreated and IsConnected test.
        /// RecreateClient replaces it with the client of a new WinForms control.
        /// </summary>
        private AxMsRdpClient6NotSafeForScripting rdpClient;
        /// <summary>
        /// 0 while the control is alive and 1 once DestroyClient has run. It is read through
        /// Interlocked or VolatileRead, and the reconnect paths swap it back from 1 to 0.
        /// </summary>
        private int closeFlag;
        /// <summary>
        /// Endpoint the client really dials: either the parsed target or the local end of the SSH
        /// tunnel. It is kept so reconnects can reapply it through ConfigureClientConnectionParams.
        /// </summary>
        private string actualServer;
        private int actualPort;
        /// <summary>
        /// Pending focus call, kept so FocusClient queues at most one until it completes.
        /// </summary>
        private System.Windows.Threading.DispatcherOperation clientFocusOperation;
        /// <summary>
        /// Recreated by each reconnect path before DestroyClient. CleanResources sets it to true
        /// when internalReconnect is set, which lets the reconnect continue.
        /// </summary>
        private TaskCompletionSource<bool> disconnectCompleted;
        /// <summary>
        /// Last PixelsPerDip applied by the DPI handler. It starts at 0, so the first DPI change
        /// always rescales.
        /// </summary>
        private double currentPixelsPerDip;
        /// <summary>
        /// Set by ConfigureProxyConnection. CleanResources disposes it only on a teardown that is
        /// not an internal reconnect, so the tunnel outlives full-screen reconnects.
        /// </summary>
        private SshProxyTunnel sshProxyTunnel;

        /// <summary>
        /// Resolves its services from the MvvmCross container but does not create the RDP client.
        /// CreateClient must run before Connect, and the Loaded handler finishes the setup.
        /// </summary>
        public RdpControl()
        {
            InitializeComponent();
            sessionManager = Mvx.IoCProvider.GetSingleton<ISessionManager>();
            var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
            log = logProvider.GetLogFor<RdpControl>();
            waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            this.Loaded += RdpControl_Loaded;
        }

        public event EventHandler<string> OnConnectionError;
        public event EventHandler OnConnectionLost;
        public event EventHandler OnConnectionSuccess;
        public event EventHandler OnFullScreenExit;
        /// <summary>
        /// Raised with true when Connect starts. It is raised with false when the connection
        /// succeeds, when it ends before login, or when Connect throws.
        /// </summary>
        public event EventHandler<bool> OnSetWaitState;

        /// <summary>
        /// Last value requested through the IsFullScreen setter, recorded without querying the
        /// ActiveX client. IsFullScreen itself reads the live client and is false when not
        /// connected.
        /// </summary>
        public bool SafeIsFullScreen { get; private set; }
        public bool IsFullScreen
        {
            get
            {
                return IsConnected && rdpClient.FullScreen;
            }
            set
            {
                // Setting the property while not connected does nothing. Entering full screen with
                // reconnect support starts ReconnectFullScreen without awaiting it; any other
                // change toggles the client's FullScreen directly and, when entering, subscribes
                // the leave handler.
                if (IsConnected)
                {
                    SafeIsFullScreen = value;
                    UpdateLayout(value);
                    if (IsFullscreenReconnectSupported && value)
                    {
                        _ = ReconnectFullScreen();
                    }
                    else
                    {
                        this.rdpClient.FullScreen = value;
                        if (value)
                        {
                            this.rdpClient.OnLeaveFullScreenMode += RdpClient_OnLeaveFullScreenMode;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for the FullScreen desktop size when reconnects are not restricted. It decides
        /// whether entering full screen reconnects at the monitor's resolution rather than only
        /// switching modes.
        /// </summary>
        private bool IsFullscreenReconnectSupported
        {
            get
            {
                return DesktopSize == DesktopSize.FullScreen && !IsFullScreenReconnectRestricted;
            }
        }

        /// <summary>
        /// In full screen the WinForms border is hidden behind a masking border that shows the
        /// explanatory texts and the button; leaving full screen reverses every visibility.
        /// </summary>
        private void UpdateLayout(bool isFullScreen)
        {
            if(isFullScreen)
            {
                maskingBorder.Visibility = Visibility.Visible;
                rdpBorder.Visibility = Visibility.Hidden;
                FullScreenText.Visibility = Visibility.Visible;
                SwitchText.Visibility = Visibility.Visible;
                ClickHereButton.Visibility = Visibility.Visible;
            }
            else
            {
                maskingBorder.Visibility = Visibility.Hidden;
                rdpBorder.Visibility = Visibility.Visible;
                FullScreenText.Visibility = Visibility.Hidden;
                SwitchText.Visibility = Visibility.Hidden;
                ClickHereButton.Visibility = Visibility.Hidden;
            }
        }

        public bool IsClientCreated
        {
            get { return rdpClient != null; }
        }

        /// <summary>
        /// May carry "host:port"; the port after the colon wins over Port when it parses.
        /// </summary>
        public string Server { get; set; }
        public string Port { get; set; }
        public bool RedirectDrives { get; set; }
        public string[] SharedLocalDrives { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectClipboard { get; set; }
        public bool RunAsAdmin { get; set; }
        public int AudioMode { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        /// <summary>
        /// Turned into plain text only when ConfigureClientConnectionParams writes it to
        /// ClearTextPassword.
        /// </summary>
        public SecureString Password { get; set; }
        public DesktopSize DesktopSize { get; set; }
        public int CustomWidth { get; set; }
        public int CustomHeight { get; set; }
        public ColorDepth ColorDepth { get; set; }
        public bool AutoExpand { get; set; }
        public bool UseSshProxy { get; set; }
        public bool RedirectSmartCards { get; set; }
        public string SshProxyHost { get; set; }
        public int SshProxyPort { get; set; }
        public string SshProxyUserName { get; set; }
        public string SshProxyPassword { get; set; }
        public string SshPublicKeyFingerPrint { get; set; }
        public string FingerprintMismatch { get; private set; }
        public bool IsFullScreenReconnectRestricted { get; set; }
        public WindowsShortcutsMode ShortcutsMode { get; set; }
        public bool AudioRecording { get; set; }
        public bool CreateInFullScreen { get; set; }

        public bool IsConnected
        {
            get
            {
                // No client means not connected. Otherwise the ActiveX reports 1 when connected,
                // and an invalid ActiveX state is logged and treated as not connected.
                var result = rdpClient != null;
                if (result)
                {
                    try
                    {
                        result = rdpClient.Connected == 1;
                    }
                    catch (System.Windows.Forms.AxHost.InvalidActiveXStateException ex)
                    {
                        log.Debug($"Invalid ActiveX state when accessing rdpClient.Connected. Rdp is not connected. Exception = {ex}");
                        result = false;
                    }
                }
                return result;
            }
        }

        public string FullScreenTitle{get;set;}

        /// <summary>
        /// Both window handles are looked up lazily for screenshots and reset to zero after each
        /// full-screen change, so the next capture searches again.
        /// </summary>
        private IntPtr rdpWindowHandle = IntPtr.Zero;
        private IntPtr rdpFullScreenWindowHandle = IntPtr.Zero;
        /// <summary>
        /// Set when a logged-in session disconnects; the leave-full-screen handler then does
        /// nothing.
        /// </summary>
        private bool rdpClientRequestClose = false;

        public void SetClientAreaSize(Rectangle bounds)
        {
            // Bounds are in WinForms pixels, not WPF device-independent units.
            RdpWinFormControl.Bounds = bounds;
        }

        /// <summary>
        /// Takes the ActiveX client from the hosted WinForms control and hooks the same seven
        /// handlers that CleanResources later unhooks. It must run before Connect or any
        /// IsFullScreen change.
        /// </summary>
        public void CreateClient()
        {
            rdpClient = RdpWinFormControl.RdpClient;
            rdpClient.OnAuthenticationWarningDismissed += RdpClient_OnAuthenticationWarningDismissed;
            rdpClient.OnAuthenticationWarningDisplayed += RdpClient_OnAuthenticationWarningDisplayed;
            rdpClient.OnLoginComplete += RdpClient_OnLoginComplete;
            rdpClient.OnConfirmClose += RdpClient_OnConfirmClose;
            rdpClient.OnConnected += RdpClient_OnConnected;
            rdpClient.OnDisconnected += RdpClient_OnDisconnected;
            rdpClient.OnUserNameAcquired += RdpClient_OnUserNameAcquired;
        }

        private void AxWinFormsHost_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            //See https://stackoverflow.com/questions/25646938/winforms-custom-control-under-wpf-control-change-size-and-position-dependent-on
            var host = sender as System.Windows.Forms.Integration.WindowsFormsHost;
            var control = host.Child;

            log.Debug($"DPI has changed, old dpi {e.OldDpi.PixelsPerDip}, new dpi {e.NewDpi.PixelsPerDip}");

            // Example: moving from 1.0 to 1.5 PixelsPerDip scales the control by 1.5 on both axes.
            // Comparing with currentPixelsPerDip stops the same new DPI from being applied twice.
            if (currentPixelsPerDip != e.NewDpi.PixelsPerDip)
            {
                float scaleWidth = (float)(e.NewDpi.PixelsPerDip / e.OldDpi.PixelsPerDip);
                log.Debug($"Scaling rdp control with factor {scaleWidth}");
                control.Scale(new SizeF(scaleWidth, scaleWidth)); 

                currentPixelsPerDip = e.NewDpi.PixelsPerDip;
            }
        }

        private void RdpClient_OnUserNameAcquired(object sender, IMsTscAxEvents_OnUserNameAcquiredEvent e)
        {
        }

        public async Task Connect() 
        {
            // The wait state stays on after a successful return and is cleared only by
            // OnConnected, OnDisconnected or the catch below.
            OnSetWaitState?.Invoke(this, true);
            try
            {
                (string actualServer, int actualPort) = UseSshProxy ? await ConfigureProxyConnection() : ConfigureDirectConnnection();

                this.actualServer = actualServer;
                this.actualPort = actualPort;

                ConfigureClientConnectionParams();
                // The leave handler is subscribed before connecting so that leaving full screen
                // later restores the layout. With reconnect support the desktop is sized to the
                // monitor; otherwise the windowed size is used and FullScreen is switched on.
                if (CreateInFullScreen)
                {
                    this.rdpClient.OnLeaveFullScreenMode += RdpClient_OnLeaveFullScreenMode;
                    if (IsFullscreenReconnectSupported)
                    {
                        ConfigureClientFullScreenDisplayParams();
                    }
                    else
                    {
                        ConfigureClientDisplayParams();
                        rdpClient.FullScreen = true;
                    }
                }
                else
                {
                    ConfigureClientDisplayParams();
                }
                ConfigureClientOptions();

                // rdpConnect is static, so only one control in the process connects at a time. It
                // is released by OnConnected, by OnDisconnected when OnConnected did not release
                // it, or here when Connect throws.
                await rdpConnect.WaitAsync();
                // Marks the semaphore as held so the disconnect handler knows it still has to
                // release it.
                rdpConnectReleased = false;
                try
                {
                    this.rdpClient.Connect();
                }
                catch
                {
                    rdpConnectReleased = true;
                    rdpConnect.Release();
                    throw;
                }
            }
            catch(Exception ex)
            {
                OnSetWaitState?.Invoke(this, false);
                throw ex;
            }
        }

        public byte[] GetScreenshot()
        {
            // CompareExchange with 0 and 0 is an atomic read that never changes the flag. After
            // DestroyClient, no capture is attempted and null is returned.
            if (1 == Interlocked.CompareExchange(ref closeFlag, 0, 0))
            {
                return null;
            }

            return GetScreenshotFromActivexWindow();
        }

        public void DestroyClient()
        {
            // Atomically moves the flag from 0 to 1, so every call after the first returns at
            // once.
            if (1 == Interlocked.CompareExchange(ref closeFlag, 1, 0))
            {
                return;
            }

            try
            {
                // If the session is not connected, or the client agrees to close, resources are
                // cleaned now. Otherwise the flag set above makes OnConfirmClose or OnDisconnected
                // clean them up. Exceptions are logged, not rethrown.
                if (RequestClose())
                {
                    CleanResources();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }
        }

        private bool isLoginCompleted = false;
        private IMvxLog log;
        private readonly IAppWaitStateManager waitStateManager;
        private readonly ILocalization localization;
        private readonly ISessionManager sessionManager;

        public void FocusClient()
        {
            if (IsClientCreated)
            {
                // Queues at most one focus request. ContextIdle priority runs it after pending
                // layout and input work.
                if (clientFocusOperation == null || clientFocusOperation.Status == System.Windows.Threading.DispatcherOperationStatus.Completed)
                {
                    clientFocusOperation = Dispatcher.BeginInvoke(new Func<bool>(rdpClient.Focus), System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by every RdpControl in the process. With a count of 1, only one
        /// control can be between rdpClient.Connect and its connected or disconnected event.
        /// </summary>
        private static readonly SemaphoreSlim rdpConnect = new SemaphoreSlim(1, 1);
        /// <summary>
        /// True during a full-screen reconnect. OnConnected then skips the success event and the
        /// release, and CleanResources completes disconnectCompleted instead of disposing the
        /// tunnel.
        /// </summary>
        private bool internalReconnect = false;
        /// <summary>
        /// Starts true and is false only between acquiring the semaphore and releasing it.
        /// </summary>
        private bool rdpConnectReleased = true;

        public byte[] GetScreenshotFromActivexWindow()
        {
            // A lookup that finds nothing leaves the handle at zero, so the next call searches
            // again.
            if (rdpWindowHandle == IntPtr.Zero)
            {
                rdpWindowHandle = FindRdpWindow();
            }

            if (rdpFullScreenWindowHandle == IntPtr.Zero)
            {
                rdpFullScreenWindowHandle = FindRdpFullScreenWindow();
            }

            // Captures the full-screen window when the session is full screen, otherwise the
            // embedded window. ImageConverter turns the bitmap into an encoded byte array.
            using (var screenshot = new ScreenCapture().CaptureWindowForVideo(IsFullScreen ? rdpFullScreenWindowHandle : rdpWindowHandle))
            {
                return (byte[])new ImageConverter().ConvertTo(screenshot, typeof(byte[]));
            }
        }

        private Tuple<string, int> ConfigureDirectConnnection()
        {
            string host;
            int port;
            // Examples: "srv:3390" gives ("srv", 3390). "srv:abc" and "srv" give ("srv",
            // GetRdpPort()). A value with more than one colon splits into more than two parts, so
            // the whole string is used as the host.
            string[] serverPort = Server.Split(':');

            if (serverPort.Length == 2)
            {
                port = int.TryParse(serverPort[1], out int configuredPort) ? configuredPort : GetRdpPort();
                host = serverPort[0];
            }
            else
            {
                port = GetRdpPort();
                host = Server;
            }

            return new Tuple<string, int>(host, port);
        }

        private void ConfigureClientConnectionParams()
        {
            // Relies on actualServer and actualPort, which Connect sets before calling this.
            rdpClient.Server = actualServer;
            rdpClient.AdvancedSettings7.RDPPort = actualPort;
            rdpClient.UserName = UserName;
            rdpClient.Domain = Domain;
            rdpClient.FullScreenTitle = this.FullScreenTitle;
            rdpClient.AdvancedSettings7.overallConnectionTimeout = 60;
            rdpClient.AdvancedSettings7.AuthenticationLevel = 2;
            ((IMsTscNonScriptable)rdpClient.GetOcx()).ClearTextPassword = new NetworkCredential(string.Empty, Password).Password;
            rdpClient.AdvancedSettings7.EnableCredSspSupport = true;
            rdpClient.AdvancedSettings7.ConnectionBarShowMinimizeButton = false;
        }

        private void ConfigureClientDisplayParams()
        {
            // SmartSizing is only ever turned on here, never turned off.
            if (AutoExpand)
            {
                rdpClient.AdvancedSettings7.SmartSizing = true;
            }

            //Override Height and Width if custom size
            if (DesktopSize == DesktopSize.CustomSize)
            {
                rdpClient.DesktopHeight = CustomHeight;
                rdpClient.DesktopWidth = CustomWidth;
            }
            else if (DesktopSize != DesktopSize.FullScreen)
            {
                rdpClient.DesktopHeight = DesktopSize.GetDesktopHeight();
                rdpClient.DesktopWidth = DesktopSize.GetDesktopWidth();
            }
        }

        private void ConfigureClientFullScreenDisplayParams()
        {
            // Uses the pixel bounds of the monitor holding the control. A 1920x1080 monitor, for
            // example, gives a 1920x1080 remote desktop.
            var formScreen = System.Windows.Forms.Screen.FromControl(RdpWinFormControl);
            Rectangle screenRect = formScreen.Bounds;
            rdpClient.DesktopHeight = screenRect.Height;
            rdpClient.DesktopWidth = screenRect.Width;
            rdpClient.FullScreen = true;
            // Reset so the next screenshot looks up the window handles again after the mode change.
            rdpWindowHandle = IntPtr.Zero;
            rdpFullScreenWindowHandle = IntPtr.Zero;
        }

        private void ConfigureClientDrivesParams()
        {
            // When specific drives are listed, each client drive whose name contains any listed
            // name (a culture-sensitive IndexOf) is redirected. RedirectDrives is then not
            // applied, and drives that do not match are left as they are.
            if (SharedLocalDrives != null
                && SharedLocalDrives.Count() > 0)
            {
                for (int i = 0; i < ((rdpClient.GetOcx() as IMsRdpClientNonScriptable4).DriveCollection).DriveCount; i++)
                {
                    var drive = (rdpClient.GetOcx() as IMsRdpClientNonScriptable4).DriveCollection.DriveByIndex[(uint)i];
                    foreach (var sharedDriveName in this.SharedLocalDrives)
                    {
                        if (drive.Name.IndexOf(sharedDriveName) > -1)
                        {
                            drive.RedirectionState = true;
                        }
                    }
                }
            }
            else
            {
                rdpClient.AdvancedSettings7.RedirectDrives = RedirectDrives;
            }
        }

        private void ConfigureClientOptions()
        {
            ConfigureClientDrivesParams();
            rdpClient.ColorDepth = (int)ColorDepth;
            rdpClient.AdvancedSettings7.RedirectPrinters = RedirectPrinters;
            rdpClient.AdvancedSettings7.RedirectClipboard = RedirectClipboard;
            rdpClient.AdvancedSettings7.AudioRedirectionMode = (uint)AudioMode;
            ((IMsRdpClientAdvancedSettings7)rdpClient.AdvancedSettings).AudioCaptureRedirectionMode = AudioRecording;
            // Default maps to 2, RemoteServer to 1 and any other mode to 0.
            rdpClient.SecuredSettings2.KeyboardHookMode = ShortcutsMode != WindowsShortcutsMode.Default ? (ShortcutsMode == WindowsShortcutsMode.RemoteServer ? 1 : 0) : 2;
            // RunAsAdmin drives both the administer flag and the console flag together.
            rdpClient.AdvancedSettings7.ConnectToAdministerServer = RunAsAdmin;
            rdpClient.AdvancedSettings7.ConnectToServerConsole = RunAsAdmin;
            rdpClient.AdvancedSettings7.RedirectSmartCards = RedirectSmartCards;
        }

        private async Task ReconnectFullScreen()
        {
            // The flag and a fresh completion source must be in place before DestroyClient,
            // because CleanResources, whether it runs now or from a later event, completes that
            // source.
            internalReconnect = true;
            disconnectCompleted = new TaskCompletionSource<bool>();
            DestroyClient();

            if (await disconnectCompleted.Task)
            {
                // Returns the flag to 0 so the recreated client is treated as alive by
                // GetScreenshot, DestroyClient and the event handlers.
                var previousFlag = Interlocked.CompareExchange(ref closeFlag, 0, 1);

                RecreateClient();
                this.rdpClient.OnLeaveFullScreenMode += RdpClient_OnLeaveFullScreenMode;
                ConfigureClientConnectionParams();
                ConfigureClientFullScreenDisplayParams();
                ConfigureClientOptions();
                ((System.ComponentModel.ISupportInitialize)(this.rdpClient)).EndInit();
                rdpClient.Connect();

                internalReconnect = false;
            }
        }

        private async void RdpClient_OnLeaveFullScreenMode(object sender, EventArgs e)
        {
            //This should addres sporadic screen size resets when exiting full mode screen
            await System.Threading.Tasks.Task.Delay(200);

            // Does nothing once a logged-in session has disconnected or DestroyClient has run. The
            // handler unsubscribes itself, so it runs once per subscription.
            if (!rdpClientRequestClose && Thread.VolatileRead(ref closeFlag) == 0)
            {
                this.rdpClient.OnLeaveFullScreenMode -= RdpClient_OnLeaveFullScreenMode;

                // With reconnect support, the session was sized to the monitor, so it is torn down
                // and reconnected at the windowed display settings, following the same
                // wait-and-reset sequence as ReconnectFullScreen.
                if (DesktopSize == DesktopSize.FullScreen && !IsFullScreenReconnectRestricted)
                {
                    internalReconnect = true;
                    disconnectCompleted = new TaskCompletionSource<bool>();
                    DestroyClient();

                    if(await disconnectCompleted.Task)
                    {
                        var previousFlag = Interlocked.CompareExchange(ref closeFlag, 0, 1);

                        RecreateClient();
                        ConfigureClientConnectionParams();
                        ConfigureClientDisplayParams();
                        ConfigureClientOptions();
                        rdpClient.Connect();
                        internalReconnect = false;
                    }
                }

                // Runs whether or not a reconnect happened; it restores the windowed layout and
                // forces the screenshot handles to be looked up again.
                this.OnFullScreenExit?.Invoke(this, null);
                UpdateLayout(false);
                rdpWindowHandle = IntPtr.Zero;
                rdpFullScreenWindowHandle = IntPtr.Zero;
            }
        }

        private void RecreateClient()
        {
            // Detaches the old control, which CleanResources has already disposed, and hosts a
            // fresh one in its place.
            AxWinFormsHost.Child = null;
            RdpWinFormControl = new RdpWfmControl();
            AxWinFormsHost.Child = RdpWinFormControl;

            //Warkaround to notify wpf that the content is changed for RdpWinFormControl
            UpdateLayout();

            // The new control takes the bounds of the old client before rdpClient is switched
            // over. Only OnDisconnected is hooked here, so teardown and loss reporting keep
            // working on the new client.
            RdpWinFormControl.Bounds = rdpClient.Bounds;
            rdpClient = RdpWinFormControl.RdpClient;
            this.rdpClient.OnDisconnected += RdpClient_OnDisconnected;
        }

        private void RdpClient_OnAuthenticationWarningDisplayed(object sender, EventArgs e)
        {
            
        }

        private void RdpClient_OnAuthenticationWarningDismissed(object sender, EventArgs e)
        {
            
        }

        private void RdpClient_OnLoginComplete(object sender, EventArgs e)
        {
            // From now on OnDisconnected treats a disconnect as the loss of a logged-in session
            // rather than a failed connect.
            this.isLoginCompleted = true;
        }

        private void RdpClient_OnConnected(object sender, EventArgs e)
        {
            // A reconnect's success is silent, and the semaphore is not involved because the
            // reconnect path never took it.
            if(!internalReconnect)
            {
                UpdateLayout(rdpClient.FullScreen);
                OnConnectionSuccess?.Invoke(this, null);
                var released = rdpConnect.Release();
                rdpConnectReleased = true;
                OnSetWaitState?.Invoke(this, false);
            }
        }

        private IntPtr FindRdpWindow()
        {
            var parentHandle = IntPtr.Zero;

            if (rdpClient != null)
            {
                // The ActiveX handle is read on the UI thread through the dispatcher, because
                // screenshots may be requested from another thread.
                parentHandle = this.Dispatcher.Invoke(()=>
                {
                    return rdpClient.Handle;
                });
                return WinapiUtils.User32.FindWindowEx(parentHandle, IntPtr.Zero, "TscShellContainerClass", FullScreenTitle);
            }
            else
            {
                return IntPtr.Zero;
            }
        }

        private IntPtr FindRdpFullScreenWindow()
        {
            var parentHandle = IntPtr.Zero;

            // Walks from the top-level full-screen container titled FullScreenTitle down through
            // two nested child windows, identified by class and title.
            parentHandle = WinapiUtils.User32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "TscShellContainerClass", FullScreenTitle);
            parentHandle = WinapiUtils.User32.FindWindowEx(parentHandle, IntPtr.Zero, "UIContainerClass", "");
            parentHandle = WinapiUtils.User32.FindWindowEx(parentHandle, IntPtr.Zero, "WFICON_CONTAINERCLASS", "WFICON_TITLE");

            return parentHandle;
        }

        private void CleanResources()
        {
            // Unhooks exactly the handlers CreateClient hooked, then disposes the hosted WinForms
            // control.
            rdpClient.OnAuthenticationWarningDismissed -= RdpClient_OnAuthenticationWarningDismissed;
            rdpClient.OnDisconnected -= RdpClient_OnDisconnected;
            rdpClient.OnAuthenticationWarningDisplayed -= RdpClient_OnAuthenticationWarningDisplayed;
            rdpClient.OnLoginComplete -= RdpClient_OnLoginComplete;
            rdpClient.OnConfirmClose -= RdpClient_OnConfirmClose;
            rdpClient.OnConnected -= RdpClient_OnConnected;
            rdpClient.OnUserNameAcquired -= RdpClient_OnUserNameAcquired;

            RdpWinFormControl.Dispose();

            if(internalReconnect)
            {
                // Both OnConfirmClose and OnDisconnected may call this method for one teardown.
                // The IsCompleted check keeps the second call from setting the result again.
                if (!disconnectCompleted.Task.IsCompleted)
                {
                    disconnectCompleted.SetResult(true);
                }

            }
            else if(sshProxyTunnel != null)
            {
                try
                {
                    sshProxyTunnel.Dispose();
                }
                catch(Exception ex)
                {
                    log.Error(ex.ToString());
                }
            }
        }

        private bool RequestClose()
        {
            // With nothing connected, teardown can proceed immediately. Otherwise only
            // controlCloseCanProceed lets DestroyClient clean up now.
            if (!IsConnected)
            {
                return true;
            }

            return rdpClient.RequestClose() == ControlCloseStatus.controlCloseCanProceed;                                   
        }

        private bool RdpClient_OnConfirmClose(object sender, IMsTscAxEvents_OnConfirmCloseEvent e)
        {
            // Cleanup runs here only for a close started by DestroyClient. The method always
            // returns true.
            if (Thread.VolatileRead(ref closeFlag) == 1)
            {
                CleanResources();
            }

            return true;
        }

        private void RdpClient_OnDisconnected(object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            // When DestroyClient is in progress, a disconnect just finishes the teardown and
            // reports nothing.
            if (Thread.VolatileRead(ref closeFlag) == 1)
            {
                CleanResources();
            }
            else
            {
                // The base reason and the extended reason together give the client's readable
                // description, which is logged and passed with OnConnectionError.
                string disconnectErrorDescription = rdpClient.GetErrorDescription((uint)e.discReason, (uint)rdpClient.ExtendedDisconnectReason);
                log.Debug("Disconnect reason: " + disconnectErrorDescription);

                // Before login completes the semaphore is released here unless OnConnected already
                // released it; after login it was already released in OnConnected.
                if (!this.isLoginCompleted)
                {
                    if (!rdpConnectReleased)
                    {
                        rdpConnectReleased = true;
                        //Release will return previous count. If count is 0 then something wrong, because we must not be able to release more
                        var semaphoreCountWhenRelease = rdpConnect.Release();
                    }

                    // These four reasons count as ordinary endings and raise OnConnectionLost. Any
                    // other reason before login, such as DNSLookupFailed, raises OnConnectionError
                    // with the description.
                    if (e.discReason != (int)DisconnectReason.LocalNotError &&
                        e.discReason != (int)DisconnectReason.ConnectionCanceled &&
                        e.discReason != (int)DisconnectReason.ClientEndedLicensingProtocol &&
                        e.discReason != (int)DisconnectReason.RemoteByUser)
                    {
                        this.OnConnectionError?.Invoke(this, disconnectErrorDescription);
                    }
                    else
                    {
                        this.OnConnectionLost?.Invoke(this, null);
                    }
                    OnSetWaitState?.Invoke(this, false);
                }
                else
                {
                    // After login, only ByServer is reported as an error. The flag also stops any
                    // later leave-full-screen event from reconnecting.
                    this.rdpClientRequestClose = true;
                    switch (e.discReason)
                    {
                        case (int)DisconnectReason.ByServer:
                            this.OnConnectionError?.Invoke(this,disconnectErrorDescription);
                            break;
                        default:
                            OnConnectionLost?.Invoke(this, null);
                            break;
                    }
                }
            }
        }

        private async Task<Tuple<string, int>> ConfigureProxyConnection()
        {
            if (!UseSshProxy)
            {
                throw new InvalidOperationException();
            }

            // The remote target is parsed exactly as for a direct connection and becomes the far
            // end of the tunnel.
            var remoteTarget = ConfigureDirectConnnection();
            sshProxyTunnel = new SshProxyTunnel
            {
                SshProxyHost = SshProxyHost,
                SshProxyPort = SshProxyPort,
                SshProxyUserName = SshProxyUserName,
                SshProxyPassword = SshProxyPassword,
                SshPublicKeyFingerPrint = SshPublicKeyFingerPrint,
                TunnelRemoteHost = remoteTarget.Item1,
                TunnelRemotePort = remoteTarget.Item2
            };

            await sshProxyTunnel.Create().ConfigureAwait(false);

            // The RDP client then dials the tunnel's local host and port instead of the real
            // server.
            return new Tuple<string, int>(sshProxyTunnel.TunnelLocalHost, sshProxyTunnel.TunnelLocalPort);
        }

        private int GetRdpPort()
        {
            // A failed parse leaves 0. For example, "" or "abc" yields 0, and that, like "0",
            // becomes 3389.
            int.TryParse(Port, out int rdpPort);

            if(rdpPort == 0)
            {
                rdpPort = DefaultRdpPort;
            }

            return rdpPort;
        }
        
        private void RdpControl_Loaded(object sender, RoutedEventArgs e)
        {
            // DPI tracking is hooked on Loaded, where the full-screen texts also get their
            // localized strings.
            AxWinFormsHost.DpiChanged += AxWinFormsHost_DpiChanged;
            FullScreenText.Text = this.localization.GetText("Translations", "FullScreenDescr1");
            SwitchText.Text = this.localization.GetText("Translations", "FullScreenDescr2");
            ClickHereButton.Content = this.localization.GetText("Translations", "FullScreenDescr3");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Looks up the top-level full-screen window by class and FullScreenTitle. At
            // Background priority it then issues three ShowWindow commands and a
            // SetForegroundWindow, 100 ms apart; the dispatcher operation is not awaited.
            IntPtr handle = WinapiUtils.User32.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "TscShellContainerClass", FullScreenTitle);

            var result = this.Dispatcher.InvokeAsync(async () =>
            {
                await System.Threading.Tasks.Task.Delay(100);
                WinapiUtils.User32.ShowWindow(handle, 0);
                await System.Threading.Tasks.Task.Delay(100);
                WinapiUtils.User32.ShowWindow(handle, 9);
                await System.Threading.Tasks.Task.Delay(100);
                WinapiUtils.User32.ShowWindow(handle, 10);
                await System.Threading.Tasks.Task.Delay(100);
                WinapiUtils.User32.SetForegroundWindow(handle);
            }, System.Windows.Threading.DispatcherPriority.Background);
        }
    }
}
