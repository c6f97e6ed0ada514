/*
 * Handles filtering, item selection and double-click for the explorer view model. A filter stores
 * the text, clears the selection and reloads content behind an application wait state. Selecting a
 * Secret Server secret fetches its data and maps it onto that item's view model. Double-clicking
 * either connects a secret or opens a folder, and two interlocked flags stop a double-click from
 * starting while another is still running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using System.Linq;
using AutoMapper;
using FluentValidation;
using FluentValidation.Results;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    { 
        /// <summary>
        /// Being async void, callers cannot await it, so every exception from the reload is caught
        /// here: cancellation-type exceptions are ignored, and any other exception is shown to the
        /// user and logged.
        /// </summary>
        private async void FilterCommandRoutine(string text)
        {
            NeedToSelectLoadingItems = false;
            // The text is stored before the reload because UpdateContent(true) runs afterwards
            // inside the wait state.
            textForFiltering = text;
            isLoading = true;
            SelectedItem = null;

            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                try
                {
                    await UpdateContent(true);
                }
                catch (OperationCanceledException)
                {
                }
                catch (ConnectionCanceledByUserException)
                {
                }
                catch (ConnectionUnpublishedException)
                {
                }
                catch (Exception e)
                {
                    await errorProcessingManager.ShowErrorMessageToUser(e.Message);
                    log.Error($"{FolderResource.ConnectionFailed} ({e})");
                }
            }

            // This line is reached on success and on every caught exception, so the loading state
            // is always reset.
            isLoading = false;
        }

        private async void HandleSelectedAssetTest(RepositoryEntityViewModel item)
        {
            SelectedItem = item;
            // The as casts leave SelectedSecret or SelectedFolder null when the item is of the
            // other kind.
            SelectedSecret = selectedItem as SecretViewModel;
            SelectedFolder = selectedItem as FolderViewModel;
            UpdateCommands();

            // Items that are not Secret Server secrets only update the selection and commands and
            // skip the fetch.
            if (!(item is SecretServerSecretViewModel secret))
            {
                return;
            }

            using (await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                await GetSecretXml(secret);
                // The selection and commands are set again once the secret's data has been mapped
                // onto the item.
                SelectedItem = item;
                SelectedSecret = selectedItem as SecretViewModel;
                SelectedFolder = selectedItem as FolderViewModel;
                UpdateCommands();
            }
        }

        #region AccessSecretXml

        private async Task GetSecretXml(SecretServerSecretViewModel ss)
        {
            try
            {
                // Failures follow the same pattern as filtering: cancellations are ignored, and
                // other exceptions are shown to the user and logged.
                var secretData = await secretManager.AccessSecret(ss.Secret as SecretServerSecret);

                // AutoMapper copies the retrieved data into the existing view model instance
                // rather than creating a new one.
                mapper.Map(secretData, ss);
            }
            catch (OperationCanceledException)
            {
            }
            catch (ConnectionCanceledByUserException)
            {
            }
            catch (ConnectionUnpublishedException)
            {
            }
            catch (Exception e)
            {
                await errorProcessingManager.ShowErrorMessageToUser(e.Message);
                log.Error($"Secret not retrieved from Secret Server ({e})");
            }
        }

        #endregion

        private async Task ItemDoubleClick()
        {
                if (selectedItem == null)
                {
                    return;
                }
                // The first exchange only reads folderSelectedFlag atomically and leaves it
                // unchanged. The second claims folderClickFlag by moving it from 0 to 1, and
                // returns 1 if another double-click already holds it. If the first check returns
                // early, the flag is never claimed.
                if (1 == Interlocked.CompareExchange(ref folderSelectedFlag, 0, 0) || 1 == Interlocked.CompareExchange(ref folderClickFlag, 1, 0))
                {
                    return;
                }

                // The selection is copied into a local so a later change to selectedItem does not
                // affect this click.
                var item = selectedItem;
                try
                {
                //SecretDbClick
                if (item is SecretViewModel secret)
                {
                    await Connect(secret);
                }
                else
                {
                    //FolderDbClick
                    using (await AppWaitState.CreateWaitState(appWaitStateManager))
                    {
                        await FolderDoubleClick();
                    }
                }
                }
                finally
                {
                    // Releases the claim taken above, even if the connect or the folder open
                    // throws; it only resets the flag if it still holds 1.
                    Interlocked.CompareExchange(ref folderClickFlag, 0, 1);
                }
        }
    }
}
