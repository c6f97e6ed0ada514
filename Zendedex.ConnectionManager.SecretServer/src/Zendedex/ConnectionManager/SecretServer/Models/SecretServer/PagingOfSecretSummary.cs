namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    public class PagingOfSecretSummary : Paging<SecretSummary>
    {
    }
}
