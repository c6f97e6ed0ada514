namespace Mappings
{
    /// <summary>
    /// Hidden-string alias of this assembly's callers, joined to Common's string-table reader.
    /// </summary>
    internal static class StringTable { internal static string ReadPackedString(int offset) => A.EmbeddedStrings.GetString(offset); }
}
