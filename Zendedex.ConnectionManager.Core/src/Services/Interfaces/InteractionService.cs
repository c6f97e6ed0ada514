/*
 * Shows a dialog for each of three request types by resolving the matching IDialogHandler from the
 * MvvmCross IoC container and awaiting its ShowRequestAsync. A null response becomes an
 * InvalidOperationException, so callers get either a response or an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels;
using MvvmCross;
using Autofac;
using Zendedex.ConnectionManager.Core.Dialogs;
using Autofac.Core;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;

namespace Zendedex.ConnectionManager.Core.Services.Interfaces
{
   public class InteractionService : IInteractionService
   {
      /// <summary>
      /// Handles the managed-folder request, which MenuGenerator.GetSecretFolderHierarchyAsync
      /// sends; the resolved handler is whatever is registered for EditFolderRequest and
      /// FolderDialogResponse.
      /// </summary>
      public async Task<FolderDialogResponse> ShowDialogRequest(EditFolderRequest request, CancellationToken cancellationToken = default(CancellationToken))
      {
         var dialogHandlerTask = ResolveHandler<EditFolderRequest, FolderDialogResponse>(request);

         FolderDialogResponse response = await dialogHandlerTask.ShowRequestAsync(request, cancellationToken);

          //Service failed to show the dialog request.
          if (response == null)
          {
             throw new InvalidOperationException("Failed to show request");
          }

         return response;
      }

         /// <inheritdoc />
         public async Task<SshSecretResponse> ShowDialogRequest(SshSecretRequest request, CancellationToken cancellationToken = default(CancellationToken))
      {
         // The generic arguments choose the registration, so the SSH console handler is used only
         // if it is registered under this request and response pair.
         var dialogHandlerTask = ResolveHandler<SshSecretRequest, SshSecretResponse>(request);

         // Display the dialog...
         SshSecretResponse response = await dialogHandlerTask.ShowRequestAsync(request, cancellationToken);

         // Service failed to show the dialog request.
         if (response == null)
         {
            throw new InvalidOperationException("Failed to show request");
         }

         return response;
      }

      /// <inheritdoc />
      public async Task<RdpSecretResponse> ShowDialogRequest(RdpSecretRequest request, CancellationToken cancellationToken = default(CancellationToken))
      {
         // Same pattern as the SSH overload, resolved for the RDP request and response types.
         var dialogHandlerTask = ResolveHandler<RdpSecretRequest, RdpSecretResponse>(request);

         // Display the dialog...
         RdpSecretResponse response = await dialogHandlerTask.ShowRequestAsync(request, cancellationToken);

         // Service failed to show the dialog request.
         if (response == null)
         {
            throw new InvalidOperationException("Failed to show request");
         }

         return response;
      }

      private IDialogHandler<TRequest, TResponse> ResolveHandler<TRequest, TResponse>(RepositoryEntityRequest request) where TRequest : RepositoryEntityRequest where TResponse : DialogResultResponse
      {
         // A new resolve happens on every call, so the handler's lifetime follows its container
         // registration; the request argument plays no part in the lookup.
         var dialogHandlerTask = Mvx.IoCProvider.Resolve<IDialogHandler<TRequest, TResponse>>();
         return dialogHandlerTask;
      }
   }
}
