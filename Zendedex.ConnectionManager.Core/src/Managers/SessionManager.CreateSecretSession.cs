using FluentValidation;
using Autofac.Core;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.LocalStorage;
using MvvmCross.Plugin.Messenger;
using System.Threading.Tasks;
using System;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.ExternalStorage;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Manages all SecretSessions
    /// </summary>
    public partial class SessionManager : ISessionManager
    {                
        /// <summary>
        /// Create connection for given secret, e.g. RDP session, SSH session, Pam session
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="sessionViewModel"></param>
        /// <param name="recentSecret"></param>
        public async Task CreateSecretSession(string sessionId, ISessionViewModel sessionViewModel, Secret recentSecret)
        {
            // The indexer replaces any view model already stored under this id instead of throwing
            // on a duplicate key.
            ActiveSessions[sessionId] = sessionViewModel;

            // Protocol handler secrets are never recorded in the recent list.
            if (!(recentSecret is ProtocolHandlerSecret))
            {
                // The mapping waits for the vault fields, so it runs off the caller's thread.
                var recent = await Task.Run(() => _mapper.Map<RecentSecret>(recentSecret));
                // ConnectedOn is set by hand because the mapping leaves it unset.
                recent.ConnectedOn = sessionViewModel.CreatedOn; //doesn't map these properties for some reason

                // The recent entry is written on a thread pool thread so the caller does not wait
                // on storage.
                await Task.Run(() => _recentSecretManager.CreateRecentSecret(recent)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For external launchers to call
        /// </summary>
        /// <param name="sessionId"></param>
        public async Task CreateSession(string sessionId)
        {
            // Unknown session ids are ignored, so no connected message is sent for them.
            if (ActiveSessions.TryGetValue(sessionId, out var sessionViewModel))
            {
                var secretSessionViewModel = sessionViewModel as ISecretSessionViewModel;

                if (secretSessionViewModel != null)
                {
                    // Secret session view models are cast to IScreenshotProvider here, so they
                    // must implement it or this throws.
                    await _connectionDataManager.UpdateSessionClientConnected(secretSessionViewModel.SecretSession, (IScreenshotProvider) secretSessionViewModel).ConfigureAwait(false);
                }

                //Tell the UI to navigate to this screen
                _messenger.Publish(new SessionManagerSessionConnectedMessage(this, sessionId, sessionViewModel.Group?.Id));
            }
        }

    }
}
