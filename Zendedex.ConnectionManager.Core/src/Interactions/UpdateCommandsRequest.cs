/*
 * Empty payload: the interaction alone signals that commands should update.
 */
namespace Zendedex.ConnectionManager.Core.Interactions
{
    public class UpdateCommandsRequest
    {
    }
}
