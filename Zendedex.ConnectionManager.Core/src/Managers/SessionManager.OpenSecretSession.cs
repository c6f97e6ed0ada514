/*
 * Chooses a launcher and, when needed, a prompt field value for a secret server secret, then
 * passes both with the secret's repository to SecretServerProvider.OpenSession. The launcher is
 * the argument, else the secret's selected launcher, else the only available launcher, a bulk
 * open's default launcher, or the user's choice in a dialog. Both dialogs run while holding
 * _sessionSemaphore, so calls that wait on it take turns showing them. A dismissed dialog or an
 * empty filtered launcher list ends the call with OperationCanceledException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Managers
{
	/// <summary>
	/// Opening a server session for a secret (chooses the launcher, asks a prompt field's value),
	/// moved here from the left-out piece StoreVariant, whose other members other pieces hold. A grouped bulk
	/// open offers the SSH launchers only (the groups are SSH groups).
	/// </summary>
	public partial class SessionManager
	{
		public async Task<ISecretSession> OpenSecretSession(SecretServerSecret secret, SecretLauncher launcher = null, string promptFieldValue = null)
		{
			var secretRepository = ConnectionSessionStore.GetRepository(secret.SecretRepositoryId) as SecretServerRepository;
			// A locked repository fails before any launcher is chosen or any dialog is shown.
			if (secretRepository.IsLocked)
			{
				throw new InvalidOperationException("Secret Server session locked");
			}

			launcher = launcher ?? secret?.SelectedLauncher;

			if (launcher == null)
			{
				if (secret.Launchers == null || secret.Launchers.Count == 0)
				{
					throw new InvalidOperationException();
				}

				var availableLaunchers = (secret.IsBulkOpen && secret.BulkOpenContext.Group != null ? secret.Launchers.Where(x => x.Type == SecretType.Ssh)?.ToList() : secret.Launchers);

				// A grouped bulk open whose secret has no SSH launcher is treated as a
				// cancellation rather than an error.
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
					await _sessionSemaphore.WaitAsync();
					try
					{
						// The default launcher is checked only after the semaphore is taken, so a
						// default saved by an earlier secret's dialog applies to secrets that were
						// waiting. It is matched by Id among the available launchers. A default
						// that is not among them leaves launcher null, and the dialog is shown
						// instead.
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
							// Saving the choice on the shared bulk context lets the remaining
							// secrets of the bulk open skip this dialog.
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
					// Read after the finally block, so the semaphore is released even when the
					// user cancels.
					launcher = response.Result ? response.Launcher : throw new OperationCanceledException();
				}
			}

			// A caller that already has the value skips the dialog, so a bulk open must supply it
			// or fail at the next check.
			if (launcher.IsPromptField && promptFieldValue == null)
			{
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
	}
}
