namespace Zendedex.ConnectionManager.SecretServer.Models
{
    /// <summary>
    /// What the user gives to open a restricted secret: a comment, a ticket, a double-lock password,
    /// and whether to check it out.
    /// </summary>
    public class RestrictSecret
    {
        public string SecretId { get; set; }

        public string Comment { get; set; }

        public string DoubleLockPassword { get; set; }

        public string TicketNumber { get; set; }

        public string TicketSystemId { get; set; }

        public bool ForseCheckout { get; set; }
    }
}
