/*
 * Extension methods that derive host and port strings from MstscLauncherArguments.Computer,
 * letting a valid port found in that value override the separate Port field.
 */
using Zendedex.ConnectionManager.SecretServer.Converters;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;

namespace Mappings
{
    internal static class MstscLauncherExtensions
    {
        public static string GetHost(this MstscLauncherArguments arguments)
        {
            return Utills.GetHostFromComputerName(arguments.Computer);
        }

        public static string GetPort(this MstscLauncherArguments arguments)
        {
            if (Utills.TryGetValidPortFromComputerName(
                arguments.Computer,
                out var port))
            {
                return port;
            }

            // Fallback when Computer yields no valid port; the numeric Port field becomes its
            // string form.
            return arguments.Port.ToString();
        }
    }
}
