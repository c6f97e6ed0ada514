using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.SecretServer.Converters
{
    public static partial class Utills
    {
        /// <summary>
        /// Secret Server 64 LauncherTypeId codes
        /// </summary>
        const int UnknownLaunchTypeId = 0;
        const int GenericLaunchTypeId = 1;
        const int RdpLaunchTypeId = 2;
        const int SshLaunchTypeId = 3;
        const int AsaLaunchTypeId = 4;
        const int ProtocolHandlerLaunchTypeId = 5;

        

        /// <summary>
        /// Converts Secret Server server params to a supported secret type
        /// </summary>
        /// <param name="ss64LauncherType">string param received from Secret Server</param>
        /// <param name="ss64LauncherTypeId">string id received from Secret Server</param>
        /// <returns>Supported secret type</returns>
        public static SecretType ToSecretType(string ss64LauncherType, int ss64LauncherTypeId)
        {

            // Stays UnsupportedType when neither the id nor the string matches any branch.
            var secretType = SecretType.UnsupportedType;

            // ProtocolHandler is tested first, so a launcher type string that also contains "Rdp"
            // or "Ssh" still maps to ProtocolHandler. Contains is case-sensitive, so "rdp" does
            // not match. Id 0 (unknown) relies on the string alone, and a null or empty string
            // with an unmatched id returns UnsupportedType.
            if (ss64LauncherTypeId == GenericLaunchTypeId || //Pam Generic
                ss64LauncherTypeId == ProtocolHandlerLaunchTypeId || //ProtoculHanler
                !string.IsNullOrEmpty(ss64LauncherType) && 
                    ss64LauncherType.Contains(nameof(SecretType.ProtocolHandler)))
                secretType = SecretType.ProtocolHandler;      
            else if (ss64LauncherTypeId == RdpLaunchTypeId ||
                    !string.IsNullOrEmpty(ss64LauncherType) && 
                    ss64LauncherType.Contains(nameof(SecretType.Rdp)))
                secretType = SecretType.Rdp;
            else if (ss64LauncherTypeId == SshLaunchTypeId || //Pam SSH
                    ss64LauncherTypeId == AsaLaunchTypeId || //Pam Application Account
                    !string.IsNullOrEmpty(ss64LauncherType) && 
                        ss64LauncherType.Contains(nameof(SecretType.Ssh)))
            {
                secretType = SecretType.Ssh;
            }

            return secretType;
        }
    }
}
