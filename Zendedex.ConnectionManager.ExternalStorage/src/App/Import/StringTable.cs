namespace App.Import
{
    /// <summary>
    /// Alias of the string table reader the callers in this assembly use; joined to Common's reader.
    /// </summary>
    internal static class StringTable { internal static string GetString(int offset) => A.EmbeddedStrings.GetString(offset); }
}
