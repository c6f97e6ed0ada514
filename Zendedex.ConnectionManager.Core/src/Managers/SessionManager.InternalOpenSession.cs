/*
 * Opens a session for a stored secret. It checks the repository id and builds a Secret Server
 * secret from the credentials. Bulk opens access that secret directly, while other opens go
 * through the access wizard. A launcher is then chosen from the secret's launchers, and a prompt
 * field value is asked for if the launcher needs one. The session is opened through the session
 * factory, logged, given the caller's session id and launched as a view model.
 */
namespace Zendedex.ConnectionManager.Core.Managers
{
    using System;
	using System.Linq;
	using System.Security.Cryptography;
	using System.Threading;
	using System.Threading.Tasks;	
	using AutoMapper;
	using MvvmCross.Base;
	using MvvmCross.Navigation;
	using MvvmCross.Plugin.Messenger;
	using Zendedex.ConnectionManager.Common;
	using Zendedex.ConnectionManager.Common.Models;
	using Zendedex.ConnectionManager.Common.Models.Security;
	using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
	using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
	using Zendedex.ConnectionManager.Core.Exceptions;
	using Zendedex.ConnectionManager.Core.ViewModels;
	using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
	using Zendedex.ConnectionManager.SecretServer;
	using Zendedex.ConnectionManager.SecretServer.Constants;
	using Zendedex.ConnectionManager.SecretServer.Exceptions;
	using Zendedex.ConnectionManager.SecretServer.Models;
	using SecretLauncher = Zendedex.ConnectionManager.Common.Models.SecretLauncher;

	public partial class SessionManager : ISessionManager
	{
		
		private async Task<ISessionViewModel> InternalOpenSession(Secret secret, string sessionId)
		{
			var ssCredentials = secret.Credentials as SecretServerCredentials;

			// An empty repository id means the secret cannot be located, so nothing is opened and
			// SecretServerEntityNotFoundException is thrown.
			if (string.IsNullOrEmpty(ssCredentials.SecretRepositoryId))
			{
				throw new SecretServerEntityNotFoundException();
			}


			//proceed to open a session
			var secretServerSecret = new SecretServerSecret
			{
				SecretRepositoryId = ssCredentials.SecretRepositoryId,
				BulkOpenContext = secret.BulkOpenContext,
				Name = ssCredentials.SecretName,
				Id = ssCredentials.SecretId
			};

			// Bulk opens skip the wizard and only check the access result; any error other than
			// None aborts with SecretAccessDeniedException.
			if (secret.IsBulkOpen)
			{
				SecretData accessSecretResponse = await _secretServerService.AccessSecret(secretServerSecret)
				                                               .ConfigureAwait(false);

				if (accessSecretResponse.AccessSecretError != AccessSecretError.None)
				{
					throw new SecretAccessDeniedException();
				}
			}
			else
			{
				var wizardSecretResponse = await _secretServerService.AccessSecretWizard(secretServerSecret)
				                                            .ConfigureAwait(false);
				// The wizard's returned secret replaces the locally built one, so launcher
				// selection below uses the launchers it carries.
				secretServerSecret = wizardSecretResponse;
			}

			ISecretSession session =
				await InternalOpenSession(secret, secretServerSecret)
				                                   .ConfigureAwait(false);

			// Set after opening so the session carries the caller's id before it is handed to
			// LaunchSessionAsync.
			session.SessionId = sessionId;
			ISessionViewModel viewModel = await LaunchSessionAsync(session, secretServerSecret).ConfigureAwait(false);

			return viewModel;
		}


		private async Task<ISecretSession> InternalOpenSession(Secret secret, SecretServerSecret secretServerSecret)
		{
			// A single launcher is taken whatever its type. With several, the first whose Type
			// matches the secret's type is used. Null Launchers gives null. For example, launchers
			// of types A and B with a secret of type B selects B.
			SecretLauncher selectedLauncher = secretServerSecret.Launchers?.Count() == 1
				                                  ? secretServerSecret.Launchers[0]
				                                  : secretServerSecret.Launchers?.FirstOrDefault(c => c.Type == secret.Type);
			if (selectedLauncher == null)
			{
				if (!secret.IsBulkOpen)
				{
					// The semaphore lets only one notification dialog run at a time across
					// concurrent opens; it is released in finally even if navigation throws.
					await _semaphoreSlim.WaitAsync();
					try
					{
						var notifyResponse =
							await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest,
								NotificationResponse>(
								new NotificationRequest(UserInteractions.NoLauncherAvailableMessage, secretServerSecret.Name,
									null, null, UserInteractions.Ok), null, CancellationToken.None);
					}
					finally
					{
						_semaphoreSlim.Release();
					}
					// Thrown after the user dismisses the notice, so an interactive open without a
					// launcher ends as a cancellation, whereas a bulk open throws
					// InvalidOperationException.
					throw new OperationCanceledException();
				}
				else
				{
					throw new InvalidOperationException(UserInteractions.NoLauncherAvailableMessage);
				}
			}

			string template = null;

			if (selectedLauncher.IsPromptField)
			{
				// template stays null when the launcher has no prompt field, and the dialog can
				// also return null.
				template = await GetUserLauncherSelection(secret, secretServerSecret, selectedLauncher).ConfigureAwait(false);
			}

			var repository =
				_loginService.GetRepository(secretServerSecret.SecretRepositoryId) as SecretServerRepository;			

			ISecretSession session =
				await _sessionManagerServiceFactory.OpenSession(repository, secretServerSecret,
					selectedLauncher, template).ConfigureAwait(false);

			LogSession(session, secret, session.Secret);

			return session;
		}
		

		private async Task<string> GetUserLauncherSelection(Secret secret, SecretServerSecret secretServerSecret, SecretLauncher selectedLauncher)
		{
			// Returns null for launchers without a prompt field, matching the caller's own check.
			if (!selectedLauncher.IsPromptField)
			{
				return null;
			}

			// The launcher's prompt field is asked for in the launcher prompt dialog. A dismissed
			// dialog yields a null template.
			var response = await _navigationService.Navigate<LauncherPromptFieldValueDialogViewModel, LauncherPromptFieldValueRequest, LauncherPromptFieldValueResponse>(
				new LauncherPromptFieldValueRequest
				{
					FieldName = selectedLauncher.PromptFieldName,
					IsMultiValueField = selectedLauncher.IsMultivaluePromptField,
					Values = selectedLauncher.PromptFieldSupportedValues,
					CategorizedValues = selectedLauncher.PromptFieldCategorizedValues,
				},
				null, CancellationToken.None);
			// Only a response whose Result is true supplies the value; a null response or a false
			// Result gives null.
			return response != null && response.Result ? response.Value : null;
		}

	}
}
