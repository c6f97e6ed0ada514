/*
 * Lists the kinds of secret group; SshGroup is the only one.
 */
namespace Zendedex.ConnectionManager.Common.Models.Groups
{
    public enum SecretGroupType
    {
        SshGroup
    }
}
