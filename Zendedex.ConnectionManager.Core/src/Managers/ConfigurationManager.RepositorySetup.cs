/*
 * Sets up the built-in secret server repository and the user settings and scheduled task that go
 * with it. ActivateProtocolHandlerConfiguration loads the stored user settings.
 * SetRepositoryConfiguration fills in fixed defaults on a repository model and then inserts it or
 * overwrites an entry with the same URL. SetUserSettings reads the saved repositories back to
 * derive a credential-saving flag. UpdateRepoTask adds a default password task through
 * AddDefaultPasswordTask, but only when no secret server repository exists.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using MvvmCross.Logging;
using Rebex.Net;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Configuration;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.Services;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.SecretServer.Messages;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Manages configuration
    /// </summary>
    internal partial class ConfigurationManager : IConfigurationManager
    {
        /// <summary>
        /// Rebuilt from the current _appSettings values on every read, so a changed file name shows
        /// up here without any cache to clear.
        /// </summary>
        private string[] AllSettingsFiles => new[]
        {
            _appSettings.LocalStorageFileName,
            _appSettings.AppSettingsFileName,
            _appSettings.ApprovedSsUrlStorageFileName,
            _appSettings.PublicKeyFingerprintStorageFileName,
            _appSettings.TlsValidationBypassStorageFileName,
        };

        /// <summary>
        /// Updates built-in repository with UI credentials config
        /// </summary>
        public async Task ActivateProtocolHandlerConfiguration()
        {
            // Any exception is written to the console rather than the log and is not rethrown, so
            // callers always see a completed task.
            try
            {
                var userSettings = await _userSettingsManager.LoadUserSettings(_appSettings.AppDataFolder, false).ConfigureAwait(false);
                // LoadUserSettings reports a missing settings file as false, so that case produces
                // only a warning.
                if (!userSettings)
                {
                    _log.Warn("Cannot find user settings");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// Deletes secret server tied to id
        /// </summary>


        /// <summary>
        /// Sets configuration for secret server repository 
        /// </summary>
        /// <param name="ss"></param>
        private void SetRepositoryConfiguration(SecretServerRepository ss)
        {
            try
            {
                // Null and empty names both fall back to the default name.
                if (string.IsNullOrEmpty(ss.Name))
                {
                    ss.Name = @"Local Secrets";
                }

                // These assignments overwrite whatever the incoming model carried, so every
                // repository saved here gets the same lock state, template list and settings.
                ss.IsLocked = true;
                ss.SecretTempletes = new[] {
                    "Unix Account (SSH Key)",
                    "Unix Account (SSH Key with Passphrase)",
                    "Unix Account (SSH Password)",
                    "Unix Account (SUDO)",
                    "Windows Account",
                    "Secret Server Credentials"
                };

                // AllowSavingSecretServerCredentials set here is the value SetUserSettings later
                // checks across all repositories.
                ss.ConnectionManagerSettings = new ConnectionManagerSettings
                {
                    AllowSavingSecretServerCredentials = true,
                    AllowLocalConnections = true,
                };


                var validationResult = _validation.Validate(ss);
                // Only the first error message is logged, and execution goes on to the save step
                // either way.
                if (!validationResult.IsValid)
                {
                    _log.Error($"Invalid SS Repository model - " +
                              $"{validationResult.Errors.FirstOrDefault()?.ErrorMessage}");
                }

                var existingSecretServerRepo = _secretRepositoriesProvider.GetRepositories()
                    .Where(s => s.Type == SecretRepositoryType.SecretServer).FirstOrDefault(ssServer => (ssServer as SecretServerRepository)?.Url == ss.Url);

                if (existingSecretServerRepo != null)
                {
                    // Reusing the stored Id makes UpdateRepository replace that entry instead of
                    // adding a second one with the same URL.
                    ss.Id = existingSecretServerRepo.Id; // Using previous SS Id to overwrite his contents.
                    _secretRepositoriesProvider.UpdateRepository(ss);
                }
                else
                {
                    var repo = _secretRepositoriesProvider.CreateRepository(ss);
                }
            }
            catch (Exception ex)
            {
                _log.Error($"Could not set repository config {ex}");
            }
            finally
            {
                // Runs even when validation logging or the save throws, so the new-repository file
                // is removed in every case.
                _oneTimeLaunchOptionsManager.DeleteNewRepositoryFile();
            }
        }

        /// <summary>
        /// Sets UI local repo config
        /// </summary>
        private void SetUserSettings()
        {
            var userSettings = _appSettings;
            // All returns true for an empty sequence, so with no secret server repositories the
            // flag is true. With two repositories where one disallows saving, it is false.
            var localRepos = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer).OfType<SecretServerRepository>();
            userSettings.IsSavingCredentialsForLocalSecretsAllowed =
                localRepos.All(x => x.ConnectionManagerSettings.AllowSavingSecretServerCredentials);
        }

        /// <summary>
        /// Adds the default password task when no secret server repository exists
        /// </summary>
        /// <param name="repotask"></param>
        private void UpdateRepoTask(Task repotask)
        {
            var result2 = _secretRepositoriesProvider.GetRepositories(SecretRepositoryType.SecretServer);
            // The default password task is added only when the provider returns no SecretServer
            // repositories at all.
            if (!result2.Any())
            {
                var value = AddDefaultPasswordTask();
            }
        }

        /// <summary>
        /// Adds default admin local password task
        /// </summary>
        private async Task<bool> AddDefaultPasswordTask()
        {
            // NextRunTime is computed from local time, so the first run falls 59 seconds after
            // this method runs.
            var task = new UserScheduledTask
            {
                TimeSpan = TimeSpan.MaxValue,
                Expression = "0 0/59 * * * ?",
                NextRunTime = DateTime.Now.AddSeconds(59),
                Type = UserScheduleTaskType.Password,
                IsStatic = true,
                Data = new UserScheduledTaskData
                {
                    SecretServerId = "localhost",
                    Url = "https://localhost/SecretServer",
                    SecretId = "59065",
                    FieldSlugName = ObjectFieldSlug.Password,
                    FolderId = "14745",
                    Username = "zendedex",
                    SecretName = "Zendedex-Ninja",
                    FieldName = "$Password"
                }
            };

            // The callback receives the loaded user settings and returns them with the task
            // appended to Scheduler.
            await ReadPasswordProtectUserSettingsFile(async (userSettings) =>
            {
                userSettings.Scheduler.Add(task);

                return userSettings;
            });

            // True is returned whenever the settings step completes without throwing.
            return true;
        }
    }
}
