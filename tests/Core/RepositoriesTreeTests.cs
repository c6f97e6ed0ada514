using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Tests.Core
{
    /// <summary>
    /// The repositories tree as a user meets it, through the core as the program joins it (<see cref="CoreHost"/>):
    /// the tree shown with an encrypted local storage, its commands run, their dialogs answered.
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class RepositoriesTreeTests : IDisposable
    {
        private readonly CoreHost _host = new CoreHost();

        [Fact]
        public async Task Folders_CreatedThroughTheTreeShowInItAndAreStored()
        {
            var (adapter, _) = await _host.OpenLocalRepositoryAsync();
            var (tree, local) = await TreeSteps.ShowAsync(_host);

            await CreateFolderAsync(tree, "Servers");
            await TreeSteps.Until(() => local.Folders.Count == 1);
            var servers = local.Folders.Single();
            Assert.Same(servers, tree.SelectedNode);
            await CreateFolderAsync(tree, "Web servers");
            await TreeSteps.Until(() => servers.Folders.Count == 1);

            Assert.Equal(new[] { "Servers", "Web servers" }, new[] { servers.Name, servers.Folders.Single().Name });
            var stored = Assert.Single(await adapter.GetChildFolders());
            Assert.Equal("Web servers", Assert.Single(await adapter.GetChildFolders(stored)).Name);
        }

        [Fact]
        public async Task Folder_WithAnEmptyOrSymbolOnlyNameIsRefused()
        {
            var (adapter, _) = await _host.OpenLocalRepositoryAsync();
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            var checkedNames = new List<bool>();
            _host.Presenter.Answer = vm => TreeSteps.Fill<CreateFolderDialogViewModel>(vm, dialog =>
            {
                dialog.Name = "";
                checkedNames.Add(dialog.ConfirmCommand.CanExecute(null));
                dialog.Name = "***";
                dialog.ConfirmCommand.Execute(null);
                checkedNames.Add(dialog.HasErrors);
                dialog.CancelCommand.Execute(null);
            });

            tree.CreateFolderCommand.Execute(null);
            await TreeSteps.Until(() => checkedNames.Count == 2);
            await Task.Delay(300);

            Assert.Equal(new[] { false, true }, checkedNames);
            Assert.Empty(local.Folders);
            Assert.Empty(await adapter.GetChildFolders());
        }

        [Fact]
        public async Task Folder_IsRenamedThroughItsDialog()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            var folder = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            tree.SelectNodeCommand.Execute(local.Folders.Single());
            _host.Presenter.Answer = vm => TreeSteps.Fill<EditFolderDialogViewModel>(vm, dialog =>
            {
                Assert.Equal("Servers", dialog.Name);
                dialog.Name = "Web servers";
                dialog.ConfirmCommand.Execute(null);
            });

            Assert.True(tree.EditFolderCommand.CanExecute(null));
            tree.EditFolderCommand.Execute(null);
            await TreeSteps.Until(() => local.Folders.Single().Name == "Web servers");

            Assert.Equal("Web servers", local.Folders.Single().Name);
            Assert.Equal("Web servers", (await adapter.GetFolder(folder.Id)).Name);
        }

        [Fact]
        public async Task OwnFormatFile_ExportedFromAFolderIsImportedIntoAnother_AndTheRepositoryIsBackedUp()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            var servers = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = localId });
            await adapter.CreateSecret(new RdpSecret { Name = "web01", SecretRepositoryId = localId, ParentFolderId = servers.Id, ComputerName = "web01.corp" });
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            var file = Path.Combine(_host.Folder, "servers.json");
            _host.Presenter.Answer = vm => TreeSteps.Fill<ExportEntityDialogViewModel>(vm, dialog =>
            {
                dialog.ExportPath = file;
                dialog.ExportCommand.Execute(null);
            }) || TreeSteps.Fill<SelectFileDialogViewModel>(vm, dialog => dialog.SelectFilesCommand.Execute(new List<string> { file }));

            tree.SelectNodeCommand.Execute(local.Folders.Single(f => f.Name == "Servers"));
            tree.ExportSelectedItemCommand.Execute(null);
            await TreeSteps.Until(() => File.Exists(file));
            var archive = local.Folders.Single(f => f.Name == "Archive");
            tree.SelectNodeCommand.Execute(archive);
            tree.ImportFromJsonCommand.Execute(null);
            // The tree reads the local repository's folders again.
            await TreeSteps.Until(() => local.Folders.Single(f => f.Name == "Archive").Folders.Count == 1);

            Assert.Equal("Servers", local.Folders.Single(f => f.Name == "Archive").Folders.Single().Name);
            var imported = Assert.Single(await adapter.GetChildFolders(archive.SecretFolder));
            var secret = Assert.IsType<RdpSecret>(Assert.Single(await adapter.GetChildSecrets(imported)));
            Assert.Equal(new[] { "web01", "web01.corp" }, new[] { secret.Name, secret.ComputerName });

            // The repository node exports the whole repository: the backup of the local connections.
            file = Path.Combine(_host.Folder, "backup.json");
            tree.SelectNodeCommand.Execute(local);
            Assert.True(tree.ExportSelectedItemCommand.CanExecute(null));
            tree.ExportSelectedItemCommand.Execute(null);
            await TreeSteps.Until(() =>
            {
                try
                {
                    return File.ReadAllText(file).Contains("Archive");
                }
                catch (IOException)
                {
                    return false;
                }
            });
            Assert.Contains("Archive", File.ReadAllText(file));
        }

        [Fact]
        public async Task Folder_DroppedOnAnotherLeavesItsOldParentInTheTree()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            var servers = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            await adapter.CreateFolder(new SecretFolder { Name = "Db", SecretRepositoryId = localId, ParentFolderId = servers.Id });
            await adapter.CreateFolder(new SecretFolder { Name = "Web servers", SecretRepositoryId = localId, ParentFolderId = servers.Id });
            await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = localId });
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            FolderViewModel Node(string name) => local.Folders.Single(f => f.Name == name);
            var web = Node("Servers").Folders.Single(f => f.Name == "Web servers");

            // As the tree's view drops: the target node is selected, then the dropped node moved into it.
            tree.SelectNodeCommand.Execute(Node("Archive"));
            tree.MoveToSelectedCommand.Execute(web);
            await TreeSteps.Until(() => Node("Archive").Folders.Count == 1 && Node("Servers").Folders.Count == 1);

            Assert.Equal(new[] { "Db" }, Node("Servers").Folders.Select(f => f.Name));
            Assert.Equal(new[] { "Web servers" }, Node("Archive").Folders.Select(f => f.Name));
        }

        [Fact]
        public async Task Folder_CutInTheTreeIsPastedOnAnother()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            var servers = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            var web = await adapter.CreateFolder(new SecretFolder { Name = "Web servers", SecretRepositoryId = localId, ParentFolderId = servers.Id });
            var archive = await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = localId });
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            FolderViewModel Node(string name) => local.Folders.Single(f => f.Name == name);

            tree.SelectNodeCommand.Execute(Node("Servers").Folders.Single());
            tree.CutCommand.Execute(null);
            tree.SelectNodeCommand.Execute(Node("Archive"));
            await TreeSteps.Until(() => tree.PasteCommand.CanExecute(null));
            tree.PasteCommand.Execute(null);
            await TreeSteps.Until(() => Node("Archive").Folders.Count == 1 && Node("Servers").Folders.Count == 0);

            Assert.Equal("Web servers", Node("Archive").Folders.Single().Name);
            Assert.Equal(archive.Id, (await adapter.GetFolder(web.Id)).ParentFolderId);
        }

        [Fact]
        public async Task Folder_CutInTheExplorerIsPastedInAnotherFolder()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            var servers = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            var archive = await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = localId });
            var web = await adapter.CreateFolder(new SecretFolder { Name = "Web servers", SecretRepositoryId = localId, ParentFolderId = archive.Id });
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            FolderViewModel Node(string name) => local.Folders.Single(f => f.Name == name);

            tree.SelectNodeCommand.Execute(Node("Archive"));
            await TreeSteps.Until(() => TreeSteps.Explorer(_host).Folder?.Name == "Archive" && TreeSteps.Explorer(_host).Content.Count == 1);
            var explorer = TreeSteps.Explorer(_host);
            explorer.ItemSelectedCommand.Execute(explorer.Content.Single());
            await TreeSteps.Until(() => explorer.CutCommand.CanExecute(null));
            explorer.CutCommand.Execute(null);
            tree.SelectNodeCommand.Execute(Node("Servers"));
            await TreeSteps.Until(() => TreeSteps.Explorer(_host).Folder?.Name == "Servers" && TreeSteps.Explorer(_host).PasteCommand.CanExecute(null));
            TreeSteps.Explorer(_host).PasteCommand.Execute(null);
            await TreeSteps.Until(() => Node("Servers").Folders.Count == 1 && Node("Archive").Folders.Count == 0);

            Assert.Equal("Web servers", Node("Servers").Folders.Single().Name);
            Assert.Equal(servers.Id, (await adapter.GetFolder(web.Id)).ParentFolderId);
        }

        [Fact]
        public async Task Folder_WhoseRepositoryWasRemovedOffersNoCopy()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            tree.SelectNodeCommand.Execute(local.Folders.Single());

            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new RepositoryDeletedMessage(this, localId));
            await TreeSteps.Until(() => !tree.Repositories.Contains(local));
            tree.FocusChangedCommand.Execute(true);

            Assert.False(tree.CopyCommand.CanExecute(null));
        }

        /// <summary>
        /// A folder row's double-click (the grids' FolderDoubleClickCommand) opens the folder as the tree
        /// does: the tree selects its node and the explorer shows its rows. From the favorites it goes there.
        /// </summary>
        [Fact]
        public async Task FolderRow_DoubleClickedOpensInTheTreeAndTheExplorer()
        {
            var (adapter, localId) = await _host.OpenLocalRepositoryAsync();
            var archive = await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = localId });
            var web = await adapter.CreateFolder(new SecretFolder { Name = "Web servers", SecretRepositoryId = localId, ParentFolderId = archive.Id });
            await adapter.CreateSecret(new RdpSecret { Name = "web01", SecretRepositoryId = localId, ParentFolderId = web.Id, ComputerName = "web01.corp" });
            await _host.Container.Resolve<IFavoriteSecretsProvider>().Favorite(web, true);
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            // As the tree's view does: the node it is asked to select runs the selection command.
            tree.SelectTreeViewNodeInteraction.Requested += (sender, e) => tree.SelectNodeCommand.Execute(e.Value.NodeViewModel);
            tree.SelectNodeCommand.Execute(local.Folders.Single());
            await TreeSteps.Until(() => TreeSteps.Explorer(_host).Content.Count == 1);

            var grid = TreeSteps.Explorer(_host);
            var explorer = await DoubleClickAsync(grid);
            var opened = new[] { "Web servers", "Web servers", "web01" };
            await TreeSteps.Until(() => Shown(tree, explorer).SequenceEqual(opened));
            Assert.Equal(opened, Shown(tree, explorer));
            // The grid double-clicked loaded the folder twice (the tree's selection and its own): it ends with its rows.
            Assert.Equal(opened, Shown(tree, grid));

            tree.SelectNodeCommand.Execute(local);
            await TreeSteps.Until(() => TreeSteps.Explorer(_host) != explorer && TreeSteps.Explorer(_host).Folder == null);
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<FavoritesViewModel>();
            explorer = await DoubleClickAsync(_host.Presenter.Shown.OfType<FavoritesViewModel>().Single());
            await TreeSteps.Until(() => Shown(tree, explorer).SequenceEqual(opened));
            Assert.Equal(opened, Shown(tree, explorer));
        }

        /// <summary>The tree's node, the explorer's folder and its rows.</summary>
        private static string[] Shown(RepositoriesViewModel tree, ExplorerViewModel explorer) =>
            new[] { tree.SelectedNode.Name, explorer.Folder?.Name }.Concat(explorer.Content.Select(row => row.Name)).ToArray();

        /// <summary>
        /// The grid's double-click on its only row, once the row is selected, run to its end; the tree,
        /// selecting the folder's node, shows it in a new explorer, which is returned.
        /// </summary>
        private async Task<ExplorerViewModel> DoubleClickAsync(ExplorerViewModelBase grid)
        {
            var shown = TreeSteps.Explorer(_host);
            grid.ItemSelectedCommand.Execute(grid.Content.Single());
            await TreeSteps.Until(() => grid.SelectedItem != null);
            var doubleClick = ((MvxAsyncCommand)grid.FolderDoubleClickCommand).ExecuteAsync();
            Assert.Same(doubleClick, await Task.WhenAny(doubleClick, Task.Delay(TimeSpan.FromSeconds(10))));
            await TreeSteps.Until(() => TreeSteps.Explorer(_host) != shown);
            return TreeSteps.Explorer(_host);
        }

        private async Task CreateFolderAsync(RepositoriesViewModel tree, string name)
        {
            _host.Presenter.Answer = vm => TreeSteps.Fill<CreateFolderDialogViewModel>(vm, dialog =>
            {
                dialog.Name = name;
                dialog.ConfirmCommand.Execute(null);
            });
            Assert.True(tree.CreateFolderCommand.CanExecute(null));
            var selected = tree.SelectedNode;
            tree.CreateFolderCommand.Execute(null);
            await TreeSteps.Until(() => tree.SelectedNode != selected);
        }

        public void Dispose() => _host.Dispose();
    }

    /// <summary>The steps the tests of the tree and the explorer share.</summary>
    internal static class TreeSteps
    {
        /// <summary>
        /// Shows the tree as the master view does (navigated, its view loaded) and selects the local
        /// repository's node, as the view does when the tree asks it to.
        /// </summary>
        public static async Task<(RepositoriesViewModel, RepositoryViewModel)> ShowAsync(CoreHost host)
        {
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<RepositoriesViewModel>();
            var tree = host.Presenter.Shown.OfType<RepositoriesViewModel>().Single();
            tree.ViewLoadedCommand.Execute(null);
            // The explorer it opens shows no repository yet.
            await Until(() => Explorer(host)?.ContentType == ExplorerContentType.Empty);
            var local = tree.Repositories.Single();
            tree.SelectNodeCommand.Execute(local);
            await Until(() => Explorer(host)?.Repository != null);
            return (tree, local);
        }

        /// <summary>The explorer the tree showed last.</summary>
        public static ExplorerViewModel Explorer(CoreHost host)
        {
            lock (host.Presenter.Shown)
                return host.Presenter.Shown.OfType<ExplorerViewModel>().LastOrDefault();
        }

        /// <summary>Fills in a dialog of the given type as the user would; false for any other view model.</summary>
        public static bool Fill<T>(IMvxViewModel viewModel, Action<T> fill)
        {
            if (!(viewModel is T dialog))
                return false;
            fill(dialog);
            return true;
        }

        /// <summary>
        /// Waits at most 5 s for the condition; a condition never seen fails the test. The tree's collections
        /// change on the program's threads, so a read that meets one mid-change (a renamed node taken out
        /// before it is put back, a collection changed while read) counts as not yet met.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            bool Met()
            {
                try
                {
                    return condition();
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }

            var met = Met();
            for (var i = 0; i < 100 && !met; i++)
            {
                await Task.Delay(50);
                met = Met();
            }
            Assert.True(met);
        }
    }
}
