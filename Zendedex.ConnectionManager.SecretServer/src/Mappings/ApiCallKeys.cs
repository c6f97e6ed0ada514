namespace Mappings
{
    /// <summary>
    /// Key prefixes of the answer times the client records.
    /// </summary>
    internal static class ApiCallKeys
    {
        public const string SecretCallIdKeyBase = "Secret";
    }
}
