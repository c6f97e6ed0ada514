/*
 * Credentials of type Inherited with no fields of their own; the type tag alone carries the
 * meaning.
 */
namespace Zendedex.ConnectionManager.Common.Models.Security
{
    /// <summary>
    /// Folder Inherited credentials
    /// </summary>
    public class InheritedCredentials : Credentials
    {
        public InheritedCredentials() : base(CredentialsType.Inherited)
        {
        }
    }
}
