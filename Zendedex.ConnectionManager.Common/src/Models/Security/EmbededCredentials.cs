/*
 * Credentials of type Embedded that hold a user name and password directly, both virtual so
 * subclasses can override them.
 */
namespace Zendedex.ConnectionManager.Common.Models.Security
{
    public class EmbededCredentials : Credentials
    {
        public EmbededCredentials() : base(CredentialsType.Embedded)
        {
        }

        public virtual string UserName { get; set; }
        public virtual string Password { get; set; }
    }
}
