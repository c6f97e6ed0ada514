/*
 * Contract for favorite secrets: it lists favorites for a request and sets or clears the favorite
 * flag, either on one entity or on a batch. It also offers an asynchronous call that clears a
 * cache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets
{
    public interface IFavoriteSecretsProvider
    {
        Task<GetEntitiesResult> GetFavorites(GetEntitiesRequest request);
        Task<SecretRepositoryEntity> Favorite(SecretRepositoryEntity entity, bool isFavorite);
        Task<IEnumerable<SecretRepositoryEntity>> Favorite(IEnumerable<SecretRepositoryEntity> entities, bool isFavorite);
        Task ClearCache();
    }
}
