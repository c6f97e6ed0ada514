using System.Threading;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Dialogs
{
    /// <summary>
    /// Shows one kind of dialog request and returns its response; resolved from the container by
    /// the InteractionService.
    /// </summary>
    public interface IDialogHandler<TRequest, TResponse>
    {
        Task<TResponse> ShowRequestAsync(TRequest request, CancellationToken cancellationToken);
    }
}
