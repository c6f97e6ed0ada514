/*
 * Dialog result extended with a user name and a password.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class ConfirmUsernamePasswordResponse : DialogResultResponse
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
