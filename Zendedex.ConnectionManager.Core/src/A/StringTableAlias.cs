using System.IO;

namespace A
{
    /// <summary>
    /// The string-table and decoder aliases the core's classes read through, joined to the code's own reader in Common.
    /// </summary>
    internal static class c864de68df4cd3df2fa0aff28d28d2616 { internal static string c2307e5884d02ae647a8821099679054b(int offset) => EmbeddedStrings.GetString(offset); }

    internal static class cbd2b37d81119e102a483a191d402128d { internal static byte[] c785e468cc5a323d5ec59cbacfcd5b61c(long length, Stream resource) => ResourceDecoder.Extract(length, resource); }
}

namespace StringProtection
{
    internal static class ProtectedStrings { internal static string Get(int offset) => A.EmbeddedStrings.GetString(offset); }
}

namespace StringTable
{
    internal static class StringTableDecoder { internal static byte[] Decode(long length, Stream resource) => A.ResourceDecoder.Extract(length, resource); }
}

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal static class StringResources { internal static string Get(int offset) => global::A.EmbeddedStrings.GetString(offset); }
}
