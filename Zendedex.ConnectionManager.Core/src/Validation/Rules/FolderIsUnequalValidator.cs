/*
 * Checks that a folder's name is not already used, ignoring case, by another folder under the same
 * parent in its repository. The first call looks up the repository through the provider, maps it
 * to a view model and connects, and that connected repository is then kept for every later call.
 * Lowercased sibling names are loaded and stored. Passing useCachedSiblings as true reuses the
 * stored list, but the list is still loaded when none exists yet.
 */
namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using AutoMapper;
    using Common.Interfaces.Repository;
    using Common.Models;
    using ViewModels.Navigation;

    public class FolderIsUnequalValidator : IFolderIsUnequalValidator
    {
        private readonly ISecretRepositoriesProvider _repositoriesProvider;
        private readonly IMapper _mapper;
        private RepositoryViewModel _repository;
        private List<string> _siblingsOfNameToCheck;

        public FolderIsUnequalValidator(ISecretRepositoriesProvider repositoriesProvider, IMapper mapper)
        {
            _repositoriesProvider = repositoriesProvider;
            _mapper = mapper;
        }

        public async Task<bool> Validate(SecretFolder folder, bool useCachedSiblings)
        {
            // A folder without a repository id or a name cannot be looked up or compared, so it is
            // rejected with an exception rather than a false result.
            if (folder?.SecretRepositoryId == null || string.IsNullOrEmpty(folder.Name))
                throw new InvalidOperationException();

            if (_repository == null)
            {
                _repository =
                    _mapper.Map<RepositoryViewModel>(_repositoriesProvider.GetRepository(folder.SecretRepositoryId));
                await _repository.ConnectToRepository();
            }

            if (_siblingsOfNameToCheck == null || !useCachedSiblings)
            {
                //Load the siblings of the folder we are trying to rename
                IEnumerable<SecretFolder> siblings;

                if (folder.ParentFolderId == null)
                {
                    siblings = await _repository.Adapter.GetChildFolders();
                }
                else
                {
                    var adapter = _repository.Adapter;
                    var parent = await _repository.Adapter.GetFolder(folder.ParentFolderId);
                    siblings = await adapter.GetChildFolders(parent);
                }

                _siblingsOfNameToCheck = siblings.Select(x => x.Name.ToLowerInvariant()).ToList();
            }

            // Example: siblings Servers and Backup are stored as servers and backup, so the name
            // SERVERS is found and the result is false.
            return !_siblingsOfNameToCheck.Contains(folder.Name.ToLowerInvariant());
        }
    }
}
