/*
 * This is a session view model that also exposes its RDP secret.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public interface IRdpSessionViewModel : ISessionViewModel
    {
        RdpSecret RdpSecret { get; }
    }
}
