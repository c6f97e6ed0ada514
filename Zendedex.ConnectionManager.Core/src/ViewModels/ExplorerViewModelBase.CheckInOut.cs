/*
 * Three handlers act on the selected explorer item, read as a secret view model: check in, check
 * out, and cancel an access request. Each one holds an app wait state while the secret manager
 * talks to the server. The check-out and cancel handlers then copy the returned secret data onto
 * the item and refresh command availability. Any error is shown to the user and logged. The
 * check-out and cancel handlers drop cancellation and unpublished-connection exceptions without a
 * message.
 */
using MvvmCross.Logging;
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Constants;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// view model base for explorers
    /// </summary>
    public abstract partial class ExplorerViewModelBase : TabViewModelWithoutRequestBase
    {
        /// <summary>
        /// check in a secret
        /// </summary>
        protected async void CheckInSecret()
        {
            // The selection is read once before any await, so the call keeps acting on this item
            // even if the selection changes while it waits.
            var item = selectedItem as SecretServerSecretViewModel;

            try
            {
                // The wait state is disposed when the using block ends, whether the server call
                // finishes or throws, so it covers only the server work.
                using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // The check-in runs on a thread-pool thread, and ConfigureAwait(false) keeps
                    // its continuation off the calling context.
                    await Task.Run(async () =>
                    {
                        var secret = item.Secret as SecretServerSecret;
                        await secretManager.CheckinSecret(secret).ConfigureAwait(false);
                    });
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                // The full exception text is logged, while the user sees only its message.
                log.Error($"Error caught: {ex}");
            }
        }

        /// <summary>
        /// checkout the selected secret
        /// </summary>
        protected async void CheckoutSecret()
        {
            var item = selectedItem as SecretServerSecretViewModel;

            try
            {
                using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // This is declared outside the lambda so the background result can be given to
                    // the item after the await, on the calling context.
                    SecretData secretData = null;
                    var secret = item.Secret as SecretServerSecret;
                    // As a connect does: the secret's state is read, and a state that asks for a
                    // check-out is unlocked, which checks the secret out at the server.
                    await Task.Run(async () =>
                    {
                        secretData = await secretManager.AccessSecret(secret);
                        // Only these two states trigger an unlock. For any other
                        // AccessSecretError, the data from AccessSecret is used as is.
                        if (secretData.AccessSecretError == AccessSecretError.SecretCheckoutRequired || secretData.AccessSecretError == AccessSecretError.SecretCommentAndCheckoutRequired)
                            secretData = await secretManager.UnlockSecret(secret, secretData);
                    });
                    item.SecretData = secretData;
                    // The mapper copies fields from the returned data onto the view model, so its
                    // displayed state and command conditions follow the server.
                    mapper.Map(secretData, item);
                }

                //tell the app that the command availability should be updated
                UpdateCommands();
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"Error caught: {ex}");
            }
        }

        /// <summary>
        /// cancel the access request of the selected secret
        /// </summary>
        protected async void CancelSecretAccessRequest()
        {
            var item = selectedItem as SecretServerSecretViewModel;

            try
            {
                using (var waitState = await AppWaitState.CreateWaitState(appWaitStateManager))
                {
                    // Unlike the other two handlers, this one awaits the manager call directly
                    // rather than through Task.Run.
                    var secretData = await secretManager.CancelSecretAccessRequest(item.Secret as SecretServerSecret);
                    mapper.Map(secretData, item);
                }

                //tell the app that the command availability should be updated
                UpdateCommands();
            }
            catch (OperationCanceledException) { }
            catch (ConnectionCanceledByUserException) { }
            catch (ConnectionUnpublishedException) { }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                log.Error($"Error caught: {ex}");
            }
        }
    }
}
