/*
 * Stops protocol handling asynchronously; stopping is the only operation this interface exposes.
 */
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IProtocolHandlerManager
    {
        Task Stop();
    }
}
