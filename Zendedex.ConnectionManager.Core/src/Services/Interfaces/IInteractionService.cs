/*
 * Dialogs are shown for editing a folder and for SSH and RDP secrets. The overload is picked by
 * request type, and each call can be awaited and cancelled through the optional token.
 */
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;

namespace Zendedex.ConnectionManager.Core.Services.Interfaces
{
    public interface IInteractionService
    {
        Task<FolderDialogResponse> ShowDialogRequest(EditFolderRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<SshSecretResponse> ShowDialogRequest(SshSecretRequest request, CancellationToken cancellationToken = default(CancellationToken));

        Task<RdpSecretResponse> ShowDialogRequest(RdpSecretRequest request, CancellationToken cancellationToken = default(CancellationToken));
    }
}
