/*
 * Checks asynchronously whether the domain of a URL is allowed.
 */
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.ProtocolHandler
{
    public interface IDomainValidationManager
    {
        Task<bool> CheckIsDomainAllowed(string url);
    }
}
