/*
 * Exposes an expiry as a tick count, with an asynchronous refresh.
 */
using System.Threading.Tasks;

namespace Mappings
{
    internal interface ISecretExpiryTracker
    {
        Task RefreshExpiry();
        long ExpiryTicks { get; }
    }
}
