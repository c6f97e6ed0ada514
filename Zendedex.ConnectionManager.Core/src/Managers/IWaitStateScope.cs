/*
 * Identifies a wait state scope by id and reports whether it is in the wait state.
 */
namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IWaitStateScope
    {
        string Id { get; }

        bool IsInWaitState { get; }
    }
}
