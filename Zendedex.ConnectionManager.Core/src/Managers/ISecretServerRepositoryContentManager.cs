namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Content operations on a secret server repository (creating and editing open the server's web pages).
    /// </summary>
    public interface ISecretServerRepositoryContentManager : IRepositoryContentManager
    {
    }
}
