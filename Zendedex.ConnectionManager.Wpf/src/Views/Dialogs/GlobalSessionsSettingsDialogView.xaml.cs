/*
 * Lets the user choose which program is registered as the URI protocol handler, and can restart
 * the application elevated. When grid_ProtocolHandler becomes visible, the window enters a wait
 * state and CheckProtocolHandler runs on a background task. That method reads the available and
 * active handlers, builds the command-line strings and fills the combo box through the dispatcher.
 * A selection change stores the chosen command line and tells the view model whether it differs
 * from the active one; Save writes it through the protocol handler manager. The admin button goes
 * to the view model, whose close request comes back through CloseWindowInteraction to
 * ExitApplicationAction, which relaunches the program elevated.
 */
using MvvmCross;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for GlobalSessionsSettingsDialogView.xaml
    /// </summary>
    [MvxWindowPresentation(
         Identifier = nameof(GlobalSessionsSettingsDialogView),
         Modal = true
    )]
    public partial class GlobalSessionsSettingsDialogView : DialogViewBase
    {
        private readonly IErrorProcessingManager errorProcessingManager;
        private readonly IAppWaitStateManager waitStateManager;
        private Wpf.Managers.IProtocolHandlerManager protocolHandler;
        /// <summary>
        /// Holds Connection Manager's full command line, built by CheckProtocolHandler; the
        /// selection handler copies it into changedProtocolHandler.
        /// </summary>
        private string connectionManagerRegPath;
        private string ssLauncherRegPath;
        private IWaitStateScope waitScope;
        /// <summary>
        /// Holds the active handler's command line as read from the manager; it is null until
        /// CheckProtocolHandler runs, and Save writes nothing while it is null.
        /// </summary>
        private string initialProtocolHandler = null;
        /// <summary>
        /// Set only by a selection made while the combo box is enabled; if it stays null or blank,
        /// Save writes nothing.
        /// </summary>
        private string changedProtocolHandler = null;

        /// <summary>
        /// The close request from the view model is handled by ExitApplicationAction; the other two
        /// fields forward the admin button and a changed-or-not flag to the view model.
        /// </summary>
        private readonly ModelToDialogInteraction<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, CloseWindowRequest> CloseWindowInteraction;
        private readonly DialogToModelSimpleCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel> exitCommand;
        private readonly DialogToModelCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, bool> changeSettings;

        public GlobalSessionsSettingsDialogView()
        {
            // Runs first so the named controls exist before any handler touches them.
            this.InitializeComponent();

            errorProcessingManager = Mvx.IoCProvider.GetSingleton<IErrorProcessingManager>();
            waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            protocolHandler = Mvx.IoCProvider.GetSingleton<Wpf.Managers.IProtocolHandlerManager>();

            CloseWindowInteraction = new ModelToDialogInteraction<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, CloseWindowRequest>(
            this,
            vm => vm.CloseWindowInteraction,
            ExitApplicationAction);

            exitCommand = new DialogToModelSimpleCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel>(
            this,
            vm => vm.ExitCommand);

            changeSettings = new DialogToModelCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, bool>(
            this,
            vm => vm.ChangePlatformSpecificSettings);
        }

        /// <summary>
        /// The process manager and the watchdog are stopped in separate try blocks, so a failure in
        /// the first still lets the second stop and the relaunch go ahead.
        /// </summary>
        private void ExitApplicationAction(CloseWindowRequest message)
        {
            try
            {
                var processManager = Mvx.IoCProvider.GetSingleton<IProcessManager>();
                processManager.Stop();
            }
            catch { }

            try
            {
                var watchDogTask = Mvx.IoCProvider.GetSingleton<IWatchDogManager>();
                // The returned task is not awaited, so the relaunch below starts without waiting
                // for the stop to finish.
                var task = watchDogTask.Stop();
            }
            catch { }

            // The current executable is started again through the shell with the "runas" verb,
            // which asks Windows for elevation. If the user declines the prompt or the start
            // fails, the error message is shown to the user.
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.UseShellExecute = true;
            psi.WorkingDirectory = Environment.CurrentDirectory;
            psi.FileName = Process.GetCurrentProcess().MainModule.FileName;
            psi.Verb = "runas";

            try
            {
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                var errorTask = errorProcessingManager.ShowErrorMessageToUser(ex.Message);
            }
        }

        /// <summary>
        /// Maps the displayed item text to a stored command line. For example, picking the second
        /// item sets changedProtocolHandler to ssLauncherRegPath. If the item matches neither text,
        /// the previous value is kept.
        /// </summary>
        private void CmbProtocolHandlers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cmb = sender as ComboBox;

            if (cmb != null)
            {
                // Selections made while the combo box is disabled are not reported as user
                // changes.
                if (cmbProtocolHandlers.IsEnabled)
                {
                    if (cmb.SelectedItem.ToString().Contains("Connection Manager protocol handler"))
                    {
                        changedProtocolHandler = connectionManagerRegPath;
                    }
                    else if (cmb.SelectedItem.ToString().Contains("Secret Server Launcher protocol handler"))
                    {
                        changedProtocolHandler = ssLauncherRegPath;
                    }
                    // Sends true only when the chosen command line differs from the active one. If
                    // the active handler is Connection Manager's and the user picks that item
                    // again, false is sent.
                    changeSettings.Execute(!initialProtocolHandler.Equals(changedProtocolHandler));
                }
            }
        }

        private void Btn_AsAdmin_Click(object sender, RoutedEventArgs e)
        {
            exitCommand.Execute();
        }

        private void CheckProtocolHandler()
        {
            // The Connection Manager executable is expected in the same directory as the running
            // module.
            var connectionManagerPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Zendedex.ConnectionManager.exe");
            // The command line has the form "<dir>\Zendedex.ConnectionManager.exe" "--uri=%1". It
            // has to match the text returned by GetActiveProtocolHandler for the Equals
            // comparisons to detect "no change".
            connectionManagerRegPath = $"\"{connectionManagerPath}\" \"--uri=%1\"";

            bool isAdmin = false;
            // Only the first available handler is used; an empty or whitespace result means only
            // the Connection Manager entry is offered.
            string availableProtocolHandler = protocolHandler.GetAvailableProtocolHandlers().FirstOrDefault();
            initialProtocolHandler = protocolHandler.GetActiveProtocolHandler();

            if (string.IsNullOrWhiteSpace(availableProtocolHandler))
            {
                List<string> comboBoxValues = new List<string>
                {
                    "Connection Manager protocol handler",
                };

                // If Connection Manager is already active and is the only choice, its item is
                // selected and the combo box is locked. A selected index of -1 leaves nothing
                // selected.
                if (initialProtocolHandler.Contains("Zendedex.ConnectionManager.exe"))
                {
                    SetComboBoxValuesInUI(comboBoxValues, 0, false);
                    isAdmin = true;
                }
                else
                {
                    SetComboBoxValuesInUI(comboBoxValues, -1);
                }
            }
            else
            {
                // Built in the same quoted form as connectionManagerRegPath, so the Equals checks
                // can match the active handler text.
                ssLauncherRegPath = $"\"{availableProtocolHandler}\" \"--uri=%1\"";
                List<string> comboBoxValues = new List<string>
                {
                    "Connection Manager protocol handler",
                    "Secret Server Launcher protocol handler"
                };

                // The active handler is matched by substring: the Connection Manager exe name
                // gives index 0, "SSLauncher." gives index 1, and anything else gives no
                // selection.
                if (initialProtocolHandler.Contains("Zendedex.ConnectionManager.exe"))
                {
                    SetComboBoxValuesInUI(comboBoxValues, 0);
                }
                else if (initialProtocolHandler.Contains("SSLauncher."))
                {
                    SetComboBoxValuesInUI(comboBoxValues, 1);
                }
                else
                {
                    SetComboBoxValuesInUI(comboBoxValues, -1);
                }
            }

            // Both dispatcher calls are queued at the same priority and run in order, so this
            // call's IsEnabled value overrides the one set with the combo values. It stays false
            // only in the locked single-item case.
            SetVisibilitiesInUI(!isAdmin, false, false);
        }

        /// <summary>
        /// This is called from the background task, so the control changes are marshalled to the UI
        /// dispatcher at ContextIdle priority. The caller continues without waiting for them.
        /// </summary>
        private async void SetComboBoxValuesInUI(List<string> source, int selectedIndex, bool enableCombobox = true)
        {
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                cmbProtocolHandlers.ItemsSource = source;
                cmbProtocolHandlers.SelectedIndex = selectedIndex;
                cmbProtocolHandlers.IsEnabled = enableCombobox;
            }));
        }

        private async void SetVisibilitiesInUI(bool comboboxEnabled, bool textAsAdminVisible, bool buttonAsAdminVisible)
        {
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                cmbProtocolHandlers.IsEnabled = comboboxEnabled;
                tb_AsAdmin.Visibility = textAsAdminVisible ? Visibility.Visible : Visibility.Collapsed;
            }));
        }

        /// <summary>
        /// Runs each time the grid becomes visible, so the handler state is read again on every
        /// showing.
        /// </summary>
        private async void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (grid_ProtocolHandler.IsVisible)
            {
                try
                {
                    // The whole window is disabled during the check; a failure re-enables it and
                    // restores the wait state before the error message is shown.
                    IsEnabled = false;
                    waitScope =  await waitStateManager.ActivateAppWaitState();

                    // Runs off the UI thread so that reading the handlers does not block the
                    // window; UI updates go through the dispatcher helpers.
                    await Task.Run(() => { CheckProtocolHandler(); });

                    await waitStateManager.RestoreAppState(waitScope);
                    IsEnabled = true;
                }
                catch (Exception ex)
                {
                    IsEnabled = true;
                    await waitStateManager.RestoreAppState(waitScope);
                    await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                }
            }
        }

        /// <summary>
        /// Writes only when the active handler is known, a choice was made and that choice differs
        /// from the active command line.
        /// </summary>
        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (initialProtocolHandler != null)
                {
                    if (!string.IsNullOrWhiteSpace(changedProtocolHandler))
                    {
                        if (!initialProtocolHandler.Equals(changedProtocolHandler))
                        {
                            protocolHandler.SetProtocolHandler(changedProtocolHandler);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                // Marks the click as handled when the write fails, so it does not route any
                // further.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The first click on a three-state box replaces the result of the click with checked and
        /// turns the box into a two-state one, so the indeterminate state cannot be reached again.
        /// </summary>
        private void ChbDrives_Click(object sender, RoutedEventArgs e)
        {
            if (chbDrives.IsThreeState == true)
            {
                chbDrives.IsThreeState = false;
                chbDrives.IsChecked = true;
            }
        }
    }
}
