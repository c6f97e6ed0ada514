using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Services
{
    internal partial class BuildSecretService
    {
        private readonly ISecretRepositoriesProvider _secretServiceFactories;
        private readonly IMapper _mapper;

        public BuildSecretService(ISecretRepositoriesProvider secretServiceFactories, IMapper mapper)
        {
            _secretServiceFactories = secretServiceFactories;
            _mapper = mapper;
        }

        /// <summary>
        ///     Reads the folder tree of the entity from the repository: the folder itself (the
        ///     entity's parent when the entity is a secret) with its secrets and, level by level,
        ///     its child folders. Null when the repository has no such folder.
        /// </summary>
        private async Task<SecretFolder> TraverseSecretRepositoryEntity(ISecretRepositoryAdapter repositoryAdapter,
            SecretRepositoryEntity entity)
        {
            var folderId = entity is SecretFolder ? entity.Id : entity.ParentFolderId;
            if (folderId == null)
                return null;

            var folder = await repositoryAdapter.GetFolder(folderId).ConfigureAwait(false);
            if (folder != null)
                await FillFolder(repositoryAdapter, folder).ConfigureAwait(false);
            return folder;
        }

        private async Task FillFolder(ISecretRepositoryAdapter repositoryAdapter, SecretFolder folder)
        {
            folder.Secrets = (await repositoryAdapter.GetChildSecrets(folder).ConfigureAwait(false) ?? Enumerable.Empty<Secret>()).ToList();
            folder.ChildFolders = (await repositoryAdapter.GetChildFolders(folder).ConfigureAwait(false) ?? Enumerable.Empty<SecretFolder>()).ToList();
            foreach (var child in folder.ChildFolders)
                await FillFolder(repositoryAdapter, child).ConfigureAwait(false);
        }
    }
}
