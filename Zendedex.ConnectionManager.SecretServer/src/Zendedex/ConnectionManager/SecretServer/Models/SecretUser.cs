/*
 * Holds a user's name, string identifier and email address.
 */
namespace Zendedex.ConnectionManager.SecretServer.Models
{
    public class SecretUser
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Email { get; set; }
    }
}
