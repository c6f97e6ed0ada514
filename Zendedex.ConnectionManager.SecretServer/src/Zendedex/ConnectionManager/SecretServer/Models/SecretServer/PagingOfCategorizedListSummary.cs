namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    public class PagingOfCategorizedListSummary : Paging<CategorizedListSummary>
    {
    }
}
