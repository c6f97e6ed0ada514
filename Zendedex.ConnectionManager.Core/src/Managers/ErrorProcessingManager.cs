/*
 * Routes errors and user prompts to logging and to dialogs opened through the MvvmCross navigation
 * service. Each error path writes a log entry at its own level, then awaits an error dialog
 * carrying the message; HandleException can skip the dialog and only log. The exception entry
 * points funnel into HandleException or ProcessUnhandledException, and the two prompt methods open
 * a notification dialog instead.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal class ErrorProcessingManager : IErrorProcessingManager
    {
        private readonly IMvxNavigationService _mvxNavigationService;
        private readonly IMvxLog _log;

        public ErrorProcessingManager(IMvxNavigationService mvxNavigationService, IMvxLogProvider mvxLogProvider)
        {
            _mvxNavigationService = mvxNavigationService;
            // The logger is tagged with this class's type, so entries from every method share one
            // category.
            _log = mvxLogProvider.GetLogFor<ErrorProcessingManager>();
        }

        public async Task ProcessFatalError(string message)
        {
            // This opens the same dialog as ShowErrorMessageToUser; only the log level differs.
            _log.Fatal("An unrecoverable error has occured: " + message);
            var request = new ErrorDialogRequest
            {
                Message = message
            };
            await _mvxNavigationService.Navigate<ErrorDialogViewModel, ErrorDialogRequest, bool>(request);
        }

        public async Task ShowErrorMessageToUser(string message)
        {
            _log.Error("An error has occured: " + message);
            var request = new ErrorDialogRequest
            {
                Message = message
            };
            await _mvxNavigationService.Navigate<ErrorDialogViewModel, ErrorDialogRequest, bool>(request);
        }

        public async Task ProcessUnhandledException(Exception ex)
        {
            // The whole exception, including its stack trace, goes to the log, while the dialog
            // shows only ex.Message.
            _log.Error($"An unhandled exception has occured {ex}");

            var request = new ErrorDialogRequest
            {
                Message = ex.Message
            };
            await _mvxNavigationService.Navigate<ErrorDialogViewModel, ErrorDialogRequest, bool>(request);
        }

        public Task HandleException(Exception ex, bool showPopUp)
        {
            if (showPopUp)
                return ProcessUnhandledException(ex);

            // Without a popup the exception is only logged, and the returned task is already
            // complete.
            _log.Error($"An exception has occured {ex}");
            return Task.CompletedTask;
        }

        public Task ProcessException(Exception ex, bool fatalForApp = true)
        {
            // fatalForApp is passed on as the popup flag: the default true shows the dialog, and
            // false only logs.
            return HandleException(ex, fatalForApp);
        }

        public Task ProcessExceptionWithPopup(Exception ex)
        {
            return ProcessUnhandledException(ex);
        }

        /// <summary>
        /// Every message is shown as soon as it is processed (each dialog is awaited), so none is
        /// left waiting to be dropped.
        /// </summary>
        public Task ClearAllProcessingMessages()
        {
            return Task.CompletedTask;
        }

        public async Task<bool> AskUser(string title, string message, string confirmButtonName, string cancelButtonName)
        {
            var response = await _mvxNavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest(title, null, message, null, confirmButtonName, cancelButtonName));
            // A null response yields false instead of being converted to bool.
            return response != null && response;
        }

        public async Task DisplayAlert(string title, string message, string confirmButtonName, string cancelButtonName, string alternateButtonName)
        {
            // An empty cancel name is sent as null, while the alternate name passes through
            // unchanged; the dialog's result is discarded.
            await _mvxNavigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest(title, null, message, null, confirmButtonName,
                    string.IsNullOrEmpty(cancelButtonName) ? null : cancelButtonName, alternateButtonName));
        }
    }
}
