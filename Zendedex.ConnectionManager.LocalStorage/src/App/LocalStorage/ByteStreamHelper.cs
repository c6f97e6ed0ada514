namespace App.LocalStorage
{
    // The embedded-assembly loader reads through Common's resource decoder.
    internal static class ByteStreamHelper { public static byte[] ReadBytes(long length, System.IO.Stream stream) => A.ResourceDecoder.Extract(length, stream); }
}
