/*
 * Binds the EnumToLocalizedStringConverter base to CredentialsType without adding any behaviour of
 * its own.
 */
using Zendedex.ConnectionManager.Common.Models.Security;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ConnectionCredentialToStringConverter : EnumToLocalizedStringConverter<CredentialsType>
    {
        public ConnectionCredentialToStringConverter() : base()
        {
        }
    }
}
