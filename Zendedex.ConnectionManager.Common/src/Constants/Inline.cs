namespace Zendedex.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Texts shown inline in the views.
    /// </summary>
    public static class Inline
    {
        public const string InitialExplorerMessage = "Select a folder or a connection to see its content.";
    }
}
