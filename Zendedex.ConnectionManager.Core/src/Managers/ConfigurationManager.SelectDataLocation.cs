/*
 * Runs configuration load, import, export and data-location changes inside an application wait
 * state that lasts for the whole awaited call. Changing the data location asks the user for a
 * folder and creates it when absent. It then picks one of three storage actions by comparing the
 * folder with the original settings' folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Utils;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class ConfigurationManager : IConfigurationManager
    {
        private async Task EnsureAppDataFolder()
        {
            // The using block releases the wait state even when the awaited load throws.
            using (await AppWaitState.CreateWaitState(_waitStateName).ConfigureAwait(false))
            {
                await LoadConfigSettings(false, false);
            }
        }

        private async Task ImportConfigSettings()
        {
            using (await AppWaitState.CreateWaitState(_waitStateName).ConfigureAwait(false))
            {
                await ImportSettings(true);
            }
        }

        private async Task ExportConfigSettings()
        {
            using (await AppWaitState.CreateWaitState(_waitStateName).ConfigureAwait(false))
            {
                await ExportSettings(true);
            }
        }

        private async Task UpdateApplicationMode()
        {
            // The dialog takes no request data. A false Result returns before any wait state or
            // folder is created.
            var response = await _dialogManager.Navigate<SelectUserDataLocationDialogViewModel, DummyRequest, SelectApplicationModeResponse>(null).ConfigureAwait(false);
            if (!response.Result) return;
            using (await AppWaitState.CreateWaitState(_waitStateName).ConfigureAwait(false))
            {
                if (!Directory.Exists(response.DataFolder))
                {
                    Directory.CreateDirectory(response.DataFolder);
                }
                // The comparison ignores case, so C:\Data and c:\data count as the original
                // folder. That match shows the confirmation dialog instead of a copy or
                // relocation.
                if (string.Equals(response.DataFolder, _originalConfigSettings.AppDataFolder, StringComparison.OrdinalIgnoreCase))
                {
                    var notification = await _dialogManager.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(TextLocalizer.ImportOverwriteExport_Title, response.DataFolder, TextLocalizer.ImportOverwriteExport_Message, TextLocalizer.ImportOverwriteExport_Btn_ExportConfirm_Caption, TextLocalizer.ImportOverwriteExport_Btn_ImportConfirm_Caption, TextLocalizer.ImportOverwriteExport_Btn_ImportCancel_Caption));
                    // The notification response is cast to bool. Only false switches to local
                    // storage at the chosen folder; otherwise nothing further happens here.
                    if (!(bool)notification)
                    {
                        await SwitchToLocalStorage(response.DataFolder).ConfigureAwait(false);
                    }
                }
                else
                {
                    // When Copy is set, MoveLocalConfigFiles receives the new folder; otherwise
                    // SetDataStorageLocation is called with it.
                    if (response.Copy)
                    {
                        await MoveLocalConfigFiles(response.DataFolder).ConfigureAwait(false);
                    }
                    else
                    {
                        await SetDataStorageLocation(response.DataFolder).ConfigureAwait(false);
                    }
                }
            }
        }
    }
}
