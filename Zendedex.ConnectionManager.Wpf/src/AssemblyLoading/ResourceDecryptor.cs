namespace AssemblyLoading
{
    /// <summary>
    /// The embedded-assembly decoder EmbeddedAssemblyLoader calls, joined to the code's own reader in Common.
    /// </summary>
    internal static class ResourceDecryptor
    {
        internal static byte[] Decrypt(long length, System.IO.Stream resource) => A.ResourceDecoder.Extract(length, resource);
    }
}
