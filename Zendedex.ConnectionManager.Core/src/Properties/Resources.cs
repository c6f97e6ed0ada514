namespace Zendedex.ConnectionManager.Core.Properties
{
    /// <summary>
    /// The texts one session view model reads as Properties.Resources; the same texts as Core.Resources.
    /// </summary>
    internal static class Resources
    {
        internal const string ExternalAppCloseDialogMessage = Core.Resources.ExternalAppCloseDialogMessage;
    }
}
