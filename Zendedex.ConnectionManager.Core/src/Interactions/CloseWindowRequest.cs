/*
 * Payload for a close-window interaction, with a flag marking the main window.
 */
namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class CloseWindowRequest
    {
        public bool IsMainWindow { get; set; }
    }
}
