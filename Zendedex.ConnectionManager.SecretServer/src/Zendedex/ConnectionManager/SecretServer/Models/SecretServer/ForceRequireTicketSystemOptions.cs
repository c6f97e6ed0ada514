namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// What a ticket system asks for with a request: nothing, a ticket number, a comment, either or both.
    /// </summary>
    public enum ForceRequireTicketSystemOptions
    {
        None,
        No,
        Optional,
        Required,
        TicketNumber,
        Either,
        Both
    }
}
