namespace Mappings
{
    /// <summary>
    /// Paths of the sign-in calls, relative to the server's base address (as SecretServerClient.cs writes them).
    /// </summary>
    internal static class UrlConstants
    {
        public const string TokenRelativeUrl = "oauth2/token";
        public const string VersionRelativeUrl = "api/v1/version";
        public const string CurrentUserRelativeUrl = "api/v1/users/current";
    }
}
