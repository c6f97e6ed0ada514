/*
 * Handles user selection in the explorer. Choosing a secret opens a session through the main
 * secret view model, and choosing a repository entity runs the selection logic on a background
 * thread. Both paths hold an app wait state for the whole operation and silently drop cancellation
 * and unpublished-connection exceptions; any other error is shown to the user and then logged.
 */
using AutoMapper;
using MvvmCross.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Services;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using RepositoryEntityViewModel = Zendedex.ConnectionManager.Core.ViewModels.Navigation.RepositoryEntityViewModel;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Core.Messages;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        public async Task SelectSecret(SecretViewModel secretViewModel)
        {
            try
            {
                // Secret Server secrets with an access error, a null launcher list or an empty one
                // return without a session or a message; other secret types always go on to
                // session creation.
                if (secretViewModel is SecretServerSecretViewModel ssSecret && (ssSecret.AccessSecretError != SecretServer.Constants.AccessSecretError.NoError || ssSecret.Launchers == null || ssSecret.Launchers.Count() == 0))
                {
                    return;
                }

                // The using block disposes the wait state whether CreateSession completes or
                // throws.
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    await mainSecretViewModel.CreateSession(secretViewModel.Secret).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception ex)
            {
                // Only exceptions not caught above reach here; the user sees the message, then the
                // full exception text is logged.
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"Error create session for secret: {ex}");
            }
        }

        public async void SelectItem(RepositoryEntityViewModel repositoryEntityViewModel)
        {
            try
            {
                using (await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // SelectItemInternal, the interaction raise and the command refresh run in
                    // that order on a thread-pool thread, and the wait state stays held until all
                    // three finish.
                    await Task.Run(async () =>
                    {
                        await SelectItemInternal(repositoryEntityViewModel);
                        SelectItemInteraction.Raise(null);
                        UpdateCommands();
                    });
                }
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"Error select item: {ex}");
            }
        }

        /// <summary>
        /// Both wrappers call the two-argument overload, with true here and false in Unfavorite.
        /// </summary>
        public async void Favorite(RepositoryEntityViewModel repositoryEntityViewModel)
        {
            await Favorite(repositoryEntityViewModel, true);
        }

        public async void Unfavorite(RepositoryEntityViewModel repositoryEntityViewModel)
        {
            await Favorite(repositoryEntityViewModel, false);
        }
    }
}
