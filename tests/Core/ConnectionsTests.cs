/*
 * Works through the connection tree and the explorer view models as a user would, against the
 * local repository the host opens, and fills dialogs with TreeSteps.Fill inside Presenter.Answer.
 * A test opens the repository and creates a Servers folder on first use through OpenAsync. It adds
 * RDP connections directly through the adapter and shows the folder in the tree and the explorer.
 * It then runs a command and polls with TreeSteps.Until until the adapter holds the expected
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Xunit;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer.Messages;

namespace Zendedex.ConnectionManager.Tests.Core
{
    /// <summary>
    /// Connections in the local repository as a user meets them in the tree and the explorer, through the
    /// core as the program joins it (<see cref="CoreHost"/>): created, edited singly and in bulk through
    /// their dialogs, searched, made favorites.
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class ConnectionsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the host and the two fields below start
        /// fresh each time.
        /// </summary>
        private readonly CoreHost _host = new CoreHost();
        /// <summary>
        /// Null until OpenAsync runs. AddAsync and ShowServersAsync both call it on first use, so a
        /// test may begin with either.
        /// </summary>
        private ISecretRepositoryAdapter _adapter;
        private SecretFolder _servers;

        [Fact]
        public async Task RdpAndSshConnections_CreatedInAFolderAreStored()
        {
            var (tree, local) = await ShowServersAsync();
            // The two fills are joined with ||, so one answer handles whichever create dialog the
            // tree shows.
            _host.Presenter.Answer = vm => TreeSteps.Fill<CreateRdpSecretDialogViewModel>(vm, dialog =>
            {
                dialog.ConnectionName = "web01";
                dialog.ComputerName = "web01.corp";
                dialog.SaveCommand.Execute(null);
            }) || TreeSteps.Fill<CreateSshSecretDialogViewModel>(vm, dialog =>
            {
                dialog.ConnectionName = "db01";
                dialog.ComputerName = "db01.example.com";
                dialog.Port = "2222";
                dialog.SaveCommand.Execute(null);
            });

            tree.CreateRdpSecretCommand.Execute(null);
            // Each create is awaited until the folder holds one more connection, so the creates
            // run one after the other.
            await TreeSteps.Until(() => Stored().Count == 1);
            tree.CreateSshSecretCommand.Execute(null);
            await TreeSteps.Until(() => Stored().Count == 2);

            var stored = Stored();
            var rdp = Assert.IsType<RdpSecret>(stored.Single(s => s.Name == "web01"));
            var ssh = Assert.IsType<SshSecret>(stored.Single(s => s.Name == "db01"));
            // The three fields are compared as one array, so one assertion checks them all.
            Assert.Equal(new[] { "web01.corp", "db01.example.com", "2222" }, new[] { rdp.ComputerName, ssh.ComputerName, ssh.Port });
        }

        [Fact]
        public async Task Connection_EditedThroughItsDialogIsStored()
        {
            var web = await AddAsync("web01");
            var explorer = await ShowServersInTheExplorerAsync();
            _host.Presenter.Answer = vm => TreeSteps.Fill<EditRdpSecretDialogViewModel>(vm, dialog =>
            {
                Assert.Equal("web01.corp", dialog.ComputerName);
                dialog.ComputerName = "web02.corp";
                dialog.SaveCommand.Execute(null);
            });

            // A plain click selects the row alone.
            explorer.ItemSelectedCommand.Execute(explorer.Content.Single());
            // Selecting goes on in the background, so the test waits until the edit command
            // accepts the selection.
            await TreeSteps.Until(() => explorer.SelectedItem != null && explorer.EditSelectedItemCommand.CanExecute(null));
            explorer.EditSelectedItemCommand.Execute(null);
            // Until takes a synchronous condition, so the adapter's task is read through Result.
            await TreeSteps.Until(() => ((RdpSecret)_adapter.GetSecret(web.Id).Result).ComputerName == "web02.corp");

            Assert.Equal("web02.corp", ((RdpSecret)await _adapter.GetSecret(web.Id)).ComputerName);
        }

        [Fact]
        public async Task Connections_EditedInBulkAreStored()
        {
            var web = new[] { await AddAsync("web01"), await AddAsync("web02") };
            var explorer = await ShowServersInTheExplorerAsync(2);
            var counts = new List<int>();
            _host.Presenter.Answer = vm => TreeSteps.Fill<BulkEditRdpSecretsDialogViewModel>(vm, dialog =>
            {
                // Records ConnectionsCount each time the dialog is shown. Only one dialog may
                // appear, and it must cover both rows.
                counts.Add(dialog.ConnectionsCount);
                dialog.Port.Value = "3390";
                dialog.SaveCommand.Execute(null);
            });

            // Both rows checked, as the grid's check boxes do.
            explorer.Content.ToList().ForEach(row => row.IsMultiSelected = true);
            // Passing both rows makes the edit a bulk edit, which opens the bulk dialog instead of
            // the single one.
            explorer.SetSelectedItemsCommand.Execute(explorer.Content.ToList());
            explorer.EditSelectedItemCommand.Execute(null);
            await TreeSteps.Until(() => web.All(s => ((RdpSecret)_adapter.GetSecret(s.Id).Result).Port == "3390"));

            Assert.Equal(new[] { 2 }, counts);
            foreach (var secret in web)
                Assert.Equal("3390", ((RdpSecret)await _adapter.GetSecret(secret.Id)).Port);
        }

        [Fact]
        public async Task Search_ShowsTheFolderContentFilteredByTheText()
        {
            await AddAsync("web01");
            await AddAsync("db01");
            // Archive is another folder, and web09 inside it also matches the filter, so it shows
            // that the search stays within the Servers folder.
            var archive = await _adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = _servers.SecretRepositoryId });
            await _adapter.CreateSecret(new RdpSecret { Name = "web09", SecretRepositoryId = archive.SecretRepositoryId, ParentFolderId = archive.Id, ComputerName = "web09.corp" });
            // Two rows are expected, web01 and db01, since web09 is not in Servers.
            var explorer = await ShowServersInTheExplorerAsync(2);

            explorer.FilterChangedCommand.Execute("web");
            // Filtering "web" leaves only web01, and ItemsCount must follow the filtered content.
            await TreeSteps.Until(() => explorer.Content.Count == 1);

            Assert.Equal("web01", explorer.Content.Single().Name);
            Assert.Equal(1, explorer.ItemsCount);
        }

        [Fact]
        public async Task Favorites_ShowTheConnectionsMadeFavorites()
        {
            await AddAsync("web01");
            await AddAsync("db01");
            var explorer = await ShowServersInTheExplorerAsync(2);

            var db = explorer.Content.Single(row => row.Name == "db01");
            explorer.AddFavoriteCommand.Execute(db);
            // Waits until the favorite is stored, so that the Favorites view reads it.
            await TreeSteps.Until(() => _adapter.GetSecret(db.Id).Result.IsFavorite);
            // As the master menu's Favorites opens them.
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<FavoritesViewModel>();

            var favorites = _host.Presenter.Shown.OfType<FavoritesViewModel>().Single();
            Assert.Equal("db01", Assert.Single(favorites.Content).Name);
        }

        [Fact]
        public async Task Explorer_DropsTheContentOfItsRepositoryWhenItLocks()
        {
            await AddAsync("web01");
            var explorer = await ShowServersInTheExplorerAsync();

            // The repository's connection is lost.
            _host.Container.Resolve<IMvxMessenger>().Publish(new RepositoryDisconnectedMessage(this, _servers.SecretRepositoryId));
            await TreeSteps.Until(() => explorer.Content.Count == 0 && explorer.Folder == null);

            Assert.Empty(explorer.Content);
            Assert.Null(explorer.Folder);
        }

        /// <summary>The local repository with its Servers folder, shown in the tree with the folder selected.</summary>
        private async Task<(RepositoriesViewModel, RepositoryViewModel)> ShowServersAsync()
        {
            if (_adapter == null)
                await OpenAsync();
            var (tree, local) = await TreeSteps.ShowAsync(_host);
            // Selecting the Servers node is what makes the explorer show that folder.
            tree.SelectNodeCommand.Execute(local.Folders.Single(f => f.Id == _servers.Id));
            return (tree, local);
        }

        private async Task<ExplorerViewModel> ShowServersInTheExplorerAsync(int rows = 1)
        {
            await ShowServersAsync();
            // Waits for the expected number of rows before checking that the explorer shows the
            // Servers folder.
            await TreeSteps.Until(() => TreeSteps.Explorer(_host).Content.Count == rows);
            var explorer = TreeSteps.Explorer(_host);
            Assert.Equal(_servers.Id, explorer.Folder.Id);
            return explorer;
        }

        private async Task OpenAsync()
        {
            string localId;
            (_adapter, localId) = await _host.OpenLocalRepositoryAsync();
            _servers = await _adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
        }

        private async Task<Secret> AddAsync(string name)
        {
            if (_adapter == null)
                await OpenAsync();
            return await _adapter.CreateSecret(new RdpSecret
            {
                Name = name, SecretRepositoryId = _servers.SecretRepositoryId, ParentFolderId = _servers.Id, ComputerName = name + ".corp", Port = "3389"
            });
        }

        /// <summary>
        /// Blocks on the adapter's task through Result, so Stored can serve inside Until's
        /// synchronous conditions.
        /// </summary>
        private List<Secret> Stored() => _adapter.GetChildSecrets(_servers).Result.ToList();

        public void Dispose() => _host.Dispose();
    }
}
