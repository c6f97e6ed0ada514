/*
 * Creates and edits Secret Server secrets by opening the repository's web pages in a browser
 * rather than changing data here. Each method builds a URL from the repository's base address with
 * trailing slashes removed, passes it to the injected browser manager, and returns a completed
 * task holding null, so callers get no created or edited items back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class SecretServerRepositoryContentManager : RepositoryContentManager, ISecretServerRepositoryContentManager
    {
        private readonly IBrowserManager _browserManager;

        public SecretServerRepositoryContentManager(IBrowserManager browserManager, ISecretRepositoriesProvider secretRepositoriesProvider) :
            base(secretRepositoriesProvider)
        {
            _browserManager = browserManager;
        }

        public override Task<Secret> CreateSecret(SecretRepository repository, SecretFolder destinationFolder)
        {
            // Any repository that is null or not of the Secret Server type is rejected here,
            // before the cast below.
            if (repository == null || repository.Type != SecretRepositoryType.SecretServer)
                throw new ArgumentException(nameof(repository));

            var ssRepo = repository as SecretServerRepository;
            // TrimEnd strips every trailing slash, so a base ending in "//" still joins the path
            // with a single slash.
            string url = ssRepo.Url.TrimEnd('/');

            url += "/secrets/add-sql/selectTemplate";
            // With no destination folder, the template page opens without a folder id in its path.
            if (destinationFolder != null)
                url += "/" + destinationFolder.Id;

            _browserManager.OpenUrl(url);

            return Task.FromResult<Secret>(null);
        }

        public override Task<List<SecretRepositoryEntity>> EditItems(List<SecretRepositoryEntity> items)
        {
            // This throws for a null list, an empty list, several entries, or one entry that is
            // not a Secret Server secret.
            if (items?.Count != 1 || !(items[0] is SecretServerSecret ssSecret))
                throw new ArgumentException("Only one secret selected.");

            // The base URL comes from the repository that the secret's own repository id resolves
            // to.
            var ssRepo = _secretRepositoriesProvider.GetRepository(ssSecret.SecretRepositoryId) as SecretServerRepository;

            string url = ssRepo.Url.TrimEnd('/');

            url += "/internals#/secrets/" + ssSecret.Id + "/general";

            _browserManager.OpenUrl(url);

            return Task.FromResult<List<SecretRepositoryEntity>>(null);
        }
    }
}
