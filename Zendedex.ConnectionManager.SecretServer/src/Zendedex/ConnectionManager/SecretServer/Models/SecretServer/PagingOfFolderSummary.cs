namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    public class PagingOfFolderSummary : Paging<FolderSummary>
    {
    }
}
