/*
 * Checks for a newer application version with AutoUpdater.NET and turns its callback into an
 * awaitable bool. CheckUpdate configures the static AutoUpdater, subscribes a one-shot handler and
 * starts the check. The handler shows a modal dialog and completes the task with true only when
 * the user accepts and the download starts. It raises OnBeforeUpdateDialog just before the dialog
 * and records through IsUpdateAvailable that an update was offered. The task can be completed only
 * once, so each instance serves a single CheckUpdate call.
 */
using AutoUpdaterDotNET;
using MvvmCross.Logging;
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;

namespace Zendedex.ConnectionManager.Wpf
{
    public class AppUpdate
    {
        /// <summary>
        /// Completed by the check handler; SetResult can succeed only once per instance.
        /// </summary>
        private readonly TaskCompletionSource<bool> updateResponseReceived;
        private readonly string updateUrl;
        private readonly IMvxLog log;
        private readonly IMvxLogProvider mvxLogProvider;
        private bool _isUpdateAvailable;
        public event EventHandler OnBeforeUpdateDialog;

        public AppUpdate(IMvxLogProvider mvxLogProvider)
        {
            updateResponseReceived = new TaskCompletionSource<bool>();
            // Appending the current ticks makes the default URL differ per instance, so a cached
            // copy of the file is not reused.
            updateUrl = "https://updates.example/app-updates/tcmupdate.xml?ms=" + DateTime.Now.Ticks;
            this.mvxLogProvider = mvxLogProvider;
            log = mvxLogProvider.GetLogFor<AppUpdate>();

            // A non-blank UpdateXmlUrl setting replaces the default entirely, with no ticks
            // appended.
            var value = ConfigurationManager.AppSettings["UpdateXmlUrl"];
            if (!string.IsNullOrWhiteSpace(value))
            {
                updateUrl = value;
            }
        }

        public async Task<bool> CheckUpdate()
        {
            // These are static settings, shared by every AutoUpdater use in the process.
            AutoUpdater.UpdateMode = Mode.Normal;
            AutoUpdater.MvxLog = log;
            AutoUpdater.UpdateFormSize = new System.Drawing.Size(800, 600);
            AutoUpdater.RunUpdateAsAdmin = false;
            AutoUpdater.DownloadPath = System.IO.Path.GetTempPath();
            // Subscribing before Start ensures the result callback cannot be missed.
            AutoUpdater.CheckForUpdateEvent += AutoUpdater_CheckForUpdateEvent1;
            AutoUpdater.Start(updateUrl);

            log.Info("Initiating update, since application version comparison signals an update on url: " + updateUrl);

            // Resumes only once the handler has set a result. If the event never fires, this await
            // never completes.
            return await updateResponseReceived.Task;
        }

        private void AutoUpdater_CheckForUpdateEvent1(UpdateInfoEventArgs args)
        {
            // Unsubscribing first keeps later AutoUpdater checks from calling back into this
            // instance.
            AutoUpdater.CheckForUpdateEvent -= new AutoUpdater.CheckForUpdateEventHandler(AutoUpdater_CheckForUpdateEvent1);
            if (args == null)
            {
                log.Info("No download information, skipping update");
                updateResponseReceived.SetResult(false);
                return;
            }

            if (!args.IsUpdateAvailable)
            {
                log.Info("Check for update received no info or error, skipping update");
                updateResponseReceived.SetResult(false);
                return;
            }

            // Listeners run before the modal dialog appears.
            OnBeforeUpdateDialog?.Invoke(this, null);
            _isUpdateAvailable = true;
            var updateDialog = new UpdateAvailableDialogView();
            if (!string.IsNullOrWhiteSpace(args.ChangelogURL))
            {
                log.Info("Message from server: " + args.ChangelogURL);
                // The ChangelogURL value is shown as message text in the dialog, not as a link.
                updateDialog.tbMessage.Text = args.ChangelogURL;
            }
            var dialogResult = updateDialog.ShowDialog();

            // The && short-circuits, so the download is attempted only after the dialog returns
            // true. A dialog closed with false or null gives false without downloading.
            if (dialogResult.HasValue && dialogResult.Value && AutoUpdater.DownloadUpdate(args))
            {
                log.Info("TCM update in progress");
                updateResponseReceived.SetResult(true);
            }
            else
            {
                log.Info("User opted not to run the update - continuing with current version of TCM");
                updateResponseReceived.SetResult(false);
            }
        }

        public bool IsUpdateAvailable => _isUpdateAvailable;
    }
}
