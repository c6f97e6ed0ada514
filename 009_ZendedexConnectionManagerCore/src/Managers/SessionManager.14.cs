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
		/// Serializes launcher-choice and prompt dialogs across concurrent opens (bulk open), and
		/// keeps CloseSessions from running while a dialog is open. Count 1 makes it a mutex.
		/// </summary>
		private readonly SemaphoreSlim _sessionSemaphore = new SemaphoreSlim(1);
		protected IConnectionSessionStore ConnectionSessionStore { get; }
		protected ISecretServerProvider SecretServerProvider { get; }
		protected INavigationHandler NavigationHandler { get; }

		public SessionManager(IConnectionSessionStore connectionSessionStore, ISecretServerProvider secretServerProvider, INavigationHandler navigationHandler)
		{
			ConnectionSessionStore = connectionSessionStore ?? throw new ArgumentNullException(nameof(connectionSessionStore));
			SecretServerProvider = secretServerProvider ?? throw new ArgumentNullException(nameof(secretServerProvider));
			NavigationHandler = navigationHandler ?? throw new ArgumentNullException(nameof(navigationHandler));
			var messenger = Mvx.Resolve<IMvxMessenger>();
			messenger.Subscribe<RepositoryLockedMessage>(OnRepositoryLockedMessage);
			messenger.Subscribe<RepositoryDeletedMessage>(OnRepositoryDeletedMessage);
			messenger.Subscribe<LocalStorageUnloadedMessage>(OnLocalStorageUnlockedMessage);
		}

		/// <summary>
		/// async void handlers: exceptions from closing are not observed by the messenger.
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

		public async Task<ISecretSession> OpenSecretSession(SecretServerSecret secret, SecretLauncher launcher = null, string promptFieldValue = null)
		{
			var secretRepository = ConnectionSessionStore.GetRepository(secret.SecretRepositoryId) as SecretServerRepository;
			if (secretRepository.IsLocked)
			{
				throw new InvalidOperationException("Secret Server session locked");
			}

			// An explicit launcher argument takes precedence over the secret's own selection.
			launcher = launcher ?? secret?.SelectedLauncher;

			if (launcher == null)
			{
				if (secret.Launchers == null || secret.Launchers.Count == 0)
				{
					throw new InvalidOperationException();
				}

				// During a bulk open with a group, only launchers that allow bulk open are
				// candidates. Otherwise every launcher of the secret is.
				var availableLaunchers = (secret.IsBulkOpen && secret.BulkOpenContext.Group != null ? secret.Launchers.Where(x => x.BulkProperties.AllowBulkOpen)?.ToList() : secret.Launchers);

				// An empty list can only come from the bulk filter, because the empty-Launchers
				// case threw above. It is treated as a cancel rather than an error.
				if (availableLaunchers.Count == 0)
				{
					throw new OperationCanceledException();
				}

				if (availableLaunchers.Count == 1)
				{
					launcher = availableLaunchers[0];
				}
				else
				{
					//for bulk open, either use the defaultlauncher or
					SelectSecretLauncherResponse response = null;
					// Waiting here means a second secret in a bulk open sees the DefaultLauncher
					// set by the first user choice, instead of showing its own dialog.
					await _sessionSemaphore.WaitAsync();
					try
					{
						// The stored default launcher is used only when this secret offers a
						// launcher with the same Id; if it does not, the user is asked again.
						if (secret.IsBulkOpen && secret.BulkOpenContext.DefaultLauncher != null && (launcher = availableLaunchers.FirstOrDefault(x => x.Id == secret.BulkOpenContext.DefaultLauncher.Id)) != null)
						{
							response = new SelectSecretLauncherResponse
							{
								Result = true,
								Launcher = launcher
							};
						}
						else
						{
							var request = new SelectSecretLauncherRequest
							{
								Launchers = availableLaunchers,
								SecretName = secret.Name,
								IsBulkOpen = secret.IsBulkOpen
							};

							response = await NavigationHandler.Navigate<SelectSecretLauncherDialogViewModel, SelectSecretLauncherRequest, SelectSecretLauncherResponse>(request).ConfigureAwait(false);
							// The choice is remembered only for bulk opens and only when the user
							// asked for it. It is kept on the shared BulkOpenContext so later
							// secrets in the batch pick it up.
							if (response.Result && response.UseLauncherForOtherSecrets && secret.IsBulkOpen)
							{
								secret.BulkOpenContext.DefaultLauncher = response.Launcher;
							}
						}
					}
					finally
					{
						_sessionSemaphore.Release();

					}
					// The response is read after the semaphore is released. A declined dialog
					// becomes OperationCanceledException, so callers can tell it apart from a
					// failure.
					launcher = response.Result ? response.Launcher : throw new OperationCanceledException();
				}
			}

			if (launcher.IsPromptField && promptFieldValue == null)
			{
				// A bulk open must never stop to ask for a value, so callers must pass
				// promptFieldValue in advance.
				if (secret.IsBulkOpen)
				{
					throw new InvalidOperationException("Should not prompt user for value in bulk open");
				}

				var request = new LauncherPromptFieldValueRequest
				{
					FieldName = launcher.PromptFieldName,
					IsMultiValueField = launcher.IsMultivaluePromptField,
					Values = launcher.PromptFieldSupportedValues,
					CategorizedValues = launcher.PromptFieldCategorizedValues,
				};

				LauncherPromptFieldValueResponse response = null;
				await _sessionSemaphore.WaitAsync();
				try
				{
					response = await NavigationHandler.Navigate<LauncherPromptFieldValueDialogViewModel, LauncherPromptFieldValueRequest, LauncherPromptFieldValueResponse>(request).ConfigureAwait(false);
				}
				finally
				{
					_sessionSemaphore.Release();
				}

				if (!response.Result)
				{
					throw new OperationCanceledException();
				}

				promptFieldValue = response.Value;
			}

			return await SecretServerProvider.OpenSession(secretRepository, secret, launcher, promptFieldValue).ConfigureAwait(false);
		}

		public async Task CloseSessions(Guid repositoryId)
		{
			await _sessionSemaphore.WaitAsync();
			try
			{
				var sessions = ConnectionSessionStore.GetSessions(repositoryId);
				foreach (var session in sessions)
				{
					// Skips sessions whose close has already finished, so each session is closed
					// only once.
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

		/// <summary>
		/// Unlike CloseSessions, this does not take the semaphore, so it can run while a dialog is
		/// open.
		/// </summary>
		public async Task CloseAllSessions()
		{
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
