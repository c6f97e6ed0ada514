/*
 * Points local data storage at a new directory chosen by the user. SetDataStorageLocation either
 * adopts a storage file already in that directory, inspecting it and possibly importing older
 * data, or copies the compatibility files there from the current AppDataFolder and switches only
 * if the copy succeeds. Switching closes the open data file, sets local mode and the new folder,
 * unloads the external tool, storage and secret-server providers, shows a notification and reloads
 * configuration. The file helpers run on the thread pool and report failures to the user,
 * returning false instead of throwing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Autofac;
using AutoMapper;
using MvvmCross;
using MvvmCross.Navigation;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.Validation;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        public async Task SetDataStorageLocation(string directoryPath)
        {
            var localStorageFile = Path.Combine(directoryPath, _connectionsAppState.LocalStorageFileName);
            if (File.Exists(localStorageFile))
            {
                // When both flags are true, the switch finishes before the import, so
                // ImportLocalData runs with AppDataFolder already set to directoryPath. When both
                // are false, nothing changes.
                var (alreadyExists, containsOldData) = await InspectExistingStorageAsync(localStorageFile).ConfigureAwait(false);
                if (alreadyExists)
                {
                    await SwitchToLocalStorage(directoryPath).ConfigureAwait(false);
                }
                if (containsOldData)
                {
                    await ImportLocalData(directoryPath, true).ConfigureAwait(false);
                }
            }
            else
            {
                // The copy reads from the current AppDataFolder, so it must run before
                // SwitchToLocalStorage replaces that folder. If the copy fails, the mode and
                // folder stay as they were.
                if (await MoveLocalConfigFiles(directoryPath).ConfigureAwait(false))
                {
                    await SwitchToLocalStorage(directoryPath).ConfigureAwait(false);
                }
            }
        }

        private async Task SwitchToLocalStorage(string directoryPath)
        {
            // The open data file is closed before the mode and folder change, so nothing stays
            // open against the old location.
            await _localStorageService.CloseDataFile().ConfigureAwait(false);
            _connectionsAppState.ApplicationMode = ApplicationMode.Local;
            _connectionsAppState.AppDataFolder = directoryPath;
            _externalToolService.Unload();
            _externalStorageFactory.Unload();
            _secretServerFactory.Unload();
            // SetInitialConfiguration runs only after this awaited notification returns.
            await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                new NotificationRequest(Strings.DataStorageDialog, _connectionsAppState.AppDataFolder,
                    Strings.keepGoing, Strings.PathUpdatedMessage, Constants.ViewIdentifiers.NotificationDialog)).ConfigureAwait(false);
            await SetInitialConfiguration(false).ConfigureAwait(false);
        }
        
        private async Task<bool> ClearLocalConfigFiles(string directoryPath)
        {
            string errorMessage = null;
            try
            {
                // Absent files are skipped. An UnauthorizedAccessException gets its own message
                // and any other exception a generic one. Files deleted before a failure stay
                // deleted.
                await Task.Run(() =>
                {
                    foreach (var fileName in CompatabilityFiles)
                    {
                        var targetFilePath = Path.Combine(directoryPath, fileName); 
                        if (File.Exists(targetFilePath))
                            File.Delete(targetFilePath);
                    }
                }).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException)
            {
                errorMessage = "There was an error replacing files. Access was denied.";
            }
            catch (Exception)
            {
                errorMessage = "There was an error replacing files.";
            }

            if (errorMessage != null)
            {
                await _customNavigationService.ShowErrorMessageToUser(_errorMessageService.GetErrorMessageText(errorMessage));
            }

            // True only when every existing compatibility file was deleted without an exception.
            return errorMessage == null;
        }
        
        private async Task<bool> MoveLocalConfigFiles(string directoryPath)
        {
            string errorMessage = null;
            try
            {
                await Task.Run(() =>
                {
                    foreach (var fileName in CompatabilityFiles)
                    {
                        var existingFilePath = Path.Combine(_connectionsAppState.AppDataFolder, fileName); 
                        if (File.Exists(existingFilePath))
                        {
                            var targetFilePath = Path.Combine(directoryPath, fileName);
                            // Overwrites any file of the same name in the target and leaves the
                            // source file in place. If a later copy throws, earlier copies remain
                            // in the target.
                            File.Copy(existingFilePath, targetFilePath, true);
                        }
                    }
                }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                errorMessage = "There was an error moving files.";
            }

            if (errorMessage != null)
            {
                await _customNavigationService.ShowErrorMessageToUser(_errorMessageService.GetErrorMessageText(errorMessage));
            }

            // False after any failure, once the user has seen the error, so the caller skips the
            // switch.
            return errorMessage == null;
        }
    }
}
