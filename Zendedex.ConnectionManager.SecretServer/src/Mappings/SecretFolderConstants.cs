namespace Mappings
{
    /// <summary>
    /// The key the folder cache files root folders under (they have no parent id).
    /// </summary>
    internal static class SecretFolderConstants
    {
        public const string RootFolderId = "-1";
    }
}
