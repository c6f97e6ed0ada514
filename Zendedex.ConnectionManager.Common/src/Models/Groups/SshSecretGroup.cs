/*
 * Secret group whose type is always SshGroup, set by its constructor.
 */
namespace Zendedex.ConnectionManager.Common.Models.Groups
{
    public class SshSecretGroup : SecretGroup
    {
        public SshSecretGroup() : base(SecretGroupType.SshGroup)
        {
        }
    }
}
