/*
 * Hosts an external application launched from a secret inside a tab and, in embedded mode,
 * re-parents its main window into the view. The constructor wires view-to-model commands,
 * model-to-view interactions and bindings, then starts RunConfiguration. That waits until a
 * non-null secret has arrived through the binding and the view has a nonzero size. Launching may
 * open an SSH tunnel, write a script to a temp file, start the process through the
 * launched-process manager, embed its window, report success and start a polling monitor.
 * CloseSession runs once, guarded by an interlocked flag, and tears down the monitor, processes,
 * tunnel, full-screen window and temp file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Logging;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Utills;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Wpf.Video;
using Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils;
using Autofac;
using MvvmCross;

namespace Zendedex.ConnectionManager.Wpf.Views.Sessions
{
    [TabPresentation(TabControl = "AppTabs", ShowInMainWindow = true, OpenNewTab = false)]
    public partial class SecretServerExternalAppSessionView : MvxWpfView
    {
        #region Constants

        /// <summary>
        /// Milliseconds that CheckProcessStarted lets WaitForInputIdle wait for the started
        /// process.
        /// </summary>
        private const int WaitForProcessStartTimeout = 5000;
        /// <summary>
        /// Milliseconds between polls in StartProcessMonitor; it is also the first delay before the
        /// first check.
        /// </summary>
        private const int WaitForProcessExitTimeout = 2000;

        #endregion

        #region Fields

        /// <summary>
        /// Each ViewToModel command wraps the view-model command chosen by the lambda in the
        /// constructor, and Execute forwards a view event to the model.
        /// </summary>
        private readonly
            ViewToModelSimpleCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            fullScreenExitedCommand;

        private
            ViewToModelCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel, string>
            connectionErrorCommand;

        private
            ViewToModelSimpleCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            connectionLostCommand;

        private
            ViewToModelSimpleCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            closeSessionCommand;

        private
            ViewToModelSimpleCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            disableFullScreenCommand;

        private
            ViewToModelSimpleCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            exitFullScreenCommand;

        private readonly
            ViewToModelSimpleCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            connectionSuccededCommand;

        /// <summary>
        /// Each ModelToView interaction pairs a view-model interaction with a local handler:
        /// CloseSession, EnterFullScreenMode, СreateScreenshot or ExitFullScreenMode.
        /// </summary>
        private
            ModelToViewSimpleInteraction<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            closeSessionInteraction;

        private
            ModelToViewSimpleInteraction<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            enterFullScreenModeInteraction;

        private
            ModelToViewInteraction<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel,
                TakeScreenshotRequest>
            takeScreenshotInteraction;

        private
            ModelToViewSimpleInteraction<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>
            exitFullScreenModeInteraction;

        /// <summary>
        /// Completed by the ExternalApplicationSecret setter with the first non-null secret. It is
        /// one of the two gates RunConfiguration waits on.
        /// </summary>
        private readonly
            TaskCompletionSource<ExternalApplicationSecret>
            secretReceived;

        /// <summary>
        /// Completed once by the LayoutUpdated handler when the view first gets a nonzero size, so
        /// embedding can use ActualWidth and ActualHeight.
        /// </summary>
        private readonly
            TaskCompletionSource<bool>
            layoutUpdated;

        private readonly ILaunchedProcessManager launchedProcessManager;

        /// <summary>
        /// Holds the RunConfiguration task that the constructor starts.
        /// </summary>
        private Task task;
        private Process process;
        /// <summary>
        /// 0 while the session is open and set to 1 once by CloseSession through Interlocked. The
        /// monitor reads it to tell a user close from a lost connection, and screenshots read it to
        /// return null after close.
        /// </summary>
        private int closeFlag;
        /// <summary>
        /// Assigned after a successful launch; CloseSession awaits it after cancelling so the loop
        /// has stopped before processes are torn down.
        /// </summary>
        private Task processMonitorTask;
        /// <summary>
        /// Set only when the secret carries FileToRun; CloseSession deletes the file.
        /// </summary>
        private string tempFileName;

        private Grid parentGrid;
        private ExternalAppSessionFullScreenWindow fullScreenWindow;
        private bool isEmbeddedMode;
        private bool isRecordAdditionalProcesses;
        private bool isRecordMultipleWindows;
        /// <summary>
        /// Handle returned by SetAsChildOfWindow when the process window is embedded.
        /// </summary>
        private IntPtr containerHandle;
        private readonly ILaunchedProcessScreenshotProvider launchedProcessScreenshotProvider;
        /// <summary>
        /// Cancelled by CloseSession; this ends the monitor's Task.Delay with
        /// OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource cancelTokenSource;

        private IMvxLog log;
        /// <summary>
        /// Main window handle captured before embedding; full-screen entry and focus handling hide
        /// it and show it again.
        /// </summary>
        private IntPtr originWindowHandle;
        /// <summary>
        /// Created in StartProcess only when the secret asks for an SSH proxy; disposed in
        /// CloseSession.
        /// </summary>
        private SshProxyTunnel sshProxyTunnel;

        #endregion

        #region Ctor

        public SecretServerExternalAppSessionView()
        {
            // Both completion sources must exist before the bindings are applied, because the
            // ExternalApplicationSecret setter that the binding calls completes secretReceived.
            secretReceived = new TaskCompletionSource<ExternalApplicationSecret>();
            layoutUpdated = new TaskCompletionSource<bool>();
            cancelTokenSource = new CancellationTokenSource();

            // The process manager comes from the Autofac lifetime scope, while the screenshot
            // provider and log provider are MvvmCross singletons.
            var scope = Mvx.IoCProvider.Resolve<ILifetimeScope>();
            launchedProcessManager = scope.Resolve<ILaunchedProcessManager>();
            launchedProcessScreenshotProvider = Mvx.IoCProvider.GetSingleton<ILaunchedProcessScreenshotProvider>();

            var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
            log = logProvider.GetLogFor<SecretServerExternalAppSessionView>();

            InitializeComponent();
            // The handler removes itself after the first layout with a nonzero size, so it fires
            // its completion source only once.
            LayoutUpdated += SecretServerExternalAppSessionView_LayoutUpdated;

            connectionErrorCommand =
                new ViewToModelCommand<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel,
                    string>(this, x => x.ConnectionErrorCommand);

            connectionLostCommand =
                new ViewToModelSimpleCommand<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(
                    this, x => x.ConnectionLostCommand);

            closeSessionCommand =
                new ViewToModelSimpleCommand<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(this, x => x.CloseCommand);

            connectionSuccededCommand =
                new ViewToModelSimpleCommand<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(
                    this, x => x.ConnectionSuccededCommand);

            disableFullScreenCommand =
                new ViewToModelSimpleCommand<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(
                    this, x => x.DisableFullScreenCommand);

            exitFullScreenCommand =
                new ViewToModelSimpleCommand<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(this, x => x.ExitFullScreenModeCommand);

            // When the view model raises CloseSessionInteraction, CloseSession runs on the view;
            // the three interactions below follow the same pattern with their named handlers.
            closeSessionInteraction =
                new ModelToViewSimpleInteraction<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>
                    (this, x => x.CloseSessionInteraction, CloseSession);

            enterFullScreenModeInteraction =
                new ModelToViewSimpleInteraction<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(this, x => x.EnterFullScreenModeInteraction,
                    EnterFullScreenMode);
            takeScreenshotInteraction =
                new ModelToViewInteraction<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel, TakeScreenshotRequest>(this, x => x.TakeScreenshotInteraction,
                    СreateScreenshot);

            exitFullScreenModeInteraction =
                new ModelToViewSimpleInteraction<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(this, x => x.ExitFullScreenModeInteraction,
                    ExitFullScreenMode);

            fullScreenExitedCommand =
                new ViewToModelSimpleCommand<SecretServerExternalAppSessionView,
                    SecretServerExternalAppSessionViewModel>(this, x => x.FullScreenModeExitedCommand);

            // IsEmbeddedMode is two-way, so the monitor setting it to false flows back to the view
            // model. The secret and recording flag only flow from the model to the view.
            this.CreateBindingSet<SecretServerExternalAppSessionView, SecretServerExternalAppSessionViewModel>()
                .Bind(this)
                .For(x => x.IsEmbeddedMode)
                .To(vm => vm.IsEmbeddedMode)
                .TwoWay()
                .Bind(this)
                .For(x => x.ExternalApplicationSecret)
                .To(vm => vm.ExternalApplicationSecret)
                .OneWay()
                .Bind(this)
                .For(x => x.IsVideoRecording)
                .To(vm => vm.IsVideoRecording)
                .OneWay()
                .Apply();

            // Started last, after the bindings are applied; it only waits on the two gates, so the
            // constructor returns before any process starts.
            task = RunConfiguration();
        }

        /// <summary>
        /// Выход из полноэкранного режима
        /// </summary>
        private void ExitFullScreenMode()
        {
            // Reverses EnterFullScreenMode. The handlers are removed before Close so
            // FullScreenWindow_OnCloseWindow, which closes the session, is no longer attached. The
            // control then goes back into stpControl.
            if (IsEmbeddedMode)
            {
                fullScreenWindow.MainGrid.Children.Remove(ExternalAppControl);
                fullScreenWindow.OnMinimizeWindow -= FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow -= FullScreenWindow_OnCloseWindow;
                Application.Current.Dispatcher.Invoke(() => { fullScreenWindow.Close(); });
                fullScreenWindow = null;
                stpControl.Children.Add(ExternalAppControl);
            }
        }

        #endregion

        #region Properties

        public bool IsEmbeddedMode
        {
            get { return isEmbeddedMode; }
            set { isEmbeddedMode = value; }
        }

        public bool IsVideoRecording { get; set; }

        public ExternalApplicationSecret ExternalApplicationSecret
        {
            // The getter always returns null; the property serves as a binding target that hands
            // the secret to secretReceived.
            get { return null; }
            set
            {
                if (value != null)
                {
                    // Only the first non-null secret is used; later values are ignored once the
                    // task has completed.
                    if (secretReceived.Task.Status != TaskStatus.RanToCompletion)
                    {
                        secretReceived.SetResult(value);
                    }
                }
            }
        }

        #endregion

        #region Private methods

        private void SecretServerExternalAppSessionView_LayoutUpdated(object sender, EventArgs e)
        {
            // A nonzero width or a nonzero height is enough to open the gate.
            if (ActualHeight > 0.0f || ActualWidth > 0.0f)
            {
                // Unsubscribing before SetResult keeps later layout passes from completing the
                // same source again.
                LayoutUpdated -= SecretServerExternalAppSessionView_LayoutUpdated;
                layoutUpdated.SetResult(true);
            }
        }

        private async Task RunConfiguration()
        {
            // ContinueWith runs LaunchProcess once both gates are done, so reading
            // secretReceived.Task.Result does not block. LaunchProcess catches its own exceptions.
            await Task.WhenAll(secretReceived.Task, layoutUpdated.Task).ContinueWith(x => LaunchProcess(secretReceived.Task.Result));
        }

        private async Task LaunchProcess(ExternalApplicationSecret secret)
        {
            try
            {
                // StartProcess may await the tunnel with ConfigureAwait(false), so the rest can
                // run off the UI thread; that is why embedding goes through Dispatcher.Invoke.
                await StartProcess(secret);
                if (IsEmbeddedMode)
                {
                    // Waiting for input-idle gives the process time to create its main window, so
                    // MainWindowHandle is populated before it is captured and re-parented.
                    await CheckProcessStarted();
                    originWindowHandle = process.MainWindowHandle;
                    Dispatcher.Invoke(() => containerHandle =
                        ExternalAppControl.SetAsChildOfWindow(process.MainWindowHandle, ActualWidth, ActualHeight));
                }

                // Success is reported in both embedded and external mode. Any exception from
                // startup, the input-idle wait or embedding is logged instead, and its message
                // goes to the model through connectionErrorCommand.
                connectionSuccededCommand.Execute();
                // Not awaited here; the task is kept so CloseSession can wait for it.
                processMonitorTask = StartProcessMonitor();
            }
            catch (Exception ex)
            {
                log.Error($"Failed to connect to application:'{secret.ProcessName}' Error: {ex}");
                connectionErrorCommand.Execute(ex.Message);
            }
        }

        private async Task StartProcess(ExternalApplicationSecret secret)
        {
            var processStartInfo = new ProcessStartInfo();
            var args = secret.ProcessArguments;

            // The tunnel is created before the arguments are finalized because its local endpoint
            // is substituted into them.
            if (secret.UseSshProxy)
            {
                sshProxyTunnel = new SshProxyTunnel
                {
                    SshProxyHost = secret.SshProxyHost,
                    SshProxyPort = secret.SshProxyPort,
                    SshProxyUserName = secret.SshProxyUserName,
                    SshProxyPassword = secret.SshProxyPassword,
                    SshPublicKeyFingerPrint = secret.SshPublicKeyFingerPrint,
                    TunnelRemoteHost = secret.TunnelRemoteHost,
                    TunnelRemotePort = secret.TunnelRemotePort
                };
                await sshProxyTunnel.Create().ConfigureAwait(false);
                if (!string.IsNullOrEmpty(args))
                {
                    args = args.Replace("127.0.0.1", sshProxyTunnel.TunnelLocalHost)
                        .Replace("127.0.0.2", sshProxyTunnel.TunnelLocalPort.ToString());
                }
            }

            if (!string.IsNullOrEmpty(secret.FileToRun))
            {
                // A new Guid makes each session's script file name unique; the name has no
                // extension.
                tempFileName =
                    Path.Combine(Path.GetTempPath(), $"CMScript-{Guid.NewGuid()}");
                File.WriteAllText(tempFileName, secret.FileToRun);
                processStartInfo.FileName = secret.ProcessName;
                // The configured process runs the script, whose path is passed as a "-file"
                // argument, with the stored arguments appended after it.
                processStartInfo.Arguments = $"-file \"{tempFileName}\" " + args;
            }
            else
            {
                processStartInfo.FileName = secret.ProcessName;
                processStartInfo.Arguments = args;
            }

            // With shell execute, all three redirections are forced off; without it, the
            // redirection settings keep their defaults.
            if (secret.UseShellExecute)
            {
                processStartInfo.UseShellExecute = true;
                processStartInfo.RedirectStandardInput = false;
                processStartInfo.RedirectStandardError = false;
                processStartInfo.RedirectStandardOutput = false;
            }
            else
            {
                processStartInfo.UseShellExecute = false;
            }

            // Runs under the secret's credentials: the domain is set only when non-empty, and the
            // working directory is fixed to the system32 path.
            if (secret.LaunchAsUser)
            {
                processStartInfo.UserName = secret.UserName;
                processStartInfo.Password = secret.Password.ToSecureString();
                if (!string.IsNullOrEmpty(secret.Domain))
                {
                    processStartInfo.Domain = secret.Domain;
                }

                processStartInfo.WorkingDirectory = @"C:\WINDOWS\system32";
                processStartInfo.LoadUserProfile = secret.LoadUserProfile;
            }

            // Both recording flags are captured here for GetProcessScreenshot to use later.
            isRecordAdditionalProcesses = !string.IsNullOrWhiteSpace(secret.AdditionalProcessesToRecord);
            isRecordMultipleWindows = secret.RecordMultipleWindows;
            // The manager receives the parsed names of additional processes to track. The Process
            // it returns is the one embedded, monitored and screenshotted.
            process = await launchedProcessManager.StartProcess(processStartInfo,
                ParseAdditionalProcesses(secret.AdditionalProcessesToRecord));
        }

        /// <summary>
        /// Конвертирует строку с именами процессов в коллекцию имен, отделенных в первоначальной строке символами "," и ";" и удаляет из них пробелы вначале и вконце 
        /// </summary>
        /// <param name="filter"></param>
        /// <returns>Возвращает распаршенную коллекцию строк</returns>
        private List<string> ParseAdditionalProcesses(string filter)
        {
            // Null or empty input yields an empty list. Otherwise " a.exe; b ,,c" gives ["a.exe",
            // "b", "c"]. Trimming runs after empty entries are removed, so a whitespace-only piece
            // such as " " in "a, ,b" stays as an empty string.
            if (string.IsNullOrEmpty(filter))
            {
                return new List<string>();
            }
            return filter.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
        }

        private async Task CheckProcessStarted()
        {
            try
            {
                // WaitForInputIdle runs on a thread-pool thread and returns false on timeout
                // without throwing. It throws InvalidOperationException when the process has no
                // message loop or has exited.
                await Task.Run(() => process.WaitForInputIdle(WaitForProcessStartTimeout));
            }
            catch (InvalidOperationException ex)
            {
                // After the exception, the code waits a second and refreshes. It rethrows only if
                // the process has really exited; a running process without a message loop is
                // accepted.
                await Task.Delay(1 * 1000);
                process.Refresh();
                if (process.HasExited)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Polls every two seconds. When the manager reports no running launched processes, the
        /// loop ends and raises connection-lost unless CloseSession set the flag. When the original
        /// process is gone but others remain, the view switches once to the multiple-processes
        /// panel.
        /// </summary>
        private async Task StartProcessMonitor()
        {
            try
            {
                var isParentProcExited = false;
                while (true)
                {
                    // Cancellation by CloseSession surfaces here as OperationCanceledException,
                    // which the empty catch below absorbs to end the loop quietly.
                    await Task.Delay(WaitForProcessExitTimeout, cancelTokenSource.Token);

                    if (launchedProcessManager.GetRunningLaunchedProcesses().Count == 0)
                    {
                        // CompareExchange with 0 and 0 is an atomic read of closeFlag; it never
                        // changes the value.
                        if (Interlocked.CompareExchange(ref closeFlag, 0, 0) != 1)
                        {
                            connectionLostCommand.Execute();
                        }

                        break;
                    }

                    // This continues while the original process id is still running. After the
                    // one-time switch, isParentProcExited keeps later polls from repeating it.
                    if (launchedProcessManager.GetRunningLaunchedProcesses().Any(p => process.Id == p) || isParentProcExited)
                    {
                        continue;
                    }

                    // The UI switch is queued at ContextIdle priority and awaited, so
                    // isParentProcExited is set before the next poll.
                    await Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The clock image appears only while recording in single-window mode.
                        if (!isRecordMultipleWindows)
                        {
                            if (IsVideoRecording)
                            {
                                imgHours.Visibility = Visibility.Visible;
                            }
                        }

                        // останавливаем вывод изображения рабочего стола CM в панель
                        IsEmbeddedMode = false;
                        // Set inside the dispatcher callback; the loop reads it on the next
                        // iteration.
                        isParentProcExited = true;
                        disableFullScreenCommand.Execute();

                        // отображаем текст и панели
                        grdMultipleProcessesAreRunning.Visibility = Visibility.Visible;
                        grdText.Visibility = Visibility.Hidden;
                        stpControl.Visibility = Visibility.Hidden;
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle, null);
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                log.Error($"Failed to monitor process. Exception={ex}");
            }
        }

        /// <summary>
        /// Закрытие окна Session
        /// </summary>
        private async void CloseSession()
        {
            // Moves the flag from 0 to 1 only if it is still 0, so a second call sees 1 and does
            // nothing.
            if (Interlocked.CompareExchange(ref closeFlag, 1, 0) != 1)
            {
                // Cancelling first stops the monitor before processes are stopped, so that
                // shutdown is not reported as a lost connection.
                cancelTokenSource.Cancel();

                if (processMonitorTask != null)
                {
                    await processMonitorTask;
                }

                try
                {
                    // Each teardown step has its own try, so one failing step is logged and the
                    // remaining ones still run.
                    await launchedProcessManager.StopProcess();
                }
                catch (Exception ex)
                {
                    log.Error($"Error occurred while closing session. Exception={ex}");
                }

                if (sshProxyTunnel != null)
                {
                    try
                    {
                        sshProxyTunnel.Dispose();
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Error occurred while closing session. Exception={ex}");
                    }
                }

                try
                {
                    // fullScreenWindow is null unless full-screen mode is active, so the
                    // null-conditional call skips it.
                    Application.Current.Dispatcher.Invoke(() => fullScreenWindow?.Close());
                }
                catch (Exception ex)
                {
                    log.Error($"Error occurred while closing session. Exception={ex}");
                }

                if (!string.IsNullOrEmpty(tempFileName))
                {
                    try
                    {
                        File.Delete(tempFileName);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Error occurred while closing session. Exception={ex}");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the screenshot as bytes. It returns null after close, when the provider returns
        /// no image, or on any exception.
        /// </summary>
        private byte[] GetProcessScreenshot()
        {
            byte[] screentshotBytes = null;
            Bitmap image = null;

            // если процесс закрыт возвращаем картинку пустую
            if (Interlocked.CompareExchange(ref closeFlag, 0, 0) == 1)
            {
                return screentshotBytes;
            }

            try
            {
                List<int> processes = new List<int>();
                // Single-window mode captures only the main process; multi-window mode captures
                // every running launched process. Additional processes are appended in either
                // case.
                if (!isRecordMultipleWindows)
                {
                    processes.Add(process.Id);
                }
                else
                {
                    //получаем только процессы, запущенные через launchedProcessManager
                    processes = launchedProcessManager.GetRunningLaunchedProcesses();
                }

                if (isRecordAdditionalProcesses)
                {
                    processes.AddRange(launchedProcessManager.GetRunningAdditionalProcesses());
                }

                // Secondary-window ids are looked up only in multi-window mode, from running
                // processes named "notepad".
                var secondarywindowProcessesIds = isRecordMultipleWindows
                    ? launchedProcessManager.GetRunningAdditionalProcessesByName(new List<string> { "notepad" })
                    : new List<int>();
                image = launchedProcessScreenshotProvider.CreateScreenshot(processes, secondarywindowProcessesIds);
                if (image != null)
                {
                    // ImageConverter serializes the Bitmap into a byte array.
                    screentshotBytes = (byte[]) new ImageConverter().ConvertTo(image, typeof(byte[]));
                }
            }
            catch (Exception ex)
            {
                log.Debug($"Failed to GetProcessScreenshot. Ex={ex}");
                screentshotBytes = null;
            }
            finally
            {
                // The Bitmap is disposed in finally on both the success and failure paths, and a
                // disposal error is only logged.
                if (image != null)
                {
                    try
                    {
                        image.Dispose();
                    }
                    catch (Exception ex)
                    {
                        log.Debug($"Can not dispose image. Ex={ex}");
                    }
                }
            }

            return screentshotBytes;
        }

        /// <summary>
        /// Returns true when IsAllBlackFast ran, with its answer in result. Returns false, with
        /// result left false, if it threw.
        /// </summary>
        private bool TryCheckIfBitmapIsMonochrome(Bitmap bitmap, out bool result)
        {
            result = false;

            try
            {
                result = bitmap.IsAllBlackFast();
                return true;
            }
            catch (Exception ex)
            {
                log.Debug($"Can not TryCheckIfBitmapIsMonochrome. Ex={ex}");
            }

            return false;
        }

        /// <summary>
        /// Переключение окна Session с таба в полноэкранный режим
        /// </summary>
        private void EnterFullScreenMode()
        {
            // если мы хотим развернуть только рабочий стол CM
            if (IsEmbeddedMode)
            {
                // A WPF element can have only one parent, so ExternalAppControl is detached from
                // its current panel before it is added to the new window's grid.
                fullScreenWindow = new ExternalAppSessionFullScreenWindow();
                var parentControl = ExternalAppControl.Parent;
                parentGrid = parentControl as Grid;

                if (parentControl is Panel parentPanel)
                {
                    parentPanel.Children.Remove(ExternalAppControl);
                }

                int i = fullScreenWindow.MainGrid.Children.Add(ExternalAppControl);
                fullScreenWindow.OnMinimizeWindow += FullScreenWindow_StateChanged;
                fullScreenWindow.OnCloseWindow += FullScreenWindow_OnCloseWindow;
                fullScreenWindow.Show();
                // The embedded window is hidden and then shown again with the default show command
                // after the full-screen window appears.
                int Res1 = User32.ShowWindow(originWindowHandle, (uint) User32.ShowWindowCommands.Hide);
                int Res = User32.ShowWindow(originWindowHandle, (uint) User32.ShowWindowCommands.ShowDefault);
            }
        }

        #endregion

        private void FullScreenWindow_LayoutUpdated(object sender, EventArgs e)
        {
            // Both dimensions must be positive before a Restore of the embedded window is queued
            // at ContextIdle priority.
            if (fullScreenWindow.ActualWidth > 0)
            {
                if (fullScreenWindow.ActualHeight > 0)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        User32.ShowWindow(originWindowHandle, (uint) User32.ShowWindowCommands.Restore);
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle,
                        null);
                }
            }
        }

        private void FullScreenWindow_OnCloseWindow(object sender, EventArgs e)
        {
            // Full screen is exited first and then the session closed, so the model leaves
            // full-screen state before closing.
            exitFullScreenCommand.Execute();
            closeSessionCommand.Execute();
        }

        private void FullScreenWindow_StateChanged(object sender, EventArgs e)
        {
            // Only a Maximized state sends the exit command; other state changes are ignored.
            if (fullScreenWindow.WindowState == WindowState.Maximized)
            {
                exitFullScreenCommand.Execute();
            }
        }

        /// <summary>
        /// Сделать скриншот
        /// </summary>
        /// <param name="request">Соержит картинку-скриншот</param>
        private void СreateScreenshot(TakeScreenshotRequest request)
        {
            // The screenshot may be null; see GetProcessScreenshot.
            request.Screenshot = GetProcessScreenshot();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no process was started or it has exited. Refresh updates the
            // cached MainWindowHandle before it is used.
            if (process != null)
            {
                if (!process.HasExited)
                {
                    process.Refresh();
                    SetWindowVisible(process.MainWindowHandle);
                }
            }
        }

        private void SetWindowVisible(IntPtr windowHandle)
        {
            User32.WINDOWPLACEMENT placement = new User32.WINDOWPLACEMENT();
            // GetWindowPlacement requires length to hold the structure size before the call.
            placement.length = Marshal.SizeOf(placement);
            var res = User32.GetWindowPlacement(windowHandle, ref placement);
            // The placement is read once and not re-read. A minimized window with the
            // restore-to-maximized flag gets two Restore calls here, then matches the minimized
            // branch below and gets a third.
            if (placement.flags == User32.WPF_RESTORETOMAXIMIZED &&
                placement.showCmd == User32.ShowWindowCommands.Minimized)
            {
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.Restore);
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.Restore);
            }

            if (placement.flags == User32.WPF_RESTORETOMAXIMIZED &&
                placement.showCmd == User32.ShowWindowCommands.Maximized)
            {
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.Maximized);
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.Maximized);
            }
            else if (placement.showCmd == User32.ShowWindowCommands.Minimized)
            {
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.Restore);
            }
            else
            {
                // A window that is neither minimized nor maximized with that flag is
                // force-minimized, restored and shown with the default command. Every path ends
                // with SetForegroundWindow.
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.ForceMinimize);
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.Restore);
                User32.ShowWindow(windowHandle, (uint) User32.ShowWindowCommands.ShowDefault);
            }

            var res2 = User32.SetForegroundWindow(windowHandle);
        }

        private void MvxWpfView_GotFocus(object sender, RoutedEventArgs e)
        {
            // On focus in embedded mode, the embedded window is hidden and shown again with the
            // default command.
            if (IsEmbeddedMode)
            {
                int Res1 = User32.ShowWindow(originWindowHandle, (uint) User32.ShowWindowCommands.Hide);
                User32.ShowWindow(originWindowHandle, (uint) User32.ShowWindowCommands.ShowDefault);
            }
        }
    }
}
