using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Common.Interfaces.Security
{
    /// <summary>
    /// Keeps the list of secret server URLs the user has approved, asking the user for a new one.
    /// </summary>
    public interface ISecretServerUrlApprovalManager
    {
        void Load();

        void Unload();

        Task<bool> ProcessSecretServerUrlApproval(string url);

        bool ContainsUrlDomain(string urlDomain);
    }
}
