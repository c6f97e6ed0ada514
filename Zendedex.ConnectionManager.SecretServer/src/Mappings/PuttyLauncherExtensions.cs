/*
 * Same derivation for PuttyLauncherArguments, reading both host and port from its Host value; a
 * valid port parsed from Host wins over the Port field.
 */
using Zendedex.ConnectionManager.SecretServer.Converters;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;

namespace Mappings
{
    internal static class PuttyLauncherExtensions
    {
        public static string GetHost(this PuttyLauncherArguments arguments)
        {
            return Utills.GetHostFromComputerName(arguments.Host);
        }

        public static string GetPort(this PuttyLauncherArguments arguments)
        {
            if (Utills.TryGetValidPortFromComputerName(
                arguments.Host,
                out var port))
            {
                return port;
            }

            // Reached only when Host gives no valid port.
            return arguments.Port.ToString();
        }
    }
}
