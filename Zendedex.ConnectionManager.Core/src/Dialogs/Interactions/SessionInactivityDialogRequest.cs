namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    /// <summary>
    /// Request to the UI to show the session inactivity dialog
    /// </summary>
    public class SessionInactivityDialogRequest
    {
        public SessionInactivityDialogRequest()
        { 
        }
        public string Tag { get; set; }
        /// <summary>
        /// Both values are whole minutes; no range is checked here, so zero or negative values pass
        /// through unchanged.
        /// </summary>
        public int InactivityMinutes { get; set; }
        public int UserActionTimeoutMinutes { get; set; }
    }
}
