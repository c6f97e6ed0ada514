/*
 * Starts the creation of a new RDP or SSH secret.
 */
namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ISecretCommonOperationsManager
    {
        void CreateRdpSecret();
        void CreateSshSecret();
    }
}
