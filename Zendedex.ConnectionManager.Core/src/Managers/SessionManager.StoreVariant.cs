/*
 * Closes connection sessions when the messenger reports that a repository was locked or deleted,
 * or that local storage was unloaded. The constructor subscribes handlers that forward to
 * CloseSessions for one repository or to CloseAllSessions for every stored session. Both methods
 * take sessions from ConnectionSessionStore, skip any whose CloseTask has already completed, and
 * await each Close in turn. Only CloseSessions holds the shared semaphore while it does so.
 */
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Navigation;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Core.Managers
{
	public partial class SessionManager : ISessionManager
	{
		/// <summary>
		/// Initial count of one, so only one CloseSessions call can walk and close sessions at a
		/// time.
		/// </summary>
		private readonly SemaphoreSlim _sessionSemaphore = new SemaphoreSlim(1);
		/// <summary>
		/// The tokens are kept in fields because an MvvmCross messenger subscription ends once its
		/// token is garbage-collected.
		/// </summary>
		private readonly MvxSubscriptionToken _repositoryLockedToken;
		private readonly MvxSubscriptionToken _repositoryDeletedToken;
		private readonly MvxSubscriptionToken _localStorageUnloadedToken;
		protected IConnectionSessionStore ConnectionSessionStore { get; }
		protected ISecretServerProvider SecretServerProvider { get; }
		protected INavigationHandler NavigationHandler { get; }

		public SessionManager(IConnectionSessionStore connectionSessionStore, ISecretServerProvider secretServerProvider, INavigationHandler navigationHandler)
		{
			ConnectionSessionStore = connectionSessionStore ?? throw new ArgumentNullException(nameof(connectionSessionStore));
			SecretServerProvider = secretServerProvider ?? throw new ArgumentNullException(nameof(secretServerProvider));
			NavigationHandler = navigationHandler ?? throw new ArgumentNullException(nameof(navigationHandler));
			// The messenger is resolved from the MvvmCross service locator, so it must be
			// registered before this constructor runs.
			var messenger = Mvx.Resolve<IMvxMessenger>();
			_repositoryLockedToken = messenger.Subscribe<RepositoryLockedMessage>(OnRepositoryLockedMessage);
			_repositoryDeletedToken = messenger.Subscribe<RepositoryDeletedMessage>(OnRepositoryDeletedMessage);
			_localStorageUnloadedToken = messenger.Subscribe<LocalStorageUnloadedMessage>(OnLocalStorageUnlockedMessage);
		}

		/// <summary>
		/// The messenger invokes this handler without awaiting it, so any exception from
		/// CloseSessions is not returned to the publisher.
		/// </summary>
		private async void OnRepositoryLockedMessage(RepositoryLockedMessage message)
		{
			await CloseSessions(message.RepositoryId).ConfigureAwait(false);
		}

		private async void OnRepositoryDeletedMessage(RepositoryDeletedMessage message)
		{
			await CloseSessions(message.RepositoryId).ConfigureAwait(false);
		}

		private async void OnLocalStorageUnlockedMessage(LocalStorageUnloadedMessage message)
		{
			await CloseAllSessions().ConfigureAwait(false);
		}

		public async Task CloseSessions(Guid repositoryId)
		{
			// The Release in finally frees the slot even if a Close throws, so later calls are not
			// left waiting.
			await _sessionSemaphore.WaitAsync();
			try
			{
				var sessions = ConnectionSessionStore.GetSessions(repositoryId);
				foreach (var session in sessions)
				{
					// A completed CloseTask means the session has already closed, so Close is not
					// called again.
					if (session.CloseTask.IsCompleted)
					{
						continue;
					}

					await session.Close().ConfigureAwait(false);
				}
			}
			finally
			{
				_sessionSemaphore.Release();
			}
		}

		public async Task CloseAllSessions()
		{
			// Unlike CloseSessions, this method does not take the semaphore before it walks the
			// sessions.
			var sessions = ConnectionSessionStore.GetAllSessions();
			foreach (var session in sessions)
			{
				if (session.CloseTask.IsCompleted)
				{
					continue;
				}

				await session.Close().ConfigureAwait(false);
			}
		}
	}
}
