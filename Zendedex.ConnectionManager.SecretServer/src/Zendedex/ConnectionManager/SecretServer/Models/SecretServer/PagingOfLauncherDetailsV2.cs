namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    public class PagingOfLauncherDetailsV2 : Paging<LauncherDetailsV2>
    {
    }
}
