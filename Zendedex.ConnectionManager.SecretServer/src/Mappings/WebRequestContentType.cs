namespace Mappings
{
    /// <summary>
    /// Media types the client accepts.
    /// </summary>
    internal static class WebRequestContentType
    {
        public const string JSON = "application/json";
        public const string TEXT_PLAIN = "text/plain";
    }
}
