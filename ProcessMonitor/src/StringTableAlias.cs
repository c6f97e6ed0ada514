namespace ProcessMonitor
{
    /// <summary>
    /// The string-table alias ProcessSessionWatcher reads its text through, joined to the code's own reader in Common.
    /// </summary>
    internal static class c9deed39c14a2e690495a425c81bb8f21
    {
        internal static string c4de9c593dad482c0d008e14a4aa6d45f(int offset) => A.EmbeddedStrings.GetString(offset);
    }
}
