/*
 * Holds an access token, a refresh token and an optional expiry, and renders all three as one
 * readable string, token values included.
 */
using System;

namespace Zendedex.ConnectionManager.Common.Models
{
    public class SecretServerToken
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? TokenExpiresOn { get; set; }

        public override string ToString()
        {
            return $"AccessToken: {AccessToken}, RefreshToken: {RefreshToken}, TokenExpiresOn: {TokenExpiresOn}";
        }
    }
}
