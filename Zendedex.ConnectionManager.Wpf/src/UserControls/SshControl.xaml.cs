/*
 * Hosts a terminal control that connects to a remote machine over SSH with the Rebex library and
 * reports progress to its owner through events. Callers run CreateClient first, which wires the
 * terminal and a new Ssh session, then await Connect, which opens the session, logs in, starts any
 * tunnels and binds the terminal to the session. While connecting, OnFingerprintCheck checks the
 * server's host key against saved fingerprints or asks the user, and its answer decides what
 * Connect reports on failure. DestroyClient tears everything down once, guarded by closeFlag, and
 * after that GetScreenshot returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Rebex.Net;
using Rebex.TerminalEmulation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Wpf.Utills;
using CoreResources = Zendedex.ConnectionManager.Core.Resources;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for SshControl.xaml
    /// </summary>
    public partial class SshControl : UserControl
    {
        /// <summary>
        /// Default ssh port number.
        /// </summary>
        private const int DefaultPort = 22;

        #region Attributes

        /// <summary>
        /// Assigned only in CreateClient; null before that, which is what IsClientCreated reports.
        /// Most other members use it without a null check, so CreateClient must run first.
        /// </summary>
        private TerminalControl sshClient;

        private IMvxLog log;
        private readonly IAppWaitStateManager waitStateManager;
        private readonly ILocalization localization;
        private readonly IMvxNavigationService navigationService;
        private readonly IPublicKeyFingerprintStorageManager publicKeyFingerprintStorageManager;
        /// <summary>
        /// Created in CreateClient, connected and authenticated in CreateSshSession, then bound to
        /// the terminal in Connect.
        /// </summary>
        private Rebex.Net.Ssh ssh;
        /// <summary>
        /// Starts true and is set false only when the user declines an unknown host key; Connect
        /// reads it to choose between an error message and null.
        /// </summary>
        private bool fingerprintAccepted = true;
        /// <summary>
        /// 0 while the control is live, 1 once DestroyClient has started; it is read and written
        /// with Interlocked so teardown runs once even when called from several threads.
        /// </summary>
        private int closeFlag;
        /// <summary>
        /// Filled by CreateSshSession only when Tunnels is not null; DestroyClient closes each
        /// entry.
        /// </summary>
        private List<Rebex.Net.SshTunnel> sshTunnels;
        /// <summary>
        /// The pending focus request, kept so FocusClient queues at most one request at a time.
        /// </summary>
        private DispatcherOperation clientFocusOperation;
        /// <summary>
        /// Cached by GetScreenshot after the first call.
        /// </summary>
        private IntPtr sshWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Occurs when a connection error occurs.
        /// </summary>
        public event EventHandler<string> OnConnectionError;

        /// <summary>
        /// Occurs when the connection is lost.
        /// </summary>
        public event EventHandler OnConnectionLost;

        /// <summary>
        /// Occurs when connection success.
        /// </summary>
        public event EventHandler OnConnectionSuccess;

        /// <summary>
        /// Occurs when should set wait state.
        /// </summary>
        public event EventHandler<bool> OnSetWaitState;
        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether is client created.
        /// </summary>
        public bool IsClientCreated => sshClient != null;

        /// <summary>
        /// Server name.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Port number.
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// User name.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Private key file.
        /// </summary>
        public string PrivateKeyFile { get; set; }

        /// <summary>
        /// Private key buffer.
        /// </summary>
        public byte[] PrivateKeyBuffer { get; set; }

        /// <summary>
        /// Passphrase (if private key protected with passphrase).
        /// </summary>
        public string Passphrase { get; set; }

        /// <summary>
        /// User password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Terminal encoding.
        /// </summary>
        public System.Text.Encoding Encoding { get; set; }

        /// <summary>
        /// Terminal font size.
        /// </summary>
        public int TerminalFontSize { get; set; }

        /// <summary>
        /// Terminal font family.
        /// </summary>
        public string FontFamilyName { get; set; }

        /// <summary>
        /// Set SSH Tunnels that should be provisioned to the remote host
        /// </summary>
        public List<Common.Models.SshTunnel> Tunnels { get; set; }

        /// <summary>
        /// Terminal customized colors.
        /// </summary>
        public SshTerminalColors TerminalColors { get; set; } 
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SshControl" /> class.
        /// </summary>
        public SshControl()
        {
            InitializeComponent();

            // Services are resolved as singletons from the MvvmCross container, so it must be set
            // up before this control is constructed.
            var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
            log = logProvider.GetLogFor<SshControl>();
            waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            navigationService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>();
            publicKeyFingerprintStorageManager = Mvx.IoCProvider.GetSingleton<IPublicKeyFingerprintStorageManager>();
        }

        /// <summary>
        /// Creates the client.
        /// </summary>
        public void CreateClient()
        {
            // SshWinFormControl is the terminal declared in the XAML part of this class; this
            // method must run before Connect, SetClientSizeArea or the Execute methods.
            sshClient = SshWinFormControl;
            sshClient.AltKeyMode = AltKeyMode.NAvigationModifiers;
            sshClient.CursorStyle = CursorStyle.Block;
            ssh = new Rebex.Net.Ssh();
            // Attached before any connect, so host key checks during ConnectAsync go through
            // OnFingerprintCheck.
            ssh.FingerprintCheck += OnFingerprintCheck;
            sshClient.Disconnected += SshClient_Disconnected;
        }

        /// <summary>
        /// Sets the client size area.
        /// </summary>
        /// <param name="boundle">The boundle.</param>
        public void SetClientSizeArea(Rectangle boundle)
        {
            sshClient.Bounds = boundle;
        }

        /// <summary>
        /// Fills palette slots 0, 7, 11 and 9 for background, foreground, bold and underline;
        /// Connect maps the scheme colors to these same indices, so both places must change
        /// together. The constant is prepended to each stored color before ColorTranslator.FromHtml
        /// parses it.
        /// </summary>
        private TerminalPalette GetTerminalPaletteFromColors()
        {
            TerminalPalette terminalPalette = new TerminalPalette();
            
            terminalPalette.SetColor(0, ColorTranslator.FromHtml(Constants.PROTOCOL_COLORS_REGEX_IDENTIFIER + TerminalColors.BackgroundColor));
            terminalPalette.SetColor(7, ColorTranslator.FromHtml(Constants.PROTOCOL_COLORS_REGEX_IDENTIFIER + TerminalColors.ForegroundColor));
            terminalPalette.SetColor(11, ColorTranslator.FromHtml(Constants.PROTOCOL_COLORS_REGEX_IDENTIFIER + TerminalColors.BoldColor));
            terminalPalette.SetColor(9, ColorTranslator.FromHtml(Constants.PROTOCOL_COLORS_REGEX_IDENTIFIER + TerminalColors.UnderlinedColor));

            return terminalPalette;
        }

        /// <summary>
        /// Requires CreateClient. Any exception from styling, connecting, login or tunnels is
        /// logged and turned into OnConnectionError instead of being thrown to the caller.
        /// </summary>
        public async Task Connect()
        {
            // Tracks whether the wait state is still on, so the catch block turns it off only when
            // the success path has not already done so.
            bool isWaitStateSet = true;
            try
            {
                OnSetWaitState?.Invoke(this, true);
                sshClient.UseWaitCursor = true;
                if (TerminalColors != null)
                {
                    sshClient.Palette = GetTerminalPaletteFromColors();
                    sshClient.Options.ColorScheme = ColorScheme.Custom;

                    sshClient.Options.SetColorIndex(SchemeColorName.Background, 0);
                    sshClient.Options.SetColorIndex(SchemeColorName.Foreground, 7);
                    sshClient.Options.SetColorIndex(SchemeColorName.Bold, 11);
                    sshClient.Options.SetColorIndex(SchemeColorName.Underline, 9);

                    sshClient.Refresh();
                }

                // Connection and login finish before encoding, font and binding are applied.
                await CreateSshSession();

                if (Encoding != null)
                {
                    sshClient.Options.Encoding = this.Encoding;
                }

                // Font(string, float) measures the size in points.
                sshClient.Font = new Font(FontFamilyName, TerminalFontSize);
                isWaitStateSet = false;
                OnSetWaitState?.Invoke(this, false);
                sshClient.UseWaitCursor = false;
                // Binding hands the authenticated session to the terminal; it comes after the wait
                // state is cleared.
                sshClient.Bind(ssh);
                sshClient.Focus();
                OnConnectionSuccess?.Invoke(this, null);
            }
            catch (Exception ex)
            {
                log.Debug($"Error occurred while trying to establish a connection to the remote machine.\r\n{ex}");
                if (isWaitStateSet)
                {
                    OnSetWaitState?.Invoke(this, false);
                    sshClient.UseWaitCursor = false;
                }
                // When the user rejected the host key the message is null, letting subscribers
                // tell a cancellation apart from a real failure.
                string errorExceptionMessage = fingerprintAccepted ? ex.Message : null;
                OnConnectionError?.Invoke(this, errorExceptionMessage);
            }
        }

        /// <summary>
        /// Destroys the client.
        /// </summary>
        public void DestroyClient()
        {
            /* apparently calling Dispose() on an already-disposed component blows */
            if (1 == Interlocked.CompareExchange(ref closeFlag, 1, 0))
            {
                // CompareExchange sets the flag to 1 only if it was 0 and returns the old value,
                // so a repeat or concurrent call sees 1 and leaves here.
                return;
            }
            try
            {
                // Tunnels are closed first, while the session they run over is still open.
                sshTunnels?.ForEach(t => { t.Close(); });

                if (sshClient != null)
                {
                    // Unsubscribing here keeps the disconnect done below from being reported as
                    // OnConnectionLost.
                    sshClient.Disconnected -= SshClient_Disconnected;
                }

                if (ssh != null)
                {
                    if (ssh.IsConnected)
                    {
                        ssh.Disconnect();
                    }

                    // The terminal is a WinForms control and is disposed on the UI thread through
                    // the dispatcher, since DestroyClient may be called from another thread.
                    this.Dispatcher.Invoke(() => { 
                        sshClient?.Dispose(); 
                    });
                    
                    ssh.Dispose();
                }

                this.Dispatcher.Invoke(() => {
                    sshClient?.Dispose();
                });
            }
            catch (Exception dex)
            {
                // Errors are logged, not rethrown; closeFlag stays 1, so teardown is not attempted
                // again.
                log.Error(dex.ToString());
            }
        }

        /// <summary>
        /// Gets the screenshot of the SSH terminal.
        /// </summary>
        /// <returns></returns>
        public byte[] GetScreenshot()
        {
            // CompareExchange with equal values is an atomic read; once DestroyClient has run, no
            // image is produced.
            if (Interlocked.CompareExchange(ref closeFlag, 0, 0) == 1)
            {
                return null;
            }

            if (sshWindowHandle == IntPtr.Zero)
            {
                // Reading Handle on the UI thread creates the control's window handle if it does
                // not exist yet; the field keeps it so later calls skip the dispatcher.
                var handle = this.Dispatcher.Invoke(() =>
                    sshWindowHandle = sshClient.Handle);
            }

            // The painted image is disposed by the using block after ImageConverter serializes it
            // to a byte array.
            using (System.Drawing.Image image = WinFormsControlPainter.PaintControl(SshWinFormControl.Width, SshWinFormControl.Height, SshWinFormControl))
            {
                return (byte[])new ImageConverter().ConvertTo(image, typeof(Byte[]));
            }
        }

        /// <summary>
        /// Focuses the SSH client.
        /// </summary>
        public void FocusClient()
        {
            // Without a client there is nothing to focus.
            if (!IsClientCreated)
            {
                return;
            }

            // A new request is queued only when none is pending; ContextIdle is a low priority, so
            // focus is applied after the dispatcher handles more urgent work.
            if (clientFocusOperation == null || clientFocusOperation.Status == DispatcherOperationStatus.Completed)
            {
                clientFocusOperation = this.Dispatcher.BeginInvoke(new Func<bool>(sshClient.Focus), DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// Executes a command in the SSH terminal
        /// This function is async so it will not wait till the command completes but will return immedetly 
        /// (Example usage is for executing sudo commands without waiting for the code to return tho the calling function and block it)
        /// </summary>
        /// <param name="command"></param>
        public void ExecuteCommand(string[] command)
        {
            
            // The parts are joined with single spaces and followed by Return, e.g. ["sudo", "ls",
            // "-l"] is sent as "sudo ls -l" then Enter. Exceptions inside the task do not reach
            // the caller.
            Task.Run(() =>
            {
               
                string requestCommand = String.Join(" ", command);
                sshClient.Scripting.Send(requestCommand);
                sshClient.Scripting.Send(FunctionKey.Return);
            }).ConfigureAwait(false); // Invoke a call back but do not require context
        }

        /// <summary>
        /// Simulates a console key press in the SSH terminal
        /// This function is async so it will not wait till the Key pressing function completes but will return immedetly 
        /// (Example usage is for executing sudo commands without waiting for the code to return tho the calling function and block it)
        /// </summary>
        /// <param name="key"></param>
        public void ExecuteConsoleKey(ConsoleKey key)
        {
            Task.Run(() =>
            {
                // The key is always sent with Control held, e.g. ConsoleKey.C arrives as Ctrl+C.
                sshClient.Scripting.Send(key, ConsoleModifiers.Control);

            }).ConfigureAwait(false); // Invoke a call back but do not require context    
        }

        private async Task CreateSshSession()
        {
            // TryParse leaves 0 on failure, so a null, blank, non-numeric or "0" Port all fall
            // back to 22, while "2222" is used as given.
            Int32.TryParse(Port, out int port);
            if (port == 0)
            {
                port = DefaultPort;
            }
            await ssh.ConnectAsync(Server, port);
            
            // The key path is taken when either a key file or key bytes are given; otherwise only
            // the password is used.
            if(!string.IsNullOrWhiteSpace(PrivateKeyFile) || PrivateKeyBuffer != null)
            {
                await LoginUsingPrivateKeyFile();
            }
            else
            {
                await ssh.LoginAsync(UserName, Password);
            }

            if(Tunnels != null)
            {
                // One Rebex tunnel is started per model entry, after login. int.Parse throws on
                // non-numeric ports, and that exception reaches Connect's catch.
                this.sshTunnels = Tunnels.Select(t => CreateSshTunel(t)).ToList();
            }
        }

        private Rebex.Net.SshTunnel CreateSshTunel(Common.Models.SshTunnel tunnel)
        {
            // Starts an outgoing tunnel that listens on localhost at the entry's local port and
            // forwards through the session to the destination server and port.
            return this.ssh.StartOutgoingTunnel(
                "localhost", 
                int.Parse(tunnel.LocalPort), 
                tunnel.DestinationServer,
                int.Parse(tunnel.DestinationPort));
        }

        /// <summary>
        /// The key file wins over the key bytes when both are set. If the key cannot be read, or
        /// login with it fails, login is tried again with only the password, and a failure there
        /// propagates to Connect.
        /// </summary>
        private async Task LoginUsingPrivateKeyFile()
        {
            SshPrivateKey privateKey = null;
            if (!string.IsNullOrWhiteSpace(PrivateKeyFile))
            {
                try
                {
                    privateKey = new SshPrivateKey(PrivateKeyFile, Passphrase);
                }
                catch (Exception ex)
                {
                    log.Debug($"Error while trying to read SSH Private Key File \r\n{ex}");
                    privateKey = null;
                }
            }
            else if (PrivateKeyBuffer != null)
            {
                try
                {
                    privateKey = new SshPrivateKey(PrivateKeyBuffer, Passphrase);
                }
                catch (Exception ex)
                {
                    log.Debug($"Error while trying to read SSH Private Key Content \r\n{ex}");
                    privateKey = null;
                }
            }

            if (privateKey != null)
            {
                try
                {
                    // The password is passed along with the key.
                    await ssh.LoginAsync(UserName, Password, privateKey);
                }
                catch (Exception ex)
                {
                    log.Debug($"Error while trying to login with private key: will try with the password \r\n{ex}");
                    await ssh.LoginAsync(UserName, Password);
                }
            }
            else
            {
                await ssh.LoginAsync(UserName, Password);
            }
        }

        private void SshClient_Disconnected(object sender, EventArgs e)
        {
            // Raised when the terminal reports a disconnect, unless DestroyClient has already
            // removed this handler.
            OnConnectionLost?.Invoke(this, null);
        }

        /// <summary>
        /// Renders any WPF visual to a PNG file on the application's UI thread; a null target or an
        /// empty file name returns without writing. At 96 DPI pixel size equals the bounds in
        /// device-independent units, and the casts drop fractions, e.g. 100.7 becomes 100.
        /// </summary>
        public static void CreateBitmapFromVisual(Visual target, string fileName)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (target == null || string.IsNullOrEmpty(fileName))
                    return;

                Rect bounds = VisualTreeHelper.GetDescendantBounds(target);

                RenderTargetBitmap renderTarget = new RenderTargetBitmap(
                    (int)bounds.Width,
                    (int)bounds.Height,
                    96,
                    96,
                    PixelFormats.Pbgra32);

                DrawingVisual visual = new DrawingVisual();

                using (DrawingContext context = visual.RenderOpen())
                {
                    VisualBrush visualBrush = new VisualBrush(target);
                    // The brush is drawn at the origin, so any offset of the descendant bounds is
                    // not kept.
                    context.DrawRectangle(visualBrush, null, new Rect(new System.Windows.Point(), bounds.Size));
                }

                renderTarget.Render(visual);
                PngBitmapEncoder bitmapEncoder = new PngBitmapEncoder();
                bitmapEncoder.Frames.Add(BitmapFrame.Create(renderTarget));
                // File.Create overwrites an existing file of that name.
                using (Stream stm = File.Create(fileName))
                {
                    bitmapEncoder.Save(stm);
                }
            });
        }

        private void OnFingerprintCheck(object sender, SshFingerprintEventArgs e)
        {
            try
            {
                // Uses the raw Port text, not the parsed port, so a blank Port and "22" give
                // different keys, e.g. "HOST:" and "HOST:22".
                string hostLookup = string.Concat(Server, ":", Port).ToUpper();
                // Built as algorithm, key size and SHA-1 fingerprint, upper-cased so comparison
                // with the saved value ignores case.
                string fingerprint = string.Format("{0} - {1} {2}", e.ServerKey.KeyAlgorithmId, e.ServerKey.KeySize, e.Fingerprint.ToString(Rebex.Security.Certificates.SignatureHashAlgorithm.Sha1)).ToUpper();
                var savedFingerprint = publicKeyFingerprintStorageManager.Get(hostLookup);
                // A matching saved fingerprint accepts the key without asking; a mismatch or no
                // entry falls through to the prompt.
                if (!string.IsNullOrEmpty(savedFingerprint))
                {
                    if(savedFingerprint.ToUpper() == fingerprint)
                    {
                        e.Accept = true;
                        return;
                    }
                }
                
                var confirmation = new ConfirmationRequest(
                    CoreResources.PublicKeyFingerprintMessageTile,
                    Server)
                { AnotherArgument = fingerprint };

                // The dialog is opened on a thread-pool task and waited on synchronously, so this
                // handler blocks until the user answers; the response is then tested as a
                // condition.
                var result = Task.Run(() => navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(confirmation))
                    .GetAwaiter()
                    .GetResult();

                if (result)
                {
                    // Only accepted fingerprints are stored, replacing any earlier value for this
                    // host key.
                    publicKeyFingerprintStorageManager.Set(hostLookup, fingerprint);
                    e.Accept = true;
                }
                else
                {
                    e.Accept = false;
                    this.fingerprintAccepted = false;
                }
            }
            catch (Exception ex)
            {
                // Any failure in lookup or prompting rejects the key; fingerprintAccepted is left
                // as is, so Connect still reports the exception message.
                log.Debug(ex.ToString());
                // Fails on safest option then
                e.Accept = false;
            }
        }
    }
}
