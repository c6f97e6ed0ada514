/*
 * Hosts a remote desktop session in a WPF tab. The view links itself to its view model through
 * command and interaction wrappers: control events go to view model commands, and view model
 * requests go to view methods. The RdpSecret one-way binding completes two task sources, and the
 * constructor-started configuration task waits on both. It then builds and connects the RDP client
 * on the dispatcher. Later, the view model can close the session, switch full screen, take a
 * screenshot or rebuild the control with a new secret.
 */
using MvvmCross.Binding.BindingContext;
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.UserControls;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Wpf.Exceptions;
using Zendedex.ConnectionManager.Core.Interactions;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true, OpenNewTab =false)]
    public partial class SecretServerRdpSessionView : IMvxSessionView
    {
        /// <summary>
        /// Completed by the first non-null RdpSecret pushed through the binding.
        /// RunRdpConfiguration reads its result once both task sources are done.
        /// </summary>
        readonly TaskCompletionSource<RdpSecret> rdpSecretReceived = new TaskCompletionSource<RdpSecret>();
        /// <summary>
        /// Completed in the same setter call as rdpSecretReceived, so the configuration starts as
        /// soon as a secret arrives.
        /// </summary>
        readonly TaskCompletionSource<bool> layoutUpdated = new TaskCompletionSource<bool>();
        private readonly ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> fullScreenExitedCommand;
        private ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, string> connectionErrorCommand;
        private ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> connectionLostCommand;
        private ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> connectionSuccededCommand;
        private ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel,bool> setWaitStateCommand;
        private ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> closeSessionInteraction;
        private ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> enterFullScreenModeInteraction;
        private ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel> exitFullScreenModeInteraction;
        private ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, TakeScreenshotRequest> takeScreenshotInteraction;
        private readonly ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, RdpSecret> recreateSessionInteraction;
        private readonly ILayoutManager layoutManager;
        /// <summary>
        /// Window that held this view when DetachSessionControl ran. FocusSessionControl focuses it
        /// once and then clears it.
        /// </summary>
        private System.Windows.Window previousParentWindow;

        public SecretServerRdpSessionView()
        {
            // The layout manager is fetched before anything else because ConfigureRdpClient later
            // asks it for the tab content size.
            layoutManager = MvvmCross.Mvx.IoCProvider.GetSingleton<ILayoutManager>();
            InitializeComponent();
            LayoutUpdated += SecretServerRdpSessionView_LayoutUpdated;

            // The commands and interactions below are created before set.Apply(), so they exist
            // before any bound value reaches the RdpSecret setter.
            var set = this.CreateBindingSet<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>();

            connectionErrorCommand = new ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, string>(this, vm => vm.ConnectionErrorCommand);
            connectionLostCommand = new ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, vm => vm.ConnectionLostCommand);
            connectionSuccededCommand = new ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, vm => vm.ConnectionSuccededCommand);
            closeSessionInteraction = new ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, vm => vm.CloseSessionInteraction, CloseSession);
            setWaitStateCommand = new ViewToModelCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, bool>(this, vm => vm.SetWaitStateCommand);
            enterFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, vm => vm.EnterFullScreenModeInteraction, EnterFullScreenMode);
            exitFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, vm => vm.ExitFullScreenModeInteraction, ExitFullScreenMode);
            takeScreenshotInteraction = new ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, TakeScreenshotRequest>(this, vm => vm.TakeScreenshotInteraction, СreateScreenshot);
            recreateSessionInteraction = new ModelToViewInteraction<SecretServerRdpSessionView, SecretServerRdpSessionViewModel, RdpSecret>(this, vm => vm.RecreateSecretSessionInteraction, RecreateSession);
            fullScreenExitedCommand = new ViewToModelSimpleCommand<SecretServerRdpSessionView, SecretServerRdpSessionViewModel>(this, vm => vm.FullScreenModeExitedCommand);

            // One-way binding: the view model pushes its secret here, and the getter is never used
            // to read it back.
            set.Bind(this).For(x => x.RdpSecret).To(vm => vm.RdpSecret).OneWay();
            set.Apply();
            // The task is stored but not awaited. It stays pending until a secret arrives through
            // the binding.
            task = RunRdpConfiguration();
        }

        public void DetachSessionControl()
        {
            // Records the current parent window before the control is moved, so focus can later be
            // returned to it.
            previousParentWindow = System.Windows.Window.GetWindow(this);
        }

        public void FocusSessionControl()
        {
            // The stored window is focused only on the first call after a detach and is then
            // cleared. Later calls only focus the RDP client.
            if (previousParentWindow != null)
            {
                System.Windows.Input.Keyboard.Focus(previousParentWindow);
                previousParentWindow = null;
            }
            RdpControl.FocusClient();
        }

        public RdpSecret RdpSecret
        {
            // Always returns the default value; the property serves only as a write target for the
            // binding.
            get => default;
            set
            {
                // Null values from the binding are ignored, so an unset view model secret does not
                // start the connection.
                if (value != null)
                {
                    // TaskCompletionSource.SetResult throws if called twice. This check lets only
                    // the first non-null secret through, and later secrets are ignored here;
                    // RecreateSession handles replacements.
                    if (rdpSecretReceived.Task.Status != TaskStatus.RanToCompletion)
                    {
                        rdpSecretReceived.SetResult(value);
                        layoutUpdated.SetResult(true);
                    }
                }
            }
        }

        void SecretServerRdpSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            // The handler detaches itself once either dimension is positive. After that first
            // sized layout pass it does no further work.
            if (ActualHeight > 0 || ActualWidth > 0)
            {
                LayoutUpdated -= SecretServerRdpSessionView_LayoutUpdated;
            }
        }

        void ExitFullScreenMode()
        {
            RdpControl.IsFullScreen = false;
        }

        readonly Task task;
        async Task RunRdpConfiguration()
        {
            // Waits for both task sources. The continuation then moves the client setup onto the
            // application's dispatcher, because ConfigureRdpClient works with UI elements.
            await Task.WhenAll(rdpSecretReceived.Task, layoutUpdated.Task)
                .ContinueWith(_ =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(async () =>
                    {
                        await ConfigureRdpClient(rdpSecretReceived.Task.Result);
                    });
                });
        }

        /// <summary>
        /// Creates and connects the client only if the control has none. If a client already
        /// exists, it only refreshes the layout. createFullScreen is passed only by
        /// RecreateSession, to keep the previous full-screen state.
        /// </summary>
        async Task ConfigureRdpClient(RdpSecret secret, bool createFullScreen = false)
        {
            if (!RdpControl.IsClientCreated)
            {
                try
                {
                    // The client area is sized from the tab content area before the client is
                    // created.
                    RdpControl.SetClientAreaSize(layoutManager.GetTabContentAreaSize());
                    RdpControl.CreateClient();
                    // Events are subscribed right after client creation and before Connect, so
                    // errors raised during connection reach the handlers below. CloseSession
                    // removes the same five handlers.
                    RdpControl.OnConnectionError += RdpControl_OnConnectionError;
                    RdpControl.OnConnectionLost += RdpControl_OnConnectionLost;
                    RdpControl.OnConnectionSuccess += RdpControl_OnConnectionSuccess;
                    RdpControl.OnFullScreenExit += RdpControl_OnFullScreenExit;
                    RdpControl.OnSetWaitState += RdpControl_OnSetWaitState;
                    RdpControl.Domain = secret.Domain;
                    RdpControl.RunAsAdmin = secret.RunAsAdmin;
                    RdpControl.Server = secret.ComputerName;
                    RdpControl.Port = secret.Port;
                    RdpControl.UserName = secret.UserName;
                    RdpControl.FullScreenTitle =
                        (DataContext as SecretServerRdpSessionViewModel)?.Text;
                    RdpControl.Password = secret.Password.ToSecureString();
                    RdpControl.DesktopSize = secret.DesktopSize;
                    RdpControl.CustomWidth = secret.CustomWidth;
                    RdpControl.CustomHeight = secret.CustomHeight;
                    RdpControl.ColorDepth = secret.ColorDepth;
                    RdpControl.AutoExpand = secret.AutoExpand;
                    RdpControl.RedirectDrives = secret.IsLocalDrivesEnabled;
                    // Shared drives are passed only when drive redirection is on; otherwise the
                    // list is cleared to null.
                    RdpControl.SharedLocalDrives = secret.IsLocalDrivesEnabled ? secret.SharedLocalDrives : null;
                    RdpControl.RedirectPrinters = secret.IsLocalPrinterEnabled;
                    RdpControl.RedirectClipboard = secret.IsLocalClipboardEnabled;
                    RdpControl.RedirectSmartCards = secret.IsLocalSmartCardsEnabled;
                    RdpControl.AudioMode = (int)secret.Audio;
                    RdpControl.IsFullScreenReconnectRestricted = secret.IsRdpProxy;
                    RdpControl.ShortcutsMode = secret.ShortcutsMode;
                    RdpControl.UseSshProxy = secret.UseSshProxy;
                    // SSH proxy host, port, credentials and fingerprint are copied only when the
                    // proxy is enabled. Otherwise the control's existing values are left
                    // untouched.
                    if (secret.UseSshProxy)
                    {
                        RdpControl.SshProxyHost = secret.SshProxyHost;
                        RdpControl.SshProxyPort = secret.SshProxyPort;
                        RdpControl.SshProxyUserName = secret.SshProxyUserName;
                        RdpControl.SshProxyPassword = secret.SshProxyPassword;
                        RdpControl.SshPublicKeyFingerPrint = secret.SshPublicKeyFingerPrint;
                    }
                    RdpControl.CreateInFullScreen = createFullScreen;
                    await RdpControl.Connect();
                }
                catch (FingerprintMismatchException e)
                {
                    connectionErrorCommand.Execute(@"Host: " + secret.ComputerName+ Environment.NewLine +
                                                   @"Port: " + secret.Port + Environment.NewLine +
                                                   @"User: " + secret.UserName + Environment.NewLine + e.Message);
                }
                catch (Exception e)
                {
                    // Any other exception from creating, setting up or connecting the client is
                    // turned into an error message for the view model instead of propagating.
                    connectionErrorCommand.Execute(@"Host: " + secret.ComputerName + Environment.NewLine +
                                                   @"Port: " + secret.Port + Environment.NewLine +
                                                   @"User: " + secret.UserName + Environment.NewLine + e.Message);
                }
            }
            else
            {
                RdpControl.UpdateLayout();
            }
        }

        void RdpControl_OnConnectionSuccess(object sender, EventArgs e)
        {
            connectionSuccededCommand.Execute();
        }

        void RdpControl_OnConnectionLost(object sender, EventArgs e)
        {
            connectionLostCommand.Execute();
        }

        void RdpControl_OnConnectionError(object sender, string e)
        {
            // Builds the message from the control's current Server, Port and UserName rather than
            // from a secret, so it reflects what the control was configured with.
            connectionErrorCommand.Execute(@"Host: " + RdpControl.Server + Environment.NewLine +
                                           @"Port: " + RdpControl.Port + Environment.NewLine +
                                           @"User: " + RdpControl.UserName + Environment.NewLine + e);
        }

        void RdpControl_OnSetWaitState(object sender, bool waitState)
        {
            // The view model is notified first; the cursor change then applies only to the RDP
            // control.
            setWaitStateCommand.Execute(waitState);
            if (waitState)
            {
                RdpControl.Cursor = System.Windows.Input.Cursors.Wait;
            }
            else
            {
                // Setting the cursor to null lets WPF fall back to the inherited cursor instead of
                // the wait cursor.
                RdpControl.Cursor = null;
            }
        }
        
        void RdpControl_OnFullScreenExit(object sender, EventArgs e)
        {
            fullScreenExitedCommand.Execute();
        }

        void CloseSession()
        {
            // The handlers are removed before DestroyClient, so events raised while the client is
            // torn down no longer reach the view model commands.
            RdpControl.OnConnectionError -= RdpControl_OnConnectionError;
            RdpControl.OnConnectionLost -= RdpControl_OnConnectionLost;
            RdpControl.OnConnectionSuccess -= RdpControl_OnConnectionSuccess;
            RdpControl.OnFullScreenExit -= RdpControl_OnFullScreenExit;
            RdpControl.OnSetWaitState -= RdpControl_OnSetWaitState;
            RdpControl.DestroyClient();
        }

        void EnterFullScreenMode()
        {
            RdpControl.IsFullScreen = true;
        }

        void СreateScreenshot(TakeScreenshotRequest request)
        {
            // The request object carries the result back: the view model reads Screenshot from it
            // after the interaction runs.
            request.Screenshot = RdpControl.GetScreenshot();
        }

        /// <summary>
        /// Replaces the control with a fresh instance instead of reusing it. The old size and
        /// full-screen state are captured first, because the old control is dropped from the grid.
        /// </summary>
        async void RecreateSession(RdpSecret secret)
        {
            var bounds = RdpControl.RdpWinFormControl.Bounds;
            // For example, if the old session was in full screen, isFullScreen is true and
            // ConfigureRdpClient sets CreateInFullScreen on the new control.
            var isFullScreen = RdpControl.SafeIsFullScreen;
            RdpControl = new RdpControl();
            RdpControl.SetClientAreaSize(bounds);
            // The grid is cleared before the new control is added, so the new control becomes the
            // grid's only child.
            RdpGrid.Children.Clear();
            RdpGrid.Children.Add(RdpControl);
            // Unlike the initial path, this does not wait on the task sources; the new secret is
            // applied directly.
            await ConfigureRdpClient(secret, isFullScreen);
        }
    } 
}
