/*
 * Hosts an SSH terminal control inside an application tab and connects it once the view model
 * supplies connection settings. The constructor wires view-to-model commands and model-to-view
 * interactions, binds the model's SshSecret into the view, and starts a task that waits for that
 * secret before configuring and connecting the terminal on the UI thread, prompting for
 * credentials when they are incomplete. Terminal events (error, lost, success, wait state) are
 * forwarded to the model as commands. The model drives closing, screenshots, full-screen
 * switching, reconnection and sending commands or keys. Full-screen mode moves the single terminal
 * control between the tab's grid and a separate window, tracked by fullScreenWindow.
 */
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Views;
using System;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    /// <summary>
    /// Interaction logic for SshSessionView.xaml
    /// </summary>
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true, OpenNewTab = false)]
    public partial class SshSessionView : MvxWpfView, IMvxSessionView
    {
        /// <summary>
        /// Completed by the SshSecret setter with the first non-null secret; RunSshConfiguration
        /// waits on it before connecting.
        /// </summary>
        private readonly TaskCompletionSource<SshSecret> secretReceived;
        /// <summary>
        /// Completed together with secretReceived in the SshSecret setter; the configuration task
        /// waits for both.
        /// </summary>
        private readonly TaskCompletionSource<bool> layoutUpdated;
        private readonly ISessionManager sessionManager;
        private readonly ILocalization localization;
        private readonly ILayoutManager layoutManager;
        private ViewToModelCommand<SshSessionView, SshSessionViewModel, string> connectionErrorCommand;
        private readonly ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel> fullScreenExitedCommand;
        private ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel> connectionLostCommand;
        private ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel> connectionSuccededCommand;
        private ViewToModelCommand<SshSessionView, SshSessionViewModel, bool> setWaitStateCommand;
        private ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel> closeSessionInteraction;
        private readonly ModelToViewInteraction<SshSessionView, SshSessionViewModel, TakeScreenshotRequest> takeScreenshotInteraction;
        private ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel> enterFullScreenModeInteraction;
        private ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel> exitFullScreenModeInteraction;
        private ModelToViewInteraction<SshSessionView, SshSessionViewModel, string[]> executeCommandInteraction;
        private ModelToViewInteraction<SshSessionView, SshSessionViewModel, ConsoleKey> executeConsoleKeyInteraction;
        private ModelToViewInteraction<SshSessionView, SshSessionViewModel, SshSecret> recreateSessionInteraction;
        /// <summary>
        /// Holds the configuration task started in the constructor; it finishes only after a secret
        /// has been set.
        /// </summary>
        private Task task;
        /// <summary>
        /// Non-null only while the terminal is shown in the separate full-screen window;
        /// FocusSessionControl and CloseSession check it to know where the control currently lives.
        /// </summary>
        private SshSessionFullScreenWindow fullScreenWindow;


        public SshSessionView()
        {
            secretReceived = new TaskCompletionSource<SshSecret>();
            layoutUpdated = new TaskCompletionSource<bool>();

            InitializeComponent();

            Loaded += SshSessionView_Loaded;
            LayoutUpdated += SshSessionView_LayoutUpdated;

            // The services come from the MvvmCross IoC container as singletons, so every session
            // view shares the same instances.
            localization = MvvmCross.Mvx.IoCProvider.GetSingleton<ILocalization>();
            sessionManager = MvvmCross.Mvx.IoCProvider.GetSingleton<ISessionManager>();
            layoutManager = MvvmCross.Mvx.IoCProvider.GetSingleton<ILayoutManager>();

            // Each view-to-model wrapper pairs this view with the model command picked by its
            // lambda; the event handlers below call Execute on them to report terminal events.
            connectionErrorCommand = new ViewToModelCommand<SshSessionView, SshSessionViewModel, string>(
                this, model => model.ConnectionErrorCommand);
            fullScreenExitedCommand = new ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel>(
                this, model => model.FullScreenModeExitedCommand);
            connectionLostCommand = new ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel>(
                this, model => model.ConnectionLostCommand);
            connectionSuccededCommand = new ViewToModelSimpleCommand<SshSessionView, SshSessionViewModel>(
                this, model => model.ConnectionSuccededCommand);
            setWaitStateCommand = new ViewToModelCommand<SshSessionView, SshSessionViewModel, bool>(
                this, model => model.SetWaitStateCommand);

            // Each model-to-view interaction pairs a model interaction with the view method passed
            // as its last argument.
            closeSessionInteraction = new ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel>(
                this, model => model.CloseSessionInteraction, CloseSession);
            takeScreenshotInteraction = new ModelToViewInteraction<SshSessionView, SshSessionViewModel, TakeScreenshotRequest>(
                this, model => model.TakeScreenshotInteraction, СreateScreenshot);
            enterFullScreenModeInteraction = new ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel>(
                this, model => model.EnterFullScreenModeInteraction, EnterFullScreenMode);
            exitFullScreenModeInteraction = new ModelToViewSimpleInteraction<SshSessionView, SshSessionViewModel>(
                this, model => model.ExitFullScreenModeInteraction, ExitFullScreenMode);
            recreateSessionInteraction = new ModelToViewInteraction<SshSessionView, SshSessionViewModel, SshSecret>(
                this, model => model.RecreateSessionInteraction, RecreateSession);
            executeCommandInteraction = new ModelToViewInteraction<SshSessionView, SshSessionViewModel, string[]>(
                this, model => model.ExecuteCommandInteraction, ExecuteCommand);
            executeConsoleKeyInteraction = new ModelToViewInteraction<SshSessionView, SshSessionViewModel, ConsoleKey>(
                this, model => model.ExecuteConsoleKeyInteraction, ExecuteConsoleKey);

            // The one-way binding pushes the model's SshSecret into the setter below; that push is
            // what lets the pending configuration task go on.
            var set = this.CreateBindingSet<SshSessionView, SshSessionViewModel>();
            set.Bind(this).For(v => v.SshSecret).To(vm => vm.SshSecret).OneWay();
            set.Apply();

            // Started here but suspended until the secret arrives, so construction returns before
            // any connection attempt.
            task = RunSshConfiguration();
        }

        #region ISessionView

        public void DetachSessionControl()
        {
            // GetWindow returns null when the view is not in a window, in which case focus is left
            // unchanged.
            var window = Window.GetWindow(this);
            if (window != null)
                Keyboard.Focus(window);
        }

        public void FocusSessionControl()
        {
            // While in full screen the terminal lives in the other window, so focus is not moved
            // here.
            if (fullScreenWindow == null)
                SshControl.FocusClient();
        }

        public void UpdateSizeSessionControl(Zendedex.ConnectionManager.Wpf.UserControls.DragSupportTabControl tabControl)
        {
            // Resizing is skipped until the client exists; ConnectSshTerminal sets the first size
            // right after creating it.
            if (SshControl.IsClientCreated)
                SshControl.SetClientSizeArea(layoutManager.GetTabContentAreaSize(tabControl));
        }

        #endregion

        #region IMvxSessionView

        public SshSecret SshSecret
        {
            // The binding only flows into the view, so the getter is never the source of the
            // value.
            get => null;
            set
            {
                if (value != null)
                {
                    // TaskCompletionSource.SetResult throws if called twice, so only the first
                    // non-null secret is used; later ones are ignored and do not reconnect.
                    if (secretReceived.Task.Status != TaskStatus.RanToCompletion)
                    {
                        secretReceived.SetResult(value);
                        layoutUpdated.SetResult(true);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Null when the DataContext is not an SshSessionViewModel.
        /// </summary>
        private SshSessionViewModel Model => DataContext as SshSessionViewModel;
        private string UserName { get; set; }
        /// <summary>
        /// Holds the password from the prompt or the secret until ConnectSshTerminal turns it back
        /// into plain text for the control.
        /// </summary>
        private SecureString SecurePassword { get; set; }

        private async Task ConfigureSshTerminal(SshSecret secret)
        {
            // A client that already exists is left as it is, so this path creates and connects a
            // control at most once.
            if (!SshControl.IsClientCreated)
            {
                // Because && binds tighter than ||, the prompt appears when the user name is
                // blank, or when the password is blank and no private key file is set; for example
                // user "root" with an empty password and a key file connects without prompting.
                if (string.IsNullOrWhiteSpace(secret.UserName) || string.IsNullOrWhiteSpace(secret.Password)
                    && !(!string.IsNullOrWhiteSpace(secret.PrivateKeyFile) && !string.IsNullOrWhiteSpace(secret.UserName)))
                {
                    var confirmDialogRequest = new ConfirmUsernamePasswordRequest
                    {
                        Tag = Model.SessionId,
                        UserName = secret.UserName
                    };
                    // The dialog is requested through the session manager, tagged with this
                    // session's id; the awaited response carries the choice and the entered
                    // credentials.
                    var response = await sessionManager
                        .SessionToUserInterraction<ConfirmUsernamePasswordDialogViewModel, ConfirmUsernamePasswordRequest, ConfirmUsernamePasswordResponse>
                        (Model.SessionId, confirmDialogRequest);
                    // Cancelling the dialog is reported to the model as a lost connection and no
                    // client is created.
                    if (response.Result == false)
                    {
                        connectionLostCommand.Execute();
                        return;
                    }
                    else
                    {
                        UserName = response.UserName;
                        SecurePassword = response.Password.ToSecureString();
                    }
                }
                else
                {
                    SecurePassword = secret.Password.ToSecureString();
                    UserName = secret.UserName;
                }

                // User name and password come from the properties set above, while every other
                // setting is read from the secret.
                await ConnectSshTerminal(secret);
            }
        }

        private async Task ConnectSshTerminal(SshSecret secret)
        {
            // The client must exist before its size and connection settings are applied.
            SshControl.CreateClient();
            SshControl.SetClientSizeArea(layoutManager.GetTabContentAreaSize(null));

            SshControl.Server = secret.ComputerName;
            SshControl.Port = secret.Port;
            SshControl.UserName = UserName;
            // NetworkCredential converts the SecureString back to a plain string for the control's
            // Password property.
            SshControl.Password = new NetworkCredential(string.Empty, SecurePassword).Password;
            SshControl.PrivateKeyFile = secret.PrivateKeyFile;
            SshControl.Passphrase = secret.Passphrase;
            // Matches the secret's character set against each encoding's DisplayName; with no
            // match the control gets a null encoding.
            SshControl.Encoding = Encoding.GetEncodings()
                                          .Where(
                                                e => e.DisplayName
                                                      == secret.CharacterSet)
                                          .FirstOrDefault()
                                          ?.GetEncoding();
            SshControl.TerminalFontSize = secret.FontSize;
            SshControl.FontFamilyName = secret.Font;
            SshControl.Tunnels = secret.Tunnels;
            SshControl.TerminalColors = secret.TerminalColors;
            // Handlers are added on every call, which is why CloseSession and RecreateSession
            // remove them first.
            SshControl.OnConnectionError += SshControl_OnConnectionError;
            SshControl.OnConnectionLost += SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess += SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState += SshControl_OnSetWaitState;

            await SshControl.Connect();
        }

        private async Task RunSshConfiguration()
        {
            // Waits for both gates, then runs the configuration through the WPF dispatcher because
            // the terminal control is a UI element tied to its thread.
            await Task.WhenAll(secretReceived.Task, layoutUpdated.Task)
                .ContinueWith(x => { Application.Current.Dispatcher.Invoke(async () =>
                {
                    // Any failure while prompting or connecting is sent to the model as a
                    // connection error message instead of escaping the dispatcher call.
                    try
                    {
                        await ConfigureSshTerminal(secretReceived.Task.Result);
                    }
                    catch (Exception ex)
                    {
                        connectionErrorCommand.Execute(ex.Message);
                    }
                }); });
        }

        private void CloseSession()
        {
            // Handlers go first so the client being destroyed cannot report events to the model
            // after the session closes.
            SshControl.OnConnectionError -= SshControl_OnConnectionError;
            SshControl.OnConnectionLost -= SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess -= SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState -= SshControl_OnSetWaitState;
            if (fullScreenWindow != null)
            {
                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;
                // Closing goes through the dispatcher so the window is closed on the UI thread.
                Application.Current.Dispatcher.Invoke(() => fullScreenWindow.Close());
                fullScreenWindow = null;
            }

            SshControl.DestroyClient();

        }

        /// <summary>
        /// The image is written into the request object, which is how the model receives it.
        /// </summary>
        private void СreateScreenshot(TakeScreenshotRequest request)
            => request.Screenshot = SshControl.GetScreenshot();

        private void EnterFullScreenMode()
        {
            fullScreenWindow =
                new SshSessionFullScreenWindow(Model.Text);
            // A WPF element can have only one parent, so the control must leave the tab's grid
            // before it is added to the full-screen window's grid.
            ContentGrid.Children.Remove(SshControl);
            fullScreenWindow.MainGrid.Children.Add(SshControl);
            fullScreenWindow.OnMinimizeWindow += FullScreenWindow_StateChanged;
            fullScreenWindow.OnCloseWindow += FullScreenWindow_OnCloseWindow;
            fullScreenWindow.Show();
            SshControl.FocusClient();
            // Shows the tab's overlay text and button while the terminal is away in the other
            // window.
            UpdateFullScreenControlsVisibility(true);
        }

        private void ExitFullScreenMode()
        {
            // Reverses EnterFullScreenMode: the control leaves the window's grid before the window
            // closes and before it returns to the tab's grid, so it has one parent at a time.
            fullScreenWindow.MainGrid.Children.Remove(SshControl);
            fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
            fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;
            fullScreenWindow.Close();
            fullScreenWindow = null;
            UpdateFullScreenControlsVisibility(false);
            ContentGrid.Children.Add(SshControl);
            SshControl.FocusClient();
        }

        private void UpdateFullScreenControlsVisibility(bool visible)
        {
            // Hidden, unlike Collapsed, keeps the overlay elements' layout space while they are
            // not shown.
            Visibility visibility = visible ? Visibility.Visible : Visibility.Hidden;

            maskingBorder.Visibility = visibility;
            FullScreenText.Visibility = visibility;
            SwitchText.Visibility = visibility;
            ClickHereButton.Visibility = visibility;
        }

        private async void RecreateSession(SshSecret secret)
        {
            // The old control is released and leaves the grid; the new control takes its place
            // before the connection attempt is awaited.
            SshControl.OnConnectionError -= SshControl_OnConnectionError;
            SshControl.OnConnectionLost -= SshControl_OnConnectionLost;
            SshControl.OnConnectionSuccess -= SshControl_OnConnectionSuccess;
            SshControl.OnSetWaitState -= SshControl_OnSetWaitState;
            // Only a created client is destroyed; a control whose first connection never started
            // has none.
            if (SshControl.IsClientCreated)
                SshControl.DestroyClient();
            ContentGrid.Children.Remove(SshControl);
            // The new control has no handlers yet; ConnectSshTerminal subscribes them and reuses
            // the UserName and SecurePassword stored by the first configuration, taking only the
            // other settings from the new secret.
            SshControl = new UserControls.SshControl();
            ContentGrid.Children.Add(SshControl);
            await ConnectSshTerminal(secret);
        }

        /// <summary>
        /// Passes the model's command lines straight to the terminal control.
        /// </summary>
        private void ExecuteCommand(string[] command)
        {
            SshControl.ExecuteCommand(command);
        }

        private void ExecuteConsoleKey(ConsoleKey key)
        {
            SshControl.ExecuteConsoleKey(key);
        }

        private void SshSessionView_Loaded(object sender, RoutedEventArgs e)
        {
            // The overlay texts are read from the localization service each time the view is
            // loaded.
            FullScreenText.Text = localization.GetText("SessionToolbarServiceProvider.TabHintTitle", "ExitFullScreenMode");
            SwitchText.Text = localization.GetText("SessionToolbarServiceProvider.TabHintTitle", "SwitchToAnotherWindow");
            ClickHereButton.Content = localization.GetText("SessionToolbarServiceProvider.TabHintTitle", "ClickHere");
        }

        private void SshSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            // Once the view has any non-zero size and the terminal is enabled, the handler removes
            // itself so it stops running on every later layout pass.
            if (ActualHeight > 0 || ActualWidth > 0)
                if (SshControl.IsEnabled)
                    LayoutUpdated -= SshSessionView_LayoutUpdated;
        }

        /// <summary>
        /// This and the next three handlers forward terminal events to the model through the
        /// matching view-to-model commands.
        /// </summary>
        private void SshControl_OnSetWaitState(object sender, bool waitState)
        {
            setWaitStateCommand.Execute(waitState);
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

        private void FullScreenWindow_OnCloseWindow(object sender, EventArgs e)
        {
            // Closing the full-screen window is reported to the model as a lost connection.
            connectionLostCommand.Execute();
        }

        private void FullScreenWindow_StateChanged(object sender, EventArgs e)
        {
            // The control returns to the tab only when the window reports Maximized; any other
            // state leaves full screen in place.
            if (fullScreenWindow.WindowState == WindowState.Maximized)
            {
                fullScreenWindow.MainGrid.Children.Remove(SshControl);
                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;
                fullScreenWindow.Close();
                fullScreenWindow = null;
                UpdateFullScreenControlsVisibility(false);
                ContentGrid.Children.Add(SshControl);
                SshControl.FocusClient();
                // This exit starts from the window rather than the model, so the model is told
                // that full screen ended.
                fullScreenExitedCommand.Execute();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Requires fullScreenWindow to be set; its native handle is passed to the Win32
            // SetForegroundWindow call to bring that window in front, and the result is not used.
            var helper = new WindowInteropHelper(fullScreenWindow);
            var ret = Utills.WinapiUtils.User32.SetForegroundWindow(helper.Handle);
        }
    }
}
