using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models.Security;

namespace Zendedex.ConnectionManager.Common.Interfaces.Security
{
    /// <summary>
    /// Checks the TLS certificate of a server URL (the spelling "Validaton" is the one its callers use).
    /// </summary>
    public interface ITlsValidatonManager
    {
        Task<TlsValidationResult> Validate(string url);
    }
}
