namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    public class PagingOfSecretAccessModel : Paging<SecretAccessModel>
    {
    }
}
