using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Services
{
    internal interface IBuildSecretService
    {
        Task<Secret> BuildSecretAsync(ISecretRepositoryAdapter repositoryAdapter, Secret secret);
    }
}
