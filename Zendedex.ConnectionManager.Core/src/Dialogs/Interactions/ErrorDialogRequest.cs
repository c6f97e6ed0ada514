/*
 * Request carrying a tag and a message text for an error dialog.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class ErrorDialogRequest
    {
        public string Tag { get; set; }
        public string Message { get; set; }
    }
}
