/*
 * Starts and stops a watchdog, both asynchronously.
 */
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IWatchDogManager
    {
        Task Start();
        Task Stop();
    }
}
