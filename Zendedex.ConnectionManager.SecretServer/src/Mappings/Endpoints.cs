using System.Web;

namespace Mappings
{
    /// <summary>
    /// Paths of the REST calls in SecretServerClient.EndpointCalls, relative to the server's base address. Where a
    /// sibling piece of the client writes the same call out, its path is taken from there; the
    /// secret-state path is a hidden string in SecretServerClient.UserSettings and stays one.
    /// </summary>
    internal static class Endpoints
    {
        public static string GetSecretEndpoint(string secretId) => $"api/v1/secrets/{secretId}";

        public static string GetSecretRestrictedEndpoint(string secretId) => $"api/v1/secrets/{secretId}";

        public static string GetSecretSummaryEndpoint(string searchKey) => $"api/v1/secrets/restricted-max?searchKey={searchKey}";

        public static string GetSecretDetailStateEndpoint(string secretId) => StringTable.ReadPackedString(3500) + secretId + StringTable.ReadPackedString(5142);

        public static string GetCheckoutSecretEndpoint(string secretId) => $"api/v1/secrets/{secretId}?checkout=true";

        public static string GetShareEndpoint() => "api/v1/secret-access";

        public static string GetSecretAccessEndpoint(string secretId) => "api/v1/secret-access";

        public static string GetSecretAccessListEndpoint(string secretId) => $"api/v1/secret-access?secretId={HttpUtility.UrlEncode(secretId)}";

        public static string GetHttpMethodsEndpoint() => "api/v1/secrets";

        public static string GetLaunchEndpoint() => "api/v1/secrets/launch";

        public static string GetDirectLaunchEndpoint(string domain, string machine, string managedMachine, string hostName, bool isSsl) =>
            $"api/v1/secrets/launch?domain={HttpUtility.UrlEncode(domain)}&machine={HttpUtility.UrlEncode(machine)}&managedMachine={HttpUtility.UrlEncode(managedMachine)}&hostName={HttpUtility.UrlEncode(hostName)}&isSsl={isSsl}";

        public static string GetConnectionManagerSettingsEndpoint() => "ConnectionManager/GetSettings";
    }
}
