namespace Zendedex.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// The answer to a change of an access request: the request with its new state.
    /// </summary>
    public class SecretAccessActionResultModel : SecretAccessModel
    {
    }
}
