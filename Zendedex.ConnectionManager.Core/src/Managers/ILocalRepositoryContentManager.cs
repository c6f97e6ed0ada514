/*
 * Extends the repository content operations with loading credentials into a secret and finding the
 * folder an entity's credentials are inherited from.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ILocalRepositoryContentManager : IRepositoryContentManager
    {
        Task<Secret> LoadCredentialsToSecret(Secret secret);

        Task<SecretFolder> GetParentCredentialsInheritedFrom(
            SecretRepositoryEntity entity);
    }
}
