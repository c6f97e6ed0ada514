using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Services
{
    /// <summary>
    ///     The service used to build a secret repository entity
    /// </summary>
    public interface IBuildSecretService
    {
        /// <summary>
        ///     Reads the secret again from its own repository, with its embedded user name and
        ///     password copied onto the connection.
        /// </summary>
        Task<Secret> BuildSecretAsync(ISecretRepositoryAdapter repositoryAdapter, Secret secret);
    }
}
