using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Binding;
using MvvmCross.Platforms.Wpf.Views;
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Exceptions;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models; 
using Zendedex.ConnectionManager.Wpf.UserControls;
using Size = System.Windows.Size;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true,OpenNewTab = false)]
    public partial class RdpSessionView : MvxWpfView,IMvxSessionView
    {
        private readonly ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel> connectionSuccededCommand;
        private readonly ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel> fullScreenExitedCommand;
        private ViewToModelCommand<RdpSessionView, RdpSessionViewModel, string> connectionErrorCommand;
        private ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel> connectionLostCommand;
        private ViewToModelCommand<RdpSessionView, RdpSessionViewModel, bool> setWaitStateCommand;
        private ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel> closeSessionInteraction;
        private readonly ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, TakeScreenshotRequest> takeScreenshotInteraction;
        private ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel> enterFullScreenModeInteraction;
        private ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel> exitFullScreenModeInteraction;
        private readonly ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, RdpSecret> recreateSessionInteraction;
        private readonly TaskCompletionSource<RdpSecret> rdpSecretReceived;
        private readonly TaskCompletionSource<bool> layoutUpdated;
        private readonly ILayoutManager layoutManager;
        private Window previousParentWindow;
        private Task task;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdpSessionView"/> class.
        /// </summary>
        public RdpSessionView()
        {
            // Configuration starts only after both of these complete. The RdpSecret setter
            // completes both together, so in practice the first non-null secret starts it.
            rdpSecretReceived = new TaskCompletionSource<RdpSecret>();
            layoutUpdated = new TaskCompletionSource<bool>();
            layoutManager = Mvx.IoCProvider.GetSingleton<ILayoutManager>(); 
            InitializeComponent();
            LayoutUpdated += RdpSessionView_LayoutUpdated;
            var set = this.CreateBindingSet<RdpSessionView, RdpSessionViewModel>();
            connectionSuccededCommand = new ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel>(this, vm => vm.ConnectionSuccededCommand);
            connectionErrorCommand = new ViewToModelCommand<RdpSessionView, RdpSessionViewModel, string>(this, vm => vm.ConnectionErrorCommand);
            connectionLostCommand = new ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel>(this, vm => vm.ConnectionLostCommand);
            setWaitStateCommand = new ViewToModelCommand<RdpSessionView, RdpSessionViewModel, bool>(this, vm => vm.SetWaitStateCommand);
            closeSessionInteraction = new ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel>(this, vm => vm.CloseSessionInteraction, CloseSession);
            takeScreenshotInteraction = new ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, TakeScreenshotRequest>(this, vm => vm.TakeScreenshotInteraction, СreateScreenshot);
            enterFullScreenModeInteraction = new ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel>(this, vm => vm.EnterFullScreenModeInteraction, EnterFullScreenMode);
            exitFullScreenModeInteraction = new ModelToViewSimpleInteraction<RdpSessionView, RdpSessionViewModel>(this, vm => vm.ExitFullScreenModeInteraction, ExitFullScreenMode);
            recreateSessionInteraction = new ModelToViewInteraction<RdpSessionView, RdpSessionViewModel, RdpSecret>(this, vm => vm.RecreateSessionInteraction, RecreateSession);
            fullScreenExitedCommand = new ViewToModelSimpleCommand<RdpSessionView, RdpSessionViewModel>(this, vm => vm.FullScreenModeExitedCommand);
            set.Bind(this).For(v => v.RdpSecret).To(vm => vm.RdpSecret).OneWay();
            set.Apply();
            // The task is stored and not awaited, so the constructor returns right away and the
            // session connects later.
            task = RunRdpConfiguration();
        }

        /// <summary>
        /// Detaches the session control. Saves reference to parent window. 
        /// This needed for sets window as active after focus remove from session control.
        /// </summary>
        public void DetachSessionControl()
        {
            previousParentWindow = Window.GetWindow(this);
        }

        /// <summary>
        /// Focuses the session control. Sets saved window as active and focuses session control.
        /// The null assignment eliminates exceptions for double-handling events.
        /// </summary>
        public void FocusSessionControl()
        {
            // The window saved by DetachSessionControl is given keyboard focus and then cleared. A
            // repeated event then skips this step and only focuses the client.
            if (previousParentWindow != null)
            {
                var result = Keyboard.Focus(previousParentWindow);
                previousParentWindow = null;
            }
            RdpControl.FocusClient();
        }

        /// <summary>
        /// Gets or sets the RDP secret.
        /// </summary>
        /// <remarks>Do not change the return type: this is being used to set data to this control.</remarks>
        public RdpSecret RdpSecret
        {
            // The binding is OneWay from the view model, so only the setter is used. The getter
            // always returns null so the secret is never read back out of the view.
            get { return null; }
            set
            {
                if (value != null)
                {
                    // SetResult throws if called a second time. This guard makes only the first
                    // non-null secret count, and later rebinds are ignored. Once the client
                    // exists, a changed secret has no effect here; only RecreateSession applies a
                    // new one.
                    if (rdpSecretReceived.Task.Status != TaskStatus.RanToCompletion)
                    {
                        rdpSecretReceived.SetResult(value);
                        layoutUpdated.SetResult(true);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the RDP configuration.
        /// </summary>
        private async Task RunRdpConfiguration()
        {
            await Task.WhenAll(new Task[] { rdpSecretReceived.Task, layoutUpdated.Task }).ContinueWith(x =>
             {
                 // The ContinueWith callback runs on a thread pool thread, so control creation has
                 // to go back to the UI thread through the dispatcher. Invoke with an async lambda
                 // returns at the lambda's first await, not when the connection finishes.
                 Application.Current.Dispatcher.Invoke(async () =>
                 {
                     await ConfigureRdpClient(rdpSecretReceived.Task.Result);
                 });
             });
        }

        /// <summary>
        /// Configures the RDP client with the specified secret.
        /// </summary>
        /// <param name="secret">The secret.</param>
        /// <param name="createInFullScreen">createInFullScreen.</param>
        private async Task ConfigureRdpClient(RdpSecret secret, bool createInFullScreen = false)
        {
            // A second call while a client exists only refreshes layout. Its secret and
            // createInFullScreen arguments are ignored.
            if (RdpControl.IsClientCreated)
            {
                RdpControl.UpdateLayout();
                return;
            }
            try
            {
                // The client area size has to be set before CreateClient so the client is created
                // at the tab's content size.
                RdpControl.SetClientAreaSize(layoutManager.GetTabContentAreaSize());
                RdpControl.CreateClient();
                // Handlers are attached before any property is set or Connect is awaited, so
                // events raised during connection reach the view model.
                RdpControl.OnConnectionError += RdpControl_OnConnectionError;
                RdpControl.OnConnectionLost += RdpControl_OnConnectionLost;
                RdpControl.OnConnectionSuccess += RdpControl_OnConnectionSuccess;
                RdpControl.OnFullScreenExit += RdpControl_OnFullScreenExit;
                RdpControl.OnSetWaitState += RdpControl_OnSetWaitState;
                RdpControl.Server = secret.ComputerName;
                RdpControl.Port = secret.Port;
                RdpControl.UserName = secret.UserName;
                // This is null when DataContext is not an RdpSessionViewModel.
                RdpControl.FullScreenTitle = (DataContext as RdpSessionViewModel)?.Text;
                // The stored password is converted to a SecureString before it is handed to the
                // control.
                RdpControl.Password = secret.Password.ToSecureString();
                RdpControl.DesktopSize = secret.DesktopSize;
                RdpControl.ColorDepth = secret.ColorDepth;
                RdpControl.AutoExpand = secret.AutoExpand;
                RdpControl.RedirectDrives = secret.IsLocalDrivesEnabled;
                RdpControl.SharedLocalDrives = secret.SharedLocalDrives;
                RdpControl.RedirectPrinters = secret.IsLocalPrinterEnabled;
                RdpControl.RedirectClipboard = secret.IsLocalClipboardEnabled;
                // The audio enum is passed as its underlying integer value.
                RdpControl.AudioMode = (int)secret.Audio;
                RdpControl.AudioRecording = secret.IsRecordAudio;
                RdpControl.IsFullScreenReconnectRestricted = secret.IsRdpProxy;
                RdpControl.ShortcutsMode = secret.ShortcutsMode;
                // This is false on first creation. RecreateSession passes the previous control's
                // full-screen state so the new session opens the same way.
                RdpControl.CreateInFullScreen = createInFullScreen;
                await RdpControl.Connect();
            }
            catch (FingerprintMismatchException ex)
            {
                // Example message: Cannot connect to "srv"Port="3389"UserName="bob, then a new
                // line with Error: text. Both catch branches report the failure to the view model
                // instead of throwing.
                connectionErrorCommand.Execute(@"Cannot connect to """ + secret.ComputerName + @"""" + @"Port=""" + secret.Port + @"""" + @"UserName=""" + secret.UserName + Environment.NewLine + @"Error: " + ex.Message);
            }
            catch (Exception ex)
            {
                connectionErrorCommand.Execute(@"Cannot connect to """ + secret.ComputerName + @"""" + @"Port=""" + secret.Port + @"""" + @"UserName=""" + secret.UserName + Environment.NewLine + @"Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles the LayoutUpdated event of the RdpSessionView control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RdpSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            // Once the view has any non-zero size, the handler detaches itself. After that it
            // never runs again.
            if (ActualHeight > 0 || ActualWidth > 0)
            {
                LayoutUpdated -= RdpSessionView_LayoutUpdated;
            }
        }

        /// <summary>
        /// Handles the OnSetWaitState event of the RdpControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="waitState">if set to <c>true</c> [wait state].</param>
        private void RdpControl_OnSetWaitState(object sender, bool waitState)
        {
            // The view model is told about the wait state first. Setting the cursor to null
            // afterwards lets the control fall back to its inherited cursor.
            setWaitStateCommand.Execute(waitState);
            if (waitState)
            {
                RdpControl.Cursor = Cursors.Wait;
                return;
            }
            RdpControl.Cursor = null;
        }

        /// <summary>
        /// Handles the OnFullScreenExit event of the RdpControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RdpControl_OnFullScreenExit(object sender, EventArgs e)
        {
            fullScreenExitedCommand.Execute();
        }

        /// <summary>
        /// Handles the OnConnectionSuccess event of the RdpControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RdpControl_OnConnectionSuccess(object sender, EventArgs e)
        {
            connectionSuccededCommand.Execute();
        }

        /// <summary>
        /// Handles the OnConnectionLost event of the RdpControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void RdpControl_OnConnectionLost(object sender, EventArgs e)
        {
            connectionLostCommand.Execute();
        }

        /// <summary>
        /// Handles the OnConnectionError event of the RdpControl control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="string"/> instance containing the event data.</param>
        private void RdpControl_OnConnectionError(object sender, string e)
        {
            // The message uses the values currently set on the control, in the same format as the
            // catch blocks in ConfigureRdpClient.
            connectionErrorCommand.Execute(@"Cannot connect to """ + RdpControl.Server + @"""" + @"Port=""" + RdpControl.Port + @"""" + @"UserName=""" + RdpControl.UserName + Environment.NewLine + @"Error: " + e);
        }

        /// <summary>
        /// Closes the session.
        /// </summary>
        private void CloseSession()
        {
            // Handlers are removed before DestroyClient so events raised while the client is torn
            // down do not reach the view model.
            RdpControl.OnConnectionError -= RdpControl_OnConnectionError;
            RdpControl.OnConnectionLost -= RdpControl_OnConnectionLost;
            RdpControl.OnConnectionSuccess -= RdpControl_OnConnectionSuccess;
            RdpControl.OnFullScreenExit -= RdpControl_OnFullScreenExit;
            RdpControl.OnSetWaitState -= RdpControl_OnSetWaitState;
            RdpControl.DestroyClient();
        }
        
        /// <summary>
        /// Enters the full screen mode.
        /// </summary>
        private void EnterFullScreenMode()
        {
            RdpControl.IsFullScreen = true;
        }

        /// <summary>
        /// Exits the full screen mode.
        /// </summary>
        private void ExitFullScreenMode()
        {
            RdpControl.IsFullScreen = false;
        }

        /// <summary>
        /// Сreates the screenshot.
        /// </summary>
        /// <param name="request">The request.</param>
        private void СreateScreenshot(TakeScreenshotRequest request)
        {
            // The screenshot is returned by filling in the request object the view model passed
            // in.
            request.Screenshot = RdpControl.GetScreenshot();
        }

        /// <summary>
        /// Recreates the session.
        /// </summary>
        /// <param name="secret">The secret.</param>
        private async void RecreateSession(RdpSecret secret)
        {
            // Size and full-screen state must be read before the field is replaced, because the
            // old control is dropped right after.
            var size = RdpControl.RdpWinFormControl.Bounds;
            var fullScreenState = RdpControl.SafeIsFullScreen;
            // This reassigns the field generated from the XAML name, so every later member call
            // goes to the new control.
            RdpControl = new RdpControl();
            RdpControl.SetClientAreaSize(size);
            // The old control is removed from the grid before the new one is added, so RdpGrid
            // always holds exactly one control.
            RdpGrid.Children.Clear();
            RdpGrid.Children.Add(RdpControl);
            // Errors are caught and reported inside ConfigureRdpClient, which matters here because
            // an async void method has no caller to catch them.
            await ConfigureRdpClient(secret,fullScreenState);
        }
    } 
}
