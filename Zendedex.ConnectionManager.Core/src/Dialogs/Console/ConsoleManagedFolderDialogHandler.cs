/*
 * Runs a console menu that lets the user browse the root folder's direct children, mark each one
 * managed or unmanaged, and add folders fetched from the request's repository adapters.
 * ShowRequest builds the top menu. Each folder option opens SelectFolder, whose single toggle
 * calls ManageFolder or UnmanageFolder, and "Add Folder" leads through AddFolder to AddSelection.
 * Every step changes the same request.RootFolder.ChildFolders list and the same top menu's
 * Options, then shows that top menu again. Folders are matched by Id in the list and by caption in
 * the menu, so two folders with the same name share one menu entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Hmi;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Utils;
using Console = Colorful.Console;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;

namespace Zendedex.ConnectionManager.Core.Dialogs.Console
{
   /// <summary>
   /// Handles transforming requests/responses
   /// between the HMI and the actual data model.
   /// </summary>
   public class ConsoleManagedFolderDialogHandler : BaseConsoleDialogHandler<EditFolderRequest, FolderDialogResponse>
   {
      protected override async Task ShowRequest(EditFolderRequest request, CancellationToken cancellationToken)
      {
         var menu = new ConsoleActionMenu("Managed Folders")
         {
            BreadcrumbHeader = $"Edit Credentials - {request.RootFolder.Name} - Managed Folders",
            ShowSearch = true,
         };

         // The root built by MenuGenerator.GetSecretFolderHierarchyAsync has Id "-1" and an empty
         // name, so the breadcrumb shows "Settings" in place of a blank segment.
         if (request.RootFolder.Id == "-1")
         {
            menu.BreadcrumbHeader = $"Edit Credentials - Settings - Managed Folders";
         }

         // Folder options are added before "Add Folder", so that action is listed after the
         // existing folders.
         await PopulateMenu(menu, request, request.RootFolder, cancellationToken).ConfigureAwait(false);

         menu.AddOption("Add Folder", () => AddFolder(menu, request, cancellationToken));

         // Wait for a selection...
         await menu.Show();
      }

      private async Task PopulateMenu(ConsoleActionMenu menu, FolderDialogRequest request, SecretFolder rootFolder
         , CancellationToken cancellationToken)
      {
         // Only direct children get options; nested folders are not walked, and each tag reflects
         // IsManaged at the moment the menu is built.
         foreach (var folder in rootFolder.ChildFolders)
         {
            menu.AddOption(folder.Name, () => SelectFolder(menu, request, folder, cancellationToken), folder.IsManaged ? "MANAGED" : "UNMANAGED");
         }
      }

      /// <summary>
      /// Collects one folder per repository adapter for the request's parent id (without a parent,
      /// each repository's top folders, by name), and shows them as candidates for adding.
      /// </summary>
      private async Task AddFolder(ConsoleActionMenu menu, FolderDialogRequest request, CancellationToken cancellationToken)
      {
         List<SecretFolder> results = new List<SecretFolder>();
         var taskAdapters = request.RepositoryAdapters.ToList();
         foreach (var repositoryAdapter in taskAdapters)
         {
            // Without a parent, each adapter's folders are sorted only among themselves. For
            // example, adapter A returning [b, a] and adapter B returning [c] gives a, b, c in
            // adapter order, not one merged sort.
            if (request.ParentId == null)
            {
               results.AddRange((await repositoryAdapter.GetChildFolders().ConfigureAwait(false)).OrderBy(o => o.Name));
               continue;
            }
            SecretFolder repositoryEntity = await repositoryAdapter.GetFolder(request.ParentId).ConfigureAwait(false);
            results.Add(repositoryEntity);
         }

         // An empty result means no adapters are registered, or none has a top folder; with a
         // parent every adapter adds one entry even when it returns null.
         if (!results.Any())
         {
            System.Console.WriteLine("Doesn't appear you have any Folders, go check your connections!");
         }
         else
         {
            // Each candidate option captures its own folder, so choosing one hands that exact
            // instance to AddSelection.
            ConsoleActionMenu sub = new ConsoleActionMenu("Secret Folders to Add");
            foreach (var folder in results)
            {
               sub.AddOption(folder.Name, () => AddSelection(sub, menu, request, folder, cancellationToken));
            }
            await sub.Show();
         }
      }

      private async Task AddSelection(ConsoleActionMenu subMenu, ConsoleActionMenu menu, FolderDialogRequest request, SecretFolder folder, CancellationToken cancellationToken)
      {
         // The chosen instance itself joins the root's children, so later Id lookups in
         // ManageFolder and UnmanageFolder find it.
         request.RootFolder.ChildFolders.Add(folder);
         menu.Options.Remove(subMenu);
         // Any existing option with the same caption is dropped before the new one is added, so
         // the menu keeps one entry per folder name; only the first match is removed.
         menu.Options.Remove(menu.Options.FirstOrDefault(o => o.Caption == folder.Name));
         menu.AddOption(folder.Name, () => SelectFolder(menu, request, folder, cancellationToken), folder.IsManaged ? "MANAGED" : "UNMANAGED");
         await menu.Show(true);

         return;

      }
      private async Task SelectFolder(ConsoleActionMenu menu, FolderDialogRequest request, SecretFolder folders, CancellationToken cancellationToken)
      {
         var subMenu = new ConsoleActionMenu($"{folders.Name}")
         {
            BreadcrumbHeader = $"Edit Credentials - {request.RootFolder.Name} - {folders.Name}"
         };

         // The sub-menu offers one action, the opposite of the folder's current IsManaged state.
         if (folders.IsManaged)
         {
            subMenu.AddOption("Un-Manage", () => UnmanageFolder(subMenu, request, folders, menu, cancellationToken));
         }
         else
         {
            subMenu.AddOption("Manage", () => ManageFolder(subMenu, request, folders, menu, cancellationToken));
         }

         await subMenu.Show(true);
      }

      private async Task ManageFolder(ConsoleActionMenu subMenu, FolderDialogRequest request, SecretFolder folders, ConsoleActionMenu menu, CancellationToken cancellationToken)
      {
         // The folder must be among the root's children by Id, and its caption must be in the top
         // menu, or these lookups fail; the tag is updated so the top menu shows the new state.
         request.RootFolder.ChildFolders.FirstOrDefault(o => o.Id == folders.Id).IsManaged = true;
         menu.Options.First(o => o.Caption == folders.Name).Tag = "MANAGED";
         // Clearing leaves the sub-menu with no actions before control returns to the top menu.
         subMenu.Options.Clear();
         await menu.Show(true);
      }
      private async Task UnmanageFolder(ConsoleActionMenu subMenu, FolderDialogRequest request, SecretFolder folders, ConsoleActionMenu menu, CancellationToken cancellationToken)
      {
         // Mirrors ManageFolder: the state and the menu tag are set back to unmanaged, with the
         // same Id and caption lookups.
         request.RootFolder.ChildFolders.FirstOrDefault(o => o.Id == folders.Id).IsManaged = false;
         menu.Options.First(o => o.Caption == folders.Name).Tag = "UNMANAGED";
         subMenu.Options.Clear();
         await menu.Show(true);
      }
   }
}
