using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;

namespace Zendedex.ConnectionManager.Core.Dialogs.Console
{
    /// <summary>
    /// Base of the text-console dialog handlers: runs the handler's menu and returns the response
    /// filled by GetData from the chosen folder or secret.
    /// </summary>
    public abstract class BaseConsoleDialogHandler<TRequest, TResponse> : IDialogHandler<TRequest, TResponse>
        where TResponse : DialogResultResponse, new()
    {
        private TResponse _response;

        public async Task<TResponse> ShowRequestAsync(TRequest request, CancellationToken cancellationToken)
        {
            _response = new TResponse();
            await ShowRequest(request, cancellationToken).ConfigureAwait(false);
            return _response;
        }

        protected abstract Task ShowRequest(TRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Puts the choice into the response's Folder or Secret property (where the response has one
        /// of that type) and marks the response confirmed.
        /// </summary>
        protected Task GetData(SecretFolder folder, Secret secret)
        {
            foreach (var property in typeof(TResponse).GetProperties())
            {
                if (!property.CanWrite)
                    continue;
                if (folder != null && property.Name == "Folder" && property.PropertyType.IsInstanceOfType(folder))
                    property.SetValue(_response, folder);
                if (secret != null && property.Name == "Secret" && property.PropertyType.IsInstanceOfType(secret))
                    property.SetValue(_response, secret);
            }
            _response.Result = folder != null || secret != null;
            return Task.CompletedTask;
        }
    }
}
