/*
 * Supplies column definitions for the secrets grid: the full set, plus separate sets for the root,
 * local, vault server and favorite views.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ISecretsGridMetadataProvider
    {
        ColumnDefinition[] AllColumns { get; }
        ColumnDefinition[] RootColumns { get; }
        ColumnDefinition[] LocalSecretsColumns { get; }
        ColumnDefinition[] SecretServerSecretsColumns { get; }
        ColumnDefinition[] FavoriteSecretsColumns { get; }
    }
}
