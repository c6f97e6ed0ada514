/*
 * Request with one flag saying whether the user asked for encrypted mode to be disabled.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public sealed class DisableEncryptedModeRequest
    {
        public bool IsRequestedByUser { get; set; }               
    }
}
