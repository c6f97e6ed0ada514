/*
 * Creates SSH key and RDP secrets from explorer commands. Each command builds an empty secret
 * model and hands it to CreateSecretItem. That method stamps the model with the current repository
 * and folder, creates it through the content manager, then reloads the explorer content under a
 * wait state so the new secret is shown.
 */
using AutoMapper;
using MvvmCross.Logging;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Services;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.ExternalStorage;
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public partial class ExplorerViewModel : ExplorerViewModelBase
    {
        #region Explorer Commands

        public async void CreateSshKeySecret()
        {
            // Without a repository, no secret is created and nothing is reported.
            if (Repository != null)
            {
                var secretModel = new SshSecret();
                secretModel.SecretRepositoryId = Repository.Id;
                secretModel.ParentFolderId = Folder?.Id;
                await CreateSecretItem(secretModel).ConfigureAwait(false);
            }
        }

        public async void CreateRdpSecret()
        {
            await CreateSecretItem(new RdpSecret()).ConfigureAwait(false);
        }

        #endregion

        private async Task CreateSecretItem(Secret model)
        {
            try
            {
                model.SecretRepositoryId = Repository.Id;
                // A null Folder leaves the secret with no parent folder id.
                model.ParentFolderId = Folder?.Id;
                var createdSecret = await ContentManager.CreateSecret(model);

                // The wait state covers only the reload, and disposing it ends the wait even if
                // the reload throws.
                using (var cts = await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await ReloadContentToShowEntity(createdSecret, true);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Cancellation is swallowed silently, while any other failure shows its message to
                // the user and logs the full exception.
                await errorProcessingManager.ShowErrorMessageToUser(e.Message);
                log.Error($"{e}");
            }
        }
    }
}
