/*
 * Models for simple notification and confirmation dialogs. NotificationRequest holds the texts and
 * button names to show. ConfirmationRequest presets yes and cancel buttons. NotificationResponse
 * records which button was chosen and converts implicitly to bool.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class NotificationRequest
    {
        /// <summary>
        /// The confirm button defaults to "ok_button", and the cancel and alternate buttons default
        /// to null. Tag and AnotherArgument are not set here and stay null until assigned.
        /// </summary>
        public NotificationRequest(string title = null, string argument = null, string message = null, string info = null, string confirmButtonName = "ok_button", string cancelButtonName = null, string alternateButtonName = null)
        {
            Info = info;
            Title = title;
            Message = message;
            Argument = argument;
            CancelButtonName = cancelButtonName;
            ConfirmButtonName = confirmButtonName;
            AlternateButtonName = alternateButtonName;
        }

        public string Tag { get; set; }
        public string Info { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Argument { get; set; }
        public string AnotherArgument { get; set; }
        public string CancelButtonName { get; set; }
        public string ConfirmButtonName { get; set; }
        public string AlternateButtonName { get; set; }
    }

    public class ConfirmationRequest : NotificationRequest
    {
        /// <summary>
        /// Passes "yes_button" and "Cancel" as the button names, so the alternate button stays
        /// null.
        /// </summary>
        public ConfirmationRequest(string title = null, string argument = null, string message = null, string info = null)
            : base(title, argument, message, info, "yes_button", "Cancel") { }
    }

    public class NotificationResponse
    {
        /// <summary>
        /// Lets a response be tested directly, as in if (response), which is true only when the
        /// confirm button was selected; converting a null response throws NullReferenceException.
        /// </summary>
        public static implicit operator bool(NotificationResponse value) => value.ConfirmButtonSelected;
        public bool CancelButtonSelected { get; set; }
        public bool ConfirmButtonSelected { get; set; }
        public bool AlternateButtonSelected { get; set; }
    }
}
