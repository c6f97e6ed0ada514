/*
 * Abstract base for credential kinds; each subclass passes its type, which can still be set
 * afterwards.
 */
namespace Zendedex.ConnectionManager.Common.Models.Security
{
    public abstract class Credentials
    {
        public Credentials(CredentialsType type)
        {
            CredentialsType = type;
        }

        public CredentialsType CredentialsType { get; set; }
    }
}
