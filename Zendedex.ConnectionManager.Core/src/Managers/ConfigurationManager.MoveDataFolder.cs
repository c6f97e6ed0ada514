/*
 * Moves the application's data folder to a new location. MoveDataFolderAsync looks for an existing
 * storage file in the target folder, inspects it, and may prepare the folder or ask the user to
 * confirm before going on. ConfirmDataFolderChangeAsync shows a dialog, validates the folder and
 * can prepare it. Settings and local storage are repointed only after the local config files move
 * successfully.
 */
using StringProtection;

using System.IO;

using System.Threading.Tasks;

using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        private async Task<bool> ConfirmDataFolderChangeAsync(string dataFolder, bool prepareFolder)
        {
            NotificationResponse response = await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest
                (ProtectedStrings.Get(20645), null,
                ProtectedStrings.Get(20686), null,
                ProtectedStrings.Get(20587),
                ProtectedStrings.Get(20364), null), null).ConfigureAwait(false);

            // The response is cast to bool; when the user declines, the short-circuit skips folder
            // validation.
            if (!(bool)response || !await ValidateDataFolderAsync(dataFolder).ConfigureAwait(false))
            {
                return false;
            }

            // MoveDataFolderAsync passes false here because it decides on preparation from its own
            // storage inspection.
            if (prepareFolder)
            {
                await PrepareDataFolderAsync(dataFolder).ConfigureAwait(false);
            }

            return true;
        }

        private async Task MoveDataFolderAsync(string dataFolder)
        {
            string storageFilePath = Path.Combine(dataFolder, _appSettings.LocalStorageFileName);
            if (File.Exists(storageFilePath))
            {
                (bool, bool) storageState = await InspectExistingStorageAsync(storageFilePath).ConfigureAwait(false);
                // The first flag decides whether the folder is prepared; the second decides
                // whether the move may continue.
                if (storageState.Item1)
                {
                    await PrepareDataFolderAsync(dataFolder).ConfigureAwait(false);
                }

                // A false second flag or a declined confirmation ends the move before any files
                // are touched.
                if (!storageState.Item2 || !await ConfirmDataFolderChangeAsync(dataFolder, false).ConfigureAwait(false))
                {
                    return;
                }
            }

            if (await MoveLocalConfigFiles(dataFolder).ConfigureAwait(false))
            {
                // The settings are updated first because the next line passes the new value from
                // them to local storage.
                _appSettings.AppDataFolder = dataFolder;
                _localStorage.ChangeDataFolder(_appSettings.AppDataFolder);
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest
                    (ProtectedStrings.Get(20731), _appSettings.AppDataFolder,
                    ProtectedStrings.Get(5660),
                    ProtectedStrings.Get(20796),
                    ProtectedStrings.Get(16451), null, null), null).ConfigureAwait(false);
            }
        }
    }
}
