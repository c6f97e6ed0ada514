/*
 * Partial of the configuration manager that restores a backup archive into the app data folder,
 * handles a sign-in cancelled before any application mode is set, and builds three variants of the
 * notify dialog. The import runs the archive work on a pool thread, maps the exception type to an
 * error message key, and shows at most one error notification once the work has finished. The
 * three dialog helpers navigate to the same dialog view model and differ only in titles, button
 * labels and which button flags they return.
 */
using AutoMapper;
using MvvmCross;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Exceptions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.Services;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.LocalStorage;

using System;
using System.Threading.Tasks;
using Localisation = Zendedex.ConnectionManager.Core.Resources.Localisation;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Defines a configuration manager to manage the configuration of the connection manager
    /// </summary>
    internal partial class ConfigurationManager : IConfigurationManager
    {
        /// <summary>
        /// Imports the configuration.
        /// </summary>
        /// <param name="backUp">A zip archive of configuration files.</param>
        /// <returns><c>true</c>, if configuration was imported, <c>false</c> otherwise.</returns>
        public async Task<bool> ImportConfigurationAsync(string backUp)
        {
            // Stays null on success and is set only in the catch blocks, so both the notification
            // and the return value depend on it alone.
            string errorMessageKey = null;

            try
            {
                // The open, extract and close steps run off the caller's thread, and because of
                // ConfigureAwait(false) the code after the await may resume on a pool thread.
                await Task.Run(() =>
                {
                    Backup.Open(backUp);
                    Backup.Extract(_appSettings.AppDataFolder);
                    // Reached only when Open and Extract return without throwing.
                    Backup.Close();
                }).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException)
            {
                // This handler must come before the general Exception handler, because C# rejects
                // a more specific catch placed after a broader one.
                errorMessageKey = "31508";
            }
            catch (Exception)
            {
                errorMessageKey = "31588";
            }

            if (errorMessageKey != null)
            {
                // Runs once, after the try, with the message text looked up from the key.
                await notificationManager.ShowErrorMessageToUser(errorMessageProvider.GetErrorMessageText(errorMessageKey));
            }

            // Example: extraction is denied access, the key becomes "31508", the error is shown,
            // and the method returns false.
            return errorMessageKey == null;
        }

        /// <summary>
        /// Handles a cancelled sign in while no application mode has been chosen yet.
        /// </summary>
        public async Task CancelSignIn()
        {
            // Does nothing once any application mode has been chosen.
            if (application.ApplicationMode == ApplicationMode.unknown)
            {
                // The wait state lasts until the end of the using block, so it covers the delay or
                // the publish below.
                using (var waitState = await AppWaitState.CreateWaitState(waitStateService))
                {
                    // The mode falls back to Personal.
                    application.ApplicationMode = ApplicationMode.Personal;

                    // On Mac the code waits 200 ms and publishes no SigninCanceledMessage; other
                    // platforms publish it.
                    if (application.IsMacApp)
                    {
                        await Task.Delay(200);
                    }
                    else
                    {
                        messageService.Publish(new SigninCanceledMessage(this));
                    }
                }
            }
        }

        /// <summary>
        /// Returns (confirm, alternate), where confirm is labelled as the first option and
        /// alternate as the second option.
        /// </summary>
        private async Task<(bool, bool)> ShowErrorWithOptionsToUser(string message)
        {
            var notificationResponse = await mvxNavigation.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest
                {
                    Title = Localisation.ErrorHasOccured,
                    Argument = message,
                    Message = Localisation.ButtonLabelOk,
                    Info = Localisation.ChoiceDialogInfo,
                    ConfirmButtonName = Localisation.ButtonLabelFirstOption,
                    CancelButtonName = Localisation.ButtonLabelCancel,
                    AlternateButtonName = Localisation.ButtonLabelSecondOption
                }
            );

            return (notificationResponse.ConfirmButtonSelected, notificationResponse.AlternateButtonSelected);
        }

        /// <summary>
        /// Shows only confirm and cancel buttons, with confirm labelled as the second option.
        /// </summary>
        private async Task<bool> showWarningWithConfirmationMessageToUser(string warningMessage)
        {
            var notificationResponse = await mvxNavigation.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest
                {
                    Title = Localisation.WarningHasOccured,
                    Argument = warningMessage,
                    Message = Localisation.ButtonLabelOk,
                    Info = Localisation.ConfirmationDialogInfo,
                    ConfirmButtonName = Localisation.ButtonLabelSecondOption,
                    CancelButtonName = Localisation.ButtonLabelCancel,
                    AlternateButtonName = null
                }
            );

            // Any response other than cancel counts as confirmation.
            return !notificationResponse.CancelButtonSelected;
        }

        /// <summary>
        /// Here the alternate button carries the first-option label and the confirm button the
        /// third-option label.
        /// </summary>
        private async Task<(bool, bool)> ShowErrorWithAlternateOptionsToUser(string message)
        {
            var notificationResponse = await mvxNavigation.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest
                {
                    Title = Localisation.ErrorHasOccured,
                    Argument = message,
                    Message = Localisation.ButtonLabelOk,
                    Info = Localisation.AlternateChoiceDialogInfo,
                    ConfirmButtonName = Localisation.ButtonLabelThirdOption,
                    CancelButtonName = Localisation.ButtonLabelCancel,
                    AlternateButtonName = Localisation.ButtonLabelFirstOption
                }
            );

            // The order is swapped from the first helper, so in both helpers the first item
            // belongs to the button labelled as the first option.
            return (notificationResponse.AlternateButtonSelected, notificationResponse.ConfirmButtonSelected);
        }
    }
}
