/*
 * Presents one Secret Server repository to the program: configuration, disconnect, paged and full
 * listings of secrets and folders, folder navigation, secret updates and deletes, template lookup,
 * and cache reset and flush.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Mappings
{
    internal interface ISecretServerRepositoryAdapter
    {
        /// <summary>
        /// The module registers the implementation per dependency, so each resolution yields a new
        /// adapter and this configuration applies to that instance only.
        /// </summary>
        Task ConfigureRepository(SecretRepository Repository2);
        Task Disconnect();
        Task<Tuple<List<SecretServerSecret>, int>> GetSecretsPage(GetEntitiesRequest request, int page, int pageSize);
        Task<Tuple<List<SecretFolder>, int>> GetFoldersPage(GetEntitiesRequest request, int page, int pageSize);
        Task<SecretFolder> GetFolderById(string id);
        Task<IEnumerable<SecretFolder>> GetSubFolders(SecretFolder folder);
        Task<IEnumerable<SecretServerSecret>> ListSecrets();
        Task<IEnumerable<SecretFolder>> ListFolders();
        Task<IEnumerable<SecretServerSecret>> ListSecretItems();
        Task UpdateSecret(SecretServerSecret secret);
        Task DeleteSecrets(IEnumerable<string> secretIds);
        Task<List<SecretTemplate>> GetSecretTemplates();
        Task ResetCache();
        Task Flush();
    }
}
