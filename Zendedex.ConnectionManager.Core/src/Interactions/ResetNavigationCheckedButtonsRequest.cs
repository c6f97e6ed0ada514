/*
 * Empty payload: raising the interaction is itself the whole signal.
 */
namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class ResetNavigationCheckedButtonsRequest
    {
    }
}
