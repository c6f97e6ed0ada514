/*
 * Presents the SSH secrets under a request's root folder as a console menu tree, without the
 * search box the RDP handler enables. Each child folder becomes an option listing its secrets,
 * deeper folders are added when chosen, and a chosen secret goes to the base handler's GetData.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Hmi;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Services.Interfaces;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.ViewModels;
using Console = Colorful.Console;

namespace Zendedex.ConnectionManager.Core.Dialogs.Console
{
   /// <summary>
   /// Handles transforming requests/responses
   /// between the HMI and the actual data model.
   /// </summary>
   public class ConsoleSshDialogHandler : BaseConsoleDialogHandler<SshSecretRequest, SshSecretResponse>
   {
      protected override async Task ShowRequest(SshSecretRequest request, CancellationToken cancellationToken)
      {
         var menu = new ConsoleActionMenu($"SSH Connections")
         {
            BreadcrumbHeader = $"Connections - {request.RootFolder.Name}",
         };
         PopulateMenu(menu, request, request.RootFolder, cancellationToken);

         // Wait for a selection...
         await menu.Show();
      }

      private void PopulateMenu(ActionMenu menu, SshSecretRequest request, SecretFolder folder, CancellationToken cancellationToken)
      {
         foreach (var sub in folder.ChildFolders)
         {
            ActionMenu subMenu = null;
            // subMenu is declared null first so the lambda can capture it; it is assigned before
            // the option can run, and running it adds the next level of folders beneath.
            subMenu = menu.AddOption($"{sub.Name}", () => PopulateMenu(subMenu, request, sub, cancellationToken));
            
            foreach (var sshSecret in sub.Secrets)
            {
               // Every secret here must be an SshSecret, or the cast throws InvalidCastException.
               subMenu.AddOption(((SshSecret)sshSecret).Name, () => Select(sshSecret, cancellationToken));
            }
         }
      }

      /// <summary>
      /// Passes null and the chosen secret to the base class's GetData.
      /// </summary>
      private async Task Select(Secret secret, CancellationToken cancellationToken)
      {
         await GetData(null, secret);
      }
   }
}
