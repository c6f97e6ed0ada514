/*
 * Request carrying a tag, a user name and whether a password is needed for login.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class ConfirmUsernamePasswordRequest
    {      
        public string Tag { get; set; }
        public string UserName { get; set; }        
        public bool NeedPasswordForLogin { get; set; }        
    }
}
