/*
 * Describes a ticket system choice: string id, name, default flag, ticket-number requirement
 * option and a message to display.
 */
namespace Zendedex.ConnectionManager.SecretServer.Models
{
    public class TicketSystem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public SecretServer.ForceRequireTicketSystemOptions ForceRequireTicketNumber { get; set; }
        public string DisplayMessage { get; set; }
    }
}
