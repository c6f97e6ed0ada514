/*
 * Defines one fixed catalogue of grid column definitions for secret items and four smaller column
 * sets picked from it by name. Each column ties a GridSecretItem member to a display name, a
 * default width in pixels and sort, hide and display-type flags. The subsets are built once, when
 * the class is first used, by looking each requested name up in the full catalogue. The result
 * keeps the order of the requested names. Every property hands out the same shared static array on
 * each call, so there is no per-instance state.
 */
using System;
using System.Linq;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Implements ISecretsGridMetadataProvider with static data only, so any number of instances
    /// return identical arrays.
    /// </summary>
    internal sealed class SecretsGridMetadataProvider : ISecretsGridMetadataProvider
    {
        /// <summary>
        /// The master list of all sixteen columns, in the order given here. UnequalName is the
        /// lookup key used by the subset fields below, and each entry sets it to the nameof of its
        /// own GridSecretItem member, so keys are distinct. Entries that leave DisplayType or
        /// CanBeHidden unset keep whatever ColumnDefinition gives them by default.
        /// </summary>
        private static readonly ColumnDefinition[] allColumns =
        {

            new ColumnDefinition
            {
                // Name is the only column that sets CanBeHidden to false. Name, IsValid and
                // StorageLocation use the member name as their DisplayName, while the others take
                // a localized string from Strings.
                UnequalName = nameof(GridSecretItem.Name),
                DisplayName = nameof(GridSecretItem.Name),
                InternalName = nameof(GridSecretItem.Name),
                DefaultColumnWidth = 270,
                CanBeHidden = false,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.User),
                DisplayName = Strings.GridSecretsColumnUser,
                InternalName=nameof(GridSecretItem.User),
                DefaultColumnWidth = 150,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.Domain),
                DisplayName = Strings.GridSecretsColumnDomain,
                InternalName=nameof(GridSecretItem.Domain),
                DefaultColumnWidth = 150,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.V1Host),
                DisplayName = Strings.GridSecretsColumnServer,
                InternalName=nameof(GridSecretItem.V1Host),
                DefaultColumnWidth = 200,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.V1Port),
                DisplayName = Strings.GridSecretsColumnPort,
                InternalName = nameof(GridSecretItem.V1Port),
                DefaultColumnWidth = 180,
                CanBeSorted = false
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.Connection),
                DisplayName = Strings.GridSecretsColumnLoginPlugin,
                InternalName = nameof(GridSecretItem.Connection),
                DisplayType = ColumnDisplayType.Icon,
                DefaultColumnWidth = 150,
                CanBeSorted = true
            },
            new ColumnDefinition()
            {
                UnequalName = nameof(GridSecretItem.ConnectionType),
                DisplayName = Strings.GridSecretsColumnType,
                InternalName = nameof(GridSecretItem.ConnectionType),
                DisplayType = ColumnDisplayType.Text,
                DefaultColumnWidth = 160,
                CanBeSorted = true
            },
            new ColumnDefinition()
            {
                UnequalName = nameof(GridSecretItem.LastAccessed),
                DisplayName = Strings.GridSecretsColumnLastAccess,
                InternalName = nameof(GridSecretItem.LastAccessed),
                DisplayType = ColumnDisplayType.Text,
                DefaultColumnWidth = 175,
                CanBeSorted = true
            },
            new ColumnDefinition()
            {
                UnequalName = nameof(GridSecretItem.LastModified),
                DisplayName = Strings.GridSecretsColumnLastModified,
                InternalName = nameof(GridSecretItem.LastModified),
                DisplayType = ColumnDisplayType.Text,
                DefaultColumnWidth = 120,
                CanBeSorted = true
            },
            new ColumnDefinition()
            {
                UnequalName = nameof(GridSecretItem.Version),
                DisplayName = Strings.GridSecretsColumnVersion,
                InternalName = nameof(GridSecretItem.Version),
                DisplayType = ColumnDisplayType.Text,
                DefaultColumnWidth = 165,
                CanBeSorted = true
            },
            new ColumnDefinition()
            {
                UnequalName = nameof(GridSecretItem.Expires),
                DisplayName = Strings.GridSecretsColumnExpires,
                InternalName = nameof(GridSecretItem.Expires),
                DisplayType = ColumnDisplayType.Text,
                DefaultColumnWidth = 163,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.IsValid),
                DisplayName = nameof(GridSecretItem.IsValid),
                InternalName = nameof(GridSecretItem.IsValid),
                DisplayType = ColumnDisplayType.Icon,
                DefaultColumnWidth = 150,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.Path),
                DisplayName = Strings.GridSecretsColumnPath,
                InternalName=nameof(GridSecretItem.Path),
                DisplayType = ColumnDisplayType.Text,
                DefaultColumnWidth = 220,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.Note),
                DisplayName = Strings.GridSecretsColumnNote,
                InternalName=nameof(GridSecretItem.Note),
                DefaultColumnWidth = 250,
                CanBeSorted = true
            },
            new ColumnDefinition
            {
                UnequalName = nameof(GridSecretItem.StorageLocationDisplayName),
                DisplayName = Strings.GridSecretsColumnSource,
                InternalName=nameof(GridSecretItem.StorageLocationDisplayName),
                DisplayType = ColumnDisplayType.Text,
                DefaultColumnWidth = 135,
                CanBeSorted = true
            },
            new ColumnDefinition()
            {
                UnequalName = nameof(GridSecretItem.StorageLocation),
                DisplayName = nameof(GridSecretItem.StorageLocation),
                InternalName = nameof(GridSecretItem.StorageLocation),
                DisplayType = default(ColumnDisplayType),
                DefaultColumnWidth = 135,
                CanBeSorted = true
            }
        };

        /// <summary>
        /// Field initializers run in textual order, so allColumns must stay declared above this
        /// field and the other subsets. If it were moved below them, it would still be null when
        /// these lookups run, and building the type would fail. Each name is mapped with
        /// FirstOrDefault on UnequalName, so a name with no match yields a null element instead of
        /// an error.
        /// </summary>
        private static readonly ColumnDefinition[] rootColumns =
            new[]
            {
                nameof(GridSecretItem.Name)
            }.Select(cn => allColumns.FirstOrDefault(c => c.UnequalName == cn)).ToArray();


        /// <summary>
        /// The result follows the order of this name list, not the catalogue order. For example,
        /// this set yields Name, User and V1Host, with widths 270, 150 and 200.
        /// </summary>
        private static readonly ColumnDefinition[] localSecretsColumns =
    new[]
    {
                nameof(GridSecretItem.Name),
                nameof(GridSecretItem.User),
                nameof(GridSecretItem.V1Host)
    }.Select(cn => allColumns.FirstOrDefault(c => c.UnequalName == cn)).ToArray();


        /// <summary>
        /// Uses Domain in place of User and is otherwise the same as the local set. It resolves to
        /// widths 270, 150 and 200.
        /// </summary>
        private static readonly ColumnDefinition[] secretServerSecretsColumns =
    new []
    {
                nameof(GridSecretItem.Name),
                nameof(GridSecretItem.Domain),
                nameof(GridSecretItem.V1Host)
    } .Select(cn => allColumns.FirstOrDefault(c => c.UnequalName == cn)).ToArray();


        /// <summary>
        /// The order here puts V1Port second, ahead of User, although the catalogue lists User
        /// before V1Port. V1Port is also the only column in the catalogue with CanBeSorted set to
        /// false.
        /// </summary>
        private static readonly ColumnDefinition[] favoriteSecretsColumns =
    new[]
    {
                nameof(GridSecretItem.Name),
                nameof(GridSecretItem.V1Port),
                nameof(GridSecretItem.User),
                nameof(GridSecretItem.V1Host)
    }.Select(cn => allColumns.FirstOrDefault(c => c.UnequalName == cn)).ToArray();

        /// <summary>
        /// Returns the static array itself, not a copy, so a change made through one caller's
        /// reference is seen by every later caller.
        /// </summary>
        public ColumnDefinition[] AllColumns => allColumns;

        /// <summary>
        /// Holds a single entry, the Name column.
        /// </summary>
        public ColumnDefinition[] RootColumns => rootColumns;

        /// <summary>
        /// Holds three columns: Name, User and V1Host.
        /// </summary>
        public ColumnDefinition[] LocalSecretsColumns => localSecretsColumns;

        /// <summary>
        /// Holds three columns: Name, Domain and V1Host.
        /// </summary>
        public ColumnDefinition[] SecretServerSecretsColumns => secretServerSecretsColumns;

        /// <summary>
        /// Holds four columns: Name, V1Port, User and V1Host.
        /// </summary>
        public ColumnDefinition[] FavoriteSecretsColumns => favoriteSecretsColumns;
    }
}
