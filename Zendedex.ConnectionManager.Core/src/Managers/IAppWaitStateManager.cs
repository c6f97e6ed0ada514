/*
 * Turns the application wait state on and off, either creating a new scope or using a given one,
 * and restores the app state from a scope.
 */
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IAppWaitStateManager
    {
        Task<IWaitStateScope> ActivateAppWaitState();

        Task<IWaitStateScope> DeactivateAppWaitState();

        Task ActivateAppWaitState(IWaitStateScope scope);

        Task DeactivateAppWaitState(IWaitStateScope scope);

        Task RestoreAppState(IWaitStateScope scope);
    }
}
