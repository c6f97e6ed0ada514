/*
 * Hosts an SSH terminal control in an application tab and links it to its view model both ways:
 * view-to-model commands report connection success, loss, errors, wait state and full-screen exit,
 * while model-to-view interactions let the view model send commands and keys, close or recreate
 * the session, toggle full screen and request screenshots. The constructor starts
 * RunSshConfiguration, which waits until the bound SshSecret setter completes two task sources. It
 * then resolves credentials on the UI dispatcher, from the secret or from a username/password
 * dialog, and connects. UserName and SecurePassword carry the chosen credentials between
 * ConfigureSshTerminal, RecreateSession and ConnectSshTerminal. Full-screen mode moves the single
 * SshControl between this view's ContentGrid and a separate window, and shows a notice in the tab
 * while the control is away.
 */
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zendedex.ConnectionManager.Common.Models;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.Utills;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Interactions;
using WinapiUtils = Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true, OpenNewTab = false)]
    public partial class SecretServerSshSessionView : MvxWpfView, IMvxSessionView
    {
        private readonly ILocalization localization;
        private readonly ISessionManager sessionManager;
        /// <summary>
        /// Commands that pass view-side events and failures to the view-model command each lambda
        /// selects; they are executed from the SshControl and full-screen handlers, and from
        /// RunSshConfiguration and ConfigureSshTerminal on failure or cancel.
        /// </summary>
        private readonly ViewToModelSimpleCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel> fullScreenExitedCommand;
        private ViewToModelCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel, string> connectionErrorCommand;
        private ViewToModelSimpleCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel> connectionLostCommand;
        private ViewToModelCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel, bool> setWaitStateCommand;
        private readonly ViewToModelSimpleCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel> connectionSuccededCommand;
        /// <summary>
        /// Each interaction hands a view-model request to the private method given as its last
        /// constructor argument, such as ExecuteCommand, CloseSession or RecreateSession.
        /// </summary>
        private ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, string[]> executeCommandInteraction;
        private ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, ConsoleKey> executeConsoleKeyInteraction;
        private ModelToViewSimpleInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel> closeSessionInteraction;
        private ModelToViewSimpleInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel> enterFullScreenModeInteraction;
        private ModelToViewSimpleInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel> exitFullScreenModeInteraction;
        private ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, TakeScreenshotRequest> takeScreenshotInteraction;
        private readonly ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, SshSecret> recreateSessionInteraction;
        /// <summary>
        /// Non-null only while in full screen: EnterFullScreenMode sets it, and ExitFullScreenMode,
        /// FullScreenWindow_StateChanged and CloseSession clear it; FocusSessionControl uses it to
        /// tell the two modes apart.
        /// </summary>
        private SshSessionFullScreenWindow fullScreenWindow;
        /// <summary>
        /// Both complete in the SshSecret setter on the first non-null secret, and
        /// RunSshConfiguration waits for both before configuring the terminal.
        /// </summary>
        private readonly TaskCompletionSource<SshSecret> secretReceived;
        private readonly TaskCompletionSource<bool> layoutUpdated;
        /// <summary>
        /// Set once the dialog has supplied credentials, so that RecreateSession keeps them instead
        /// of overwriting them from a new secret.
        /// </summary>
        private bool credentialsAskedFromUser;
        private readonly ILayoutManager layoutManager;
        /// <summary>
        /// Holds the task returned by RunSshConfiguration, which is started at the end of the
        /// constructor.
        /// </summary>
        private Task task;


        public SecretServerSshSessionView()
        {
            secretReceived = new TaskCompletionSource<SshSecret>();
            layoutUpdated = new TaskCompletionSource<bool>();
            InitializeComponent();
            Loaded += SshSessionView_Loaded;
            LayoutUpdated += SshSessionView_LayoutUpdated;
            // Resolved as singletons from the MvvmCross container; layoutManager supplies terminal
            // sizes and sessionManager shows the credential dialog.
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            sessionManager = Mvx.IoCProvider.GetSingleton<ISessionManager>();
            layoutManager = Mvx.IoCProvider.GetSingleton<ILayoutManager>();

            var set = this.CreateBindingSet<SecretServerSshSessionView, SecretServerSshSessionViewModel>();

            fullScreenExitedCommand = new ViewToModelSimpleCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel>(this, vm => vm.FullScreenModeExitedCommand);
            connectionErrorCommand = new ViewToModelCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel, string>(this, vm => vm.ConnectionErrorCommand);
            connectionLostCommand = new ViewToModelSimpleCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel>(this, vm => vm.ConnectionLostCommand);
            connectionSuccededCommand = new ViewToModelSimpleCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel>(this, vm => vm.ConnectionSuccededCommand);
            setWaitStateCommand = new ViewToModelCommand<SecretServerSshSessionView, SecretServerSshSessionViewModel, bool>(this, vm => vm.SetWaitStateCommand);

            executeCommandInteraction = new ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, string[]>(this, vm => vm.ExecuteCommandInteraction, ExecuteCommand);
            executeConsoleKeyInteraction = new ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, ConsoleKey>(this, vm => vm.ExecuteConsoleKeyInteraction, ExecuteConsoleKey);
            closeSessionInteraction = new ModelToViewSimpleInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel>(this, vm => vm.CloseSessionInteraction, CloseSession);
            enterFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel>(this, vm => vm.EnterFullScreenModeInteraction, EnterFullScreenMode);
            exitFullScreenModeInteraction = new ModelToViewSimpleInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel>(this, vm => vm.ExitFullScreenModeInteraction, ExitFullScreenMode);
            takeScreenshotInteraction = new ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, TakeScreenshotRequest>(this, vm => vm.TakeScreenshotInteraction, СreateScreenshot);
            recreateSessionInteraction = new ModelToViewInteraction<SecretServerSshSessionView, SecretServerSshSessionViewModel, SshSecret>(this, vm => vm.RecreateSecretSessionInteraction, RecreateSession);

            // One-way binding: the view model's SshSecret flows into this view's setter, and that
            // setter is what unblocks RunSshConfiguration.
            set.Bind(this).For(view => view.SshSecret).To(vm => vm.SshSecret).OneWay();
            set.Apply();

            // Started here, but it only proceeds once a secret arrives; failures inside it are
            // reported through connectionErrorCommand, not through this task.
            task = RunSshConfiguration();
        }

        public void DetachSessionControl()
        {
            // Moves keyboard focus from the terminal to the window hosting this view; nothing
            // happens if the view is not in a window.
            var mainWindow = Window.GetWindow(this);

            if (mainWindow != null)
                Keyboard.Focus(mainWindow);
        }

        public void FocusSessionControl()
        {
            // In full screen the control sits in fullScreenWindow and EnterFullScreenMode has
            // already focused it, so only the in-tab case is handled here.
            if (fullScreenWindow == null)
                SshControl.FocusClient();
        }

        public void UpdateSizeSessionControl(UserControls.DragSupportTabControl tabControl)
        {
            // With no client yet there is nothing to resize; ConnectSshTerminal sets the initial
            // size itself.
            if (SshControl.IsClientCreated)
                SshControl.SetClientSizeArea(layoutManager.GetTabContentAreaSize(tabControl));
        }
      
        public SshSecret SshSecret
        {
            // The getter always returns null, so the binding only uses the setter.
            get => null;  
            set
            {
                if (value != null)
                {
                    // Only the first non-null secret is taken. Later ones find the task already
                    // RanToCompletion and are ignored, and a null value never completes it.
                    if (secretReceived.Task.Status != TaskStatus.RanToCompletion)
                    {
                        // Completing both sources together releases Task.WhenAll in
                        // RunSshConfiguration.
                        secretReceived.SetResult(value);
                        layoutUpdated.SetResult(true);
                    }
                }
            }
        }

        private void ExecuteCommand(string[] command)
        {
            SshControl.ExecuteCommand(command);
        }

        private void ExecuteConsoleKey(ConsoleKey key)
        {
            SshControl.ExecuteConsoleKey(key);
        }

        /// <summary>
        /// Null when DataContext is not a SecretServerSshSessionViewModel.
        /// </summary>
        private SecretServerSshSessionViewModel Model => DataContext as SecretServerSshSessionViewModel;

        /// <summary>
        /// Credentials chosen by ConfigureSshTerminal or RecreateSession and read by
        /// ConnectSshTerminal; the password stays a SecureString until it is handed to the control.
        /// </summary>
        private string UserName { get; set; }
        private SecureString SecurePassword { get; set; }

        private async Task RunSshConfiguration()
        {
            // The ContinueWith callback runs off the UI thread, so the work is sent back through
            // the dispatcher because SshControl is a WPF element.
            await Task.WhenAll(
                secretReceived.Task,
                layoutUpdated.Task).ContinueWith(x =>
                {
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        // The outer await does not observe what the dispatched lambda throws, so
                        // this catch is where configuration or connection failures reach the view
                        // model, as their exception message.
                        try
                        {
                            await ConfigureSshTerminal(secretReceived.Task.Result);
                        }
                        catch (Exception ex)
                        {
                            connectionErrorCommand.Execute(ex.Message);
                        }
                    });
                });
        }

        private async Task ConfigureSshTerminal(SshSecret secret)
        {
            // Skips everything once a client exists, so a repeated call does not reconnect.
            if(!SshControl.IsClientCreated)
            {
                // Prompts unless both username and password are set, or a private key is present
                // together with a username. For example, user "root" with an empty password and no
                // key prompts; the same with a key connects directly; a blank username always
                // prompts.
                if ((string.IsNullOrWhiteSpace(secret.UserName) || string.IsNullOrWhiteSpace(secret.Password)) && !(secret.PrivateKeyBuffer != null && !string.IsNullOrWhiteSpace(secret.UserName)))
                {
                    // Ask user for credentials
                    var userPassRequest = new ConfirmUsernamePasswordRequest
                    {
                        Tag = Model.SessionId,
                        UserName = secret.UserName, //Set default user name
                    };

                    // Waits for the dialog tied to this session; Tag and the prefilled UserName
                    // are the only request fields set.
                    var usernamePasswordResponse = await sessionManager.SessionToUserInterraction<Core.Dialogs.ViewModels.ConfirmUsernamePasswordDialogViewModel, ConfirmUsernamePasswordRequest, ConfirmUsernamePasswordResponse>(Model.SessionId, userPassRequest);

                    // If the dialog is declined, the session is reported as lost and the method
                    // returns without creating a client.
                    if (usernamePasswordResponse.Result)
                    {
                        UserName = usernamePasswordResponse.UserName;
                        SecurePassword = usernamePasswordResponse.Password.ToSecureString();
                        credentialsAskedFromUser = true;
                    }
                    else
                    {
                        connectionLostCommand.Execute();
                        return;
                    }
                }
                else
                {
                    // Use secret's credentials
                    SecurePassword = secret.Password.ToSecureString();
                    UserName = secret.UserName;
                }

                await ConnectSshTerminal(secret);    
            }
        }

        private void UpdateFullScreenControlsVisibility(bool visible)
        {
            // Hidden rather than Collapsed keeps the layout space of the notice elements reserved.
            var visibility = visible ? Visibility.Visible : Visibility.Hidden;
            maskingBorder.Visibility = visibility;
            FullScreenText.Visibility = visibility;
            SwitchText.Visibility = visibility;
            ClickHereButton.Visibility = visibility;
        }

        /// <summary>
        /// Reverses EnterFullScreenMode and expects fullScreenWindow to be set. Handlers are
        /// detached before Close so the closing window no longer calls into this view. SshControl
        /// must leave the window's grid before ContentGrid can take it, because a WPF element has a
        /// single parent.
        /// </summary>
        private void ExitFullScreenMode()
        {
            fullScreenWindow.MainGrid.Children.Remove(SshControl);
            fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
            fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;
            Application.Current.Dispatcher.Invoke(() => fullScreenWindow.Close());
            fullScreenWindow = null;
            UpdateFullScreenControlsVisibility(false);
            ContentGrid.Children.Add(SshControl);
            SshControl.FocusClient();
        }

        private async Task ConnectSshTerminal(SshSecret secret)
        {
            // The client is created before any property is set, and its area is sized from the
            // layout manager.
            SshControl.CreateClient();
            SshControl.SetClientSizeArea(layoutManager.GetTabContentAreaSize(null));

            SshControl.Server = secret.ComputerName;
            SshControl.Port = secret.Port;

            SshControl.UserName = UserName;
            // The SecureString is turned back into a plain string because the control takes a
            // string password; NetworkCredential with an empty user name serves only for that
            // conversion.
            SshControl.Password = new NetworkCredential(string.Empty, SecurePassword).Password;

            SshControl.PrivateKeyBuffer = secret.PrivateKeyBuffer;
            SshControl.Passphrase = secret.Passphrase;

            // Picks the system encoding whose DisplayName equals the secret's CharacterSet; if
            // nothing matches, FirstOrDefault yields null and the control gets a null Encoding.
            SshControl.Encoding = Encoding.GetEncodings().Where(e => e.DisplayName == secret.CharacterSet)?.FirstOrDefault()?.GetEncoding(); 

            SshControl.TerminalFontSize = secret.FontSize;
            SshControl.FontFamilyName = secret.Font;

            SshControl.Tunnels = secret.Tunnels;

            SshControl.TerminalColors = secret.TerminalColors;

            // Handlers are attached before Connect so that events raised during the connect are
            // forwarded; CloseSession and RecreateSession detach the same four.
            SshControl.OnConnectionError += SshControl_OnConnectionError;
            SshControl.OnConnectionLost += SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess += SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState += SshControl_OnSetWaitState;

            await SshControl.Connect();
        }

        private void CloseSession()
        {
            // The connection handlers are detached first so that nothing from this control reaches
            // the view model once the session is closed.
            SshControl.OnConnectionError -= SshControl_OnConnectionError;
            SshControl.OnConnectionLost -= SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess -= SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState -= SshControl_OnSetWaitState;

            // When in full screen, the window is closed with its handlers removed; the control is
            // not moved back, since its client is destroyed next.
            if (fullScreenWindow != null)
            {
                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;
                Application.Current.Dispatcher.Invoke(() => fullScreenWindow.Close());
                fullScreenWindow = null;
            }
            
            SshControl.DestroyClient();   
        }

        private void EnterFullScreenMode()
        {
            // The window receives the view model's Text. The control must leave ContentGrid before
            // the window's grid can accept it.
            fullScreenWindow = new SshSessionFullScreenWindow(Model.Text);
            ContentGrid.Children.Remove(SshControl);
            fullScreenWindow.MainGrid.Children.Add(SshControl);
            fullScreenWindow.OnMinimizeWindow += FullScreenWindow_StateChanged;
            fullScreenWindow.OnCloseWindow += FullScreenWindow_OnCloseWindow;
            fullScreenWindow.Show();
            
            SshControl.FocusClient();

            // Shows the notice and button in the emptied tab while the terminal is in the other
            // window.
            UpdateFullScreenControlsVisibility(true);
        }

        private void СreateScreenshot(TakeScreenshotRequest request)
        {
            // The screenshot travels back on the request object rather than as a return value.
            request.Screenshot = SshControl.GetScreenshot();
        }

        /// <summary>
        /// Rebuilds the terminal with a fresh SshControl for a new secret without going through
        /// ConfigureSshTerminal, so the credential dialog is not shown again. Because it is async
        /// void, the interaction returns before the connect finishes.
        /// </summary>
        private async void RecreateSession(SshSecret secret)
        {
            // Releases the old control and removes it from ContentGrid before replacing it; the new
            // one takes its place before the connect is awaited.
            SshControl.OnConnectionError -= SshControl_OnConnectionError;
            SshControl.OnConnectionLost -= SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess -= SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState -= SshControl_OnSetWaitState;
            // DestroyClient is called only when a client exists, for example not after the first
            // connect was cancelled at the dialog.
            if (SshControl.IsClientCreated)
                SshControl.DestroyClient();
            ContentGrid.Children.Remove(SshControl);
            SshControl = new UserControls.SshControl();

            // Credentials typed into the dialog survive a recreate; otherwise the new secret's
            // username and password replace the old ones.
            if(!credentialsAskedFromUser)
            {
                // Refresh credentials from the secret
                SecurePassword = secret.Password.ToSecureString();
                UserName = secret.UserName;
            }

            ContentGrid.Children.Add(SshControl);
            await ConnectSshTerminal(secret);
        }

        private void SshSessionView_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the full-screen notice texts with localized strings once the view has loaded.
            FullScreenText.Text = localization.GetText("it_seems_you_are_running_in_fullscreen_mode", "sessions");
            SwitchText.Text = localization.GetText("it_seems_you_are_running_in_fullscreen_mode", "to_switch_back_to_application");
            ClickHereButton.Content = localization.GetText("it_seems_you_are_running_in_fullscreen_mode", "click_here");
        }

        private void SshSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            // Keeps listening until the view has a nonzero width or height and SshControl is
            // enabled, then unsubscribes so this handler no longer runs.
            if(ActualHeight > 0 || ActualWidth > 0)
                if(SshControl.IsEnabled)
                    LayoutUpdated -= SshSessionView_LayoutUpdated;
        }

        private void SshControl_OnConnectionSuccess(object sender, EventArgs e)
        {
            connectionSuccededCommand.Execute();
        }

        private void SshControl_OnConnectionLost(object sender, EventArgs e)
        {
            connectionLostCommand.Execute();
        }

        private void SshControl_OnConnectionError(object sender, string e)
        {
            connectionErrorCommand.Execute(e);
        }

        private void SshControl_OnSetWaitState(object sender, bool waitState)
        {
            setWaitStateCommand.Execute(waitState);
        }

        /// <summary>
        /// Closing the full-screen window is reported to the view model as a lost connection.
        /// </summary>
        private void FullScreenWindow_OnCloseWindow(object sender, EventArgs e)
        {
            connectionLostCommand.Execute();
        }

        private void FullScreenWindow_StateChanged(object sender, EventArgs e)
        {
            // Subscribed to the window's OnMinimizeWindow event. Only the Maximized state moves
            // the control back into the tab, using the same steps as ExitFullScreenMode, and tells
            // the view model through fullScreenExitedCommand; any other state leaves full screen
            // as it is.
            if (fullScreenWindow.WindowState == WindowState.Maximized)
            {
                fullScreenWindow.MainGrid.Children.Remove(SshControl);
                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;
                Application.Current.Dispatcher.Invoke(() => fullScreenWindow.Close());
                fullScreenWindow = null;
                UpdateFullScreenControlsVisibility(false);
                ContentGrid.Children.Add(SshControl);
                SshControl.FocusClient();
                fullScreenExitedCommand.Execute();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Brings the full-screen window to the foreground through its Win32 window handle.
            var handle = new System.Windows.Interop.WindowInteropHelper(fullScreenWindow).Handle;
            var result = WinapiUtils.User32.SetForegroundWindow(handle);
        }
    }
}
