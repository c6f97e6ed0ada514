namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Each value equals its bit count, so (int)Depth24Bit gives 24.
    /// </summary>
    public enum ColorDepth
    {
        Depth15Bit = 15,
        Depth16Bit = 16,
        Depth24Bit = 24,
        Depth32Bit = 32,
        // Name the WPF program (005) uses.
        Bits24 = Depth24Bit
    }
}
