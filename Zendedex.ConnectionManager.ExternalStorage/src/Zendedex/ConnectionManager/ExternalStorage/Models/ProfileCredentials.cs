using Zendedex.ConnectionManager.Common.Models.Security;

namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    /// The credentials an import profile gives the entries it writes: the kind of access and the
    /// default user.
    /// </summary>
    public class ProfileCredentials
    {
        public CredentialsType AccessType { get; set; }
        public Credentials Credentials { get; set; }
    }
}
