/*
 * Creates, checks and deletes the files behind one-time launch options. There is a file carrying a
 * new vault server repository, a file that disables the local vault, and logo files for the normal
 * and collapsed layouts.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IOneTimeLaunchOptionsManager
    {
        void CreateNewRepositoryFile(SecretServerRepository repository);

        bool CheckNewRepositoryFile(out SecretServerRepository repository);

        void DeleteNewRepositoryFile();

        void CreateDisableLocalVaultFile();

        bool CheckDisableLocalVaultFile();

        void CreateLogoFile(string newLogo);

        void CreateLogoCollapsedFile(string newLogo);
    }
}
