namespace Zendedex.ConnectionManager.Wpf
{
    /// <summary>
    /// Names the WPF side shares: the list views whose column settings are kept apart, the grid's
    /// name column, and the prefix that turns a stored terminal colour into an HTML colour.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Prefix of the stored terminal colours ("RRGGBB"), so "#" + value reads as an HTML colour.
        /// </summary>
        public const string PROTOCOL_COLORS_REGEX_IDENTIFIER = "#";

        /// <summary>
        /// SortMemberPath of the grids' name column.
        /// </summary>
        public const string NameColumn = "Name";

        /// <summary>
        /// The view names the list views pass to the column definition manager.
        /// </summary>
        public static class TransitionNames
        {
            /// <summary>Folders of a local storage (ExplorerView).</summary>
            public const string FavoritesListName = "Folders";

            /// <summary>Secrets of a vault server (ExplorerView).</summary>
            public const string SecretServerListName = "Secrets";

            /// <summary>Secrets shared with the user (SharedSecretsView).</summary>
            public const string SharedWithMeListName = "SecretsView";

            /// <summary>The user's favourites (FavoritesView).</summary>
            public const string MyFavoritesListName = "Favorites";

            /// <summary>The unlocked repositories (ExplorerView's root).</summary>
            public const string RootListName = "Unlocked repos";
        }
    }
}
