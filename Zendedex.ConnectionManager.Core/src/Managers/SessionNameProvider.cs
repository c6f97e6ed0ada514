/*
 * Builds tab display names for RDP secrets, SSH secrets and open secret sessions, each as a
 * leading name followed by a second name in parentheses. Every overload reads the tab-naming
 * settings from the injected user-settings provider on each call, so a changed setting applies to
 * the next name built.
 */
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.Common.Models.Security;
using System;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal class SessionNameProvider : ISessionNameProvider
    {
        private readonly IUserSettingsProvider _userSettingsProvider;

        public SessionNameProvider(IUserSettingsProvider userSettingsProvider)
        {
            _userSettingsProvider = userSettingsProvider;
        }

        public string CreateSessionName(RdpSecret secret)
        {
            if (secret == null)
                throw new ArgumentNullException(nameof(secret));

            var settings = _userSettingsProvider.UserSettings.TabNamingSettings;

            // With the server-first setting on, ComputerName "srv01" and Name "Prod" give "srv01
            // (Prod)"; with it off, they give "Prod (srv01)".
            return settings.DisplayServerNameBeforeSecretName
                ? $"{secret.ComputerName} ({secret.Name})"
                : $"{secret.Name} ({secret.ComputerName})";
        }

        public string CreateSessionName(SshSecret secret)
        {
            if (secret == null)
                throw new ArgumentNullException(nameof(secret));

            var settings = _userSettingsProvider.UserSettings.TabNamingSettings;

            return settings.DisplayServerNameBeforeSecretName
                ? $"{secret.ComputerName} ({secret.Name})"
                : $"{secret.Name} ({secret.ComputerName})";
        }

        public string CreateSessionName(ISecretSession session)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            var settings = _userSettingsProvider.UserSettings.TabNamingSettings;

            string secretName = null;
            // The replace-with-mapped setting is consulted only when the local secret holds
            // SecretServerCredentials; a null Secret or any other credential type always uses the
            // Secret Server secret's name.
            if(session.Secret != null && session.Secret.Credentials is SecretServerCredentials)
            {
                secretName = settings.ReplaceLocalSecretNameWithMapped ? session.SecretServerSecret.Name : session.Secret.Name;
            } 
            else
            {
                secretName = session.SecretServerSecret.Name;
            }

            var computerName = session.ComputerName;

            return settings.DisplayServerNameBeforeSecretName
                ? $"{computerName} ({secretName})"
                : $"{secretName} ({computerName})";
        }
    }
}
