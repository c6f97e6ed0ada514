using System;
using System.Linq;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Models
{
    /// <summary>
    /// Secret Server repository settings
    /// </summary>
    public class SecretServerRepository : SecretRepository, IEquatable<SecretServerRepository>
    {
        public SecretServerRepository() : base(SecretRepositoryType.SecretServer)
        {
        }

        public string Url { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }

        public SecretServerAuthType AuthType { get; set; }
        public SecretServerTwoFactorAuthType TwoFactorAuthType { get; set; }

        /// <summary>
        /// One Time Usage Pin Code
        /// </summary>
        public string PinCode { get; set; }

        /// <summary>
        /// Global setting whether to store configured secret server credentials (URL, Username, and password) in local storage
        /// </summary>
        public bool StoreCredentialsInLocalStorage { get; set; }

        /// <summary>
        /// Client setting.  Per-user setting referencing which secret templetes to display in the app
        /// </summary>
        public string[] SecretTempletes { get; set; }

        /// <summary>
        /// Field used to hold user token
        /// </summary>
        public SecretServerToken Token { get; set; }

        /// <summary>
        /// Client setting.  Per-user settings that were downloaded from this repo
        /// </summary>
        public ConnectionManagerSettings ConnectionManagerSettings { get; set; }

        /// <summary>
        /// Used to spot configuration changes; other must not be null, since its members are read
        /// directly.
        /// </summary>
        public bool Equals(SecretServerRepository other)
        {
            // PinCode and Token are left out, so a new one-time pin or token alone does not count
            // as a change.
            return Id == other.Id &&
                   Name == other.Name &&
                   Type == other.Type &&
                   IsAutoload == other.IsAutoload &&
                   Domain == other.Domain &&
                   StoreCredentialsInLocalStorage == other.StoreCredentialsInLocalStorage &&
                   (Password == other.Password || String.IsNullOrWhiteSpace(Password) == String.IsNullOrWhiteSpace(other.Password)) &&
                   TwoFactorAuthType == other.TwoFactorAuthType &&
                   Url == other.Url &&
                   UserName == other.UserName &&
                   AuthType == other.AuthType &&
                   EqualsConnectionManagerSettings(other.ConnectionManagerSettings) &&
                   EqualsSecretTempletes(other.SecretTempletes);
        }

        /// <summary>
        /// Only the two Allow flags are compared; any other settings do not affect equality.
        /// </summary>
        private bool EqualsConnectionManagerSettings(ConnectionManagerSettings other)
        {
            var bothNull = this.ConnectionManagerSettings == null && other == null;
            return bothNull ||
                  (this.ConnectionManagerSettings != null && other != null && 
                    this.ConnectionManagerSettings.AllowLocalConnections == other.AllowLocalConnections &&
                    this.ConnectionManagerSettings.AllowSavingSecretServerCredentials == other.AllowSavingSecretServerCredentials);
        }

        /// <summary>
        /// Order-insensitive check with matching lengths; ["a","b"] equals ["b","a"].
        /// </summary>
        private bool EqualsSecretTempletes(string[] others)
        {
            if (SecretTempletes == null && others == null) return true;
            if (SecretTempletes == null || others == null) return false;
            // Duplicates are not counted, so ["a","a"] equals ["a","b"] when "a" is in both.
            if (SecretTempletes.Length != others.Length) return false;
            foreach (string templete in this.SecretTempletes)
            {
                // A null template inside this array always fails here, since FirstOrDefault
                // returns null.
                if (others.FirstOrDefault(x => x == templete) == null) return false;
            }
            return true;
        }
    }
}
