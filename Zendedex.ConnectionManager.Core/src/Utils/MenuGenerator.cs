/*
 * Helpers that reach the interaction service and the repository adapters through the MvvmCross IoC
 * container. One opens the managed-folder dialog over a settings root; the other gathers one
 * folder per registered adapter for a given id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MvvmCross;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Services.Interfaces;
using Zendedex.ConnectionManager.Core.ViewModels;

namespace Zendedex.ConnectionManager.Core.Utils
{
   public static class MenuGenerator
   {
      /// <summary>
      /// Shows the managed folder menu, whose "Add Folder" offers folders from the given adapters
      /// (each connected to its repository).
      /// </summary>
      public static async Task<List<SecretFolder>> GetSecretFolderHierarchyAsync(IEnumerable<ISecretRepositoryAdapter> repositoryAdapters
         , CancellationToken cancellationToken = default(CancellationToken))
      {
         var nav = Mvx.IoCProvider.Resolve<IInteractionService>();

         // Id "-1" with an empty name marks the root as the settings view in the folder dialog
         // handler.
         FolderDialogResponse response = await nav.ShowDialogRequest(new EditFolderRequest() { RootFolder = new SecretFolder() { Id = "-1", Name = "" }, RepositoryAdapters = repositoryAdapters }).ConfigureAwait(false);

         // The service throws on a null response, so only Folders needs checking; both a null and
         // an empty list give null, never an empty list.
         if (response.Folders != null && response.Folders.Any())
         {
            return response.Folders.ToList();
         }

         return null;
      }

      public static async Task<List<SecretRepositoryEntity>> GetSecretRepositoryChildren(int? folderId
         , CancellationToken cancellationToken = default(CancellationToken))
      {
         List<SecretRepositoryEntity> resultsEntity = new List<SecretRepositoryEntity>();
         // Every adapter registered in the container is queried in order, one awaited call at a
         // time.
         var taskAdapters = Mvx.IoCProvider.Resolve<IEnumerable<ISecretRepositoryAdapter>>().ToList();
         foreach (var repositoryAdapter in taskAdapters)
         {
            // A null folderId passes a null id string; for example, 5 becomes "5". Each adapter
            // adds one entry, and each SecretFolder is stored as a SecretRepositoryEntity.
            SecretFolder repositoryEntity = await repositoryAdapter.GetFolder(folderId?.ToString()).ConfigureAwait(false);
            resultsEntity.Add(repositoryEntity);
         }
         return resultsEntity;
      }
   }
}
