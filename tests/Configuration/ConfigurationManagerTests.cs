using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Tests.Configuration
{
    /// <summary>
    /// The configuration manager's jobs, and the app start, through the core as the program joins it (<see cref="CoreHost"/>).
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class ConfigurationManagerTests : IDisposable
    {
        private readonly CoreHost _host = new CoreHost();

        private string _folder => _host.Folder;
        private IContainer _container => _host.Container;
        private TestAppSettings _appSettings => _host.AppSettings;
        private CoreHost.TestPresenter _presenter => _host.Presenter;

        private IConfigurationManager Configuration => _container.Resolve<IConfigurationManager>();

        [Fact]
        public async Task FirstRunWithoutStorageAsksForInitializationAndHasNoRepositories()
        {
            var configuration = Configuration;

            await configuration.ProcessGlobalSettings();
            Assert.Equal(ApplicationMode.Initialization, _appSettings.ApplicationMode);

            _appSettings.ApplicationMode = ApplicationMode.LocationNotSelected;
            await configuration.LoadUserSettings();
            Assert.Equal(ApplicationMode.NoRepositoriesConfigured, _appSettings.ApplicationMode);
            Assert.True(Directory.Exists(_folder));

            // Locked without a master password: nothing to unlock with, so back to initialization.
            _appSettings.ApplicationMode = ApplicationMode.UserLocked;
            await configuration.ProcessConfiguration();
            Assert.Equal(ApplicationMode.Initialization, _appSettings.ApplicationMode);
        }

        [Fact]
        public async Task StoredStorageDecidesTheModeByItsEncryption()
        {
            Directory.CreateDirectory(_folder);
            await CreateStorageAsync();
            // As at the next start: nothing is loaded yet.
            await _container.Resolve<ILocalStorageFacade>().CloseDataFile();
            var configuration = Configuration;

            _appSettings.ApplicationMode = ApplicationMode.LocationNotSelected;
            await configuration.LoadUserSettings();
            Assert.Equal(ApplicationMode.LoadConfigurationFromLocalStorage, _appSettings.ApplicationMode);

            // Settings exist now: the mode stays.
            await configuration.ProcessGlobalSettings();
            Assert.Equal(ApplicationMode.LoadConfigurationFromLocalStorage, _appSettings.ApplicationMode);

            // Encrypted under a master password: the storage waits for it.
            var facade = _container.Resolve<ILocalStorageFacade>();
            await facade.SwitchToEncrypted("master password 1", "My computer");
            await _host.WaitForEncryptedStorageAsync();
            await facade.CloseDataFile();
            _appSettings.ApplicationMode = ApplicationMode.LocationNotSelected;
            await configuration.LoadUserSettings();
            Assert.Equal(ApplicationMode.WaitForUnlockLocalStorage, _appSettings.ApplicationMode);

            // Locked with a master password: it stays locked until unlocked.
            _appSettings.ApplicationMode = ApplicationMode.UserLocked;
            await configuration.ProcessConfiguration();
            Assert.Equal(ApplicationMode.UserLocked, _appSettings.ApplicationMode);
        }

        [Fact]
        public async Task UnlockingTheConfigurationUnlocksTheActiveRepository()
        {
            await CreateStorageAsync();
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            var server = repositories.CreateRepository(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            server.IsLocked = true;
            repositories.UpdateRepository(server);
            Assert.True(await repositories.SetActiveRepositoryAsync(server.Id));
            _appSettings.ApplicationMode = ApplicationMode.UserLocked;
            var configuration = Configuration;
            Assert.False(configuration.IsConfigurationUnlocked);

            await configuration.UnlockConfiguration();

            Assert.False(repositories.GetRepository(server.Id).IsLocked);
            Assert.Equal(ApplicationMode.SecretServerMode, _appSettings.ApplicationMode);
            Assert.True(configuration.IsConfigurationUnlocked);
        }

        [Fact]
        public async Task AppStartShowsTheMainViewLoadsTheStorageAndReleasesTheViews()
        {
            await CreateStorageAsync();
            await _container.Resolve<ILocalStorageFacade>().CloseDataFile();
            // Left by an earlier start with --ssurl.
            var launchOptions = _container.Resolve<IOneTimeLaunchOptionsManager>();
            launchOptions.CreateNewRepositoryFile(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            var loaded = 0;
            var token = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<LocalStorageLoadedMessage>(m => loaded++);

            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new string[0]);

            Assert.IsType<MainViewModel>(Assert.Single(_presenter.Shown));
            Assert.Equal(ApplicationMode.Local, _appSettings.ApplicationMode);
            Assert.Equal(1, loaded);
            var server = Assert.IsType<SecretServerRepository>(Assert.Single(
                _container.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.SecretServer)));
            Assert.Equal("https://vault.example/SecretServer", server.Url);
            Assert.True(server.IsLocked);
            Assert.False(launchOptions.CheckNewRepositoryFile(out _));
            Assert.True(Configuration.IsConfigurationUnlocked);
            GC.KeepAlive(token);
        }

        [Fact]
        public async Task AStartWithAOneTimeOptionWritesItAndExitsWithoutLoadingTheStorage()
        {
            await CreateStorageAsync();
            await _container.Resolve<ILocalStorageFacade>().CloseDataFile();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var published = new List<string>();
            var loadedToken = messenger.Subscribe<LocalStorageLoadedMessage>(m => published.Add("loaded"));
            var exitToken = messenger.Subscribe<AppExitInSilentModeMessage>(m => published.Add("exit"));

            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new[] { "--ssurl", "https://vault.example/SecretServer", "--ssname", "vault" });

            Assert.Equal(new[] { "exit" }, published);
            Assert.Equal(ApplicationMode.UnknownMode, _appSettings.ApplicationMode);
            Assert.True(_container.Resolve<IOneTimeLaunchOptionsManager>().CheckNewRepositoryFile(out var server));
            Assert.Equal(new[] { "vault", "https://vault.example/SecretServer" }, new[] { server.Name, server.Url });
            GC.KeepAlive(loadedToken);
            GC.KeepAlive(exitToken);
        }

        [Fact]
        public async Task DeletingAServerRemovesItAndAnnouncesTheDeletion()
        {
            Directory.CreateDirectory(_folder);
            await CreateStorageAsync();
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            var server = repositories.CreateRepository(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            var messenger = _container.Resolve<IMvxMessenger>();
            var deleted = new List<string>();
            var token = messenger.Subscribe<RepositoryDeletedMessage>(m => deleted.Add(m.RepositoryId));

            await Configuration.DeleteSecretServer(server.Id);

            Assert.False(repositories.ContainsRepository(server.Id));
            Assert.Equal(new[] { server.Id }, deleted);
            GC.KeepAlive(token);
        }

        [Fact]
        public async Task ProtocolHandlerFilesOfThisProcessAreReadCheckedAndRemoved()
        {
            await CreateStorageAsync();
            _appSettings.ApplicationProcessId = 4120;
            _appSettings.AllowedDomains.Add("vault.example");
            Directory.CreateDirectory(_appSettings.ProtocolHandlerFolder);
            void Request(int processId, string json) => File.WriteAllText(
                Path.Combine(_appSettings.ProtocolHandlerFolder, $"{processId}_{Guid.NewGuid()}{ProtocolHandlerDefines.ProtocolHandlerFileExtension}"), json);
            Request(4120, "{\"url\":\"http://vault.example/SecretServer/secrets\",\"apiVersion\":\"1\"}");
            Request(4120, "{\"url\":\"https://vault.example/SecretServer\",\"token\":\"x\"}");
            Request(4120, "{\"url\":\"https://other.example/SecretServer\"}");
            Request(77, "{\"url\":\"http://vault.example/SecretServer\"}");
            _presenter.Confirm = false;

            var handler = _container.Resolve<ConnectionManager.Core.Managers.IProtocolHandlerManager>();
            for (var i = 0; i < 100 && (_presenter.Dialogs.Count < 2 || Directory.GetFiles(_appSettings.ProtocolHandlerFolder).Any()); i++)
            {
                await Task.Delay(100);
            }
            await Task.Delay(300);
            try
            {
                await handler.Stop();
            }
            catch (OperationCanceledException)
            {
            }

            // Every file is removed; the unknown key is asked about (declined: dropped), the other host
            // and the other process's file show nothing, and the plain one reaches the TLS check with
            // its secrets address versioned (plain HTTP: refused with a notice).
            Assert.Empty(Directory.GetFiles(_appSettings.ProtocolHandlerFolder));
            Assert.Equal(new[] { "HTTP Security Notification: http://vault.example/SecretServer/api/v1/secrets", "Warning: token" },
                _presenter.Dialogs.Select(d => d.Title + ": " + d.Argument).OrderBy(t => t).ToArray());
        }

        [Fact]
        public async Task AnEmptyProtocolHandlerRequestLeavesTheNextOneHandled()
        {
            await CreateStorageAsync();
            _appSettings.ApplicationProcessId = 4120;
            _appSettings.AllowedDomains.Add("vault.example");
            Directory.CreateDirectory(_appSettings.ProtocolHandlerFolder);
            void Request(string json) => File.WriteAllText(
                Path.Combine(_appSettings.ProtocolHandlerFolder, $"4120_{Guid.NewGuid()}{ProtocolHandlerDefines.ProtocolHandlerFileExtension}"), json);
            _presenter.Confirm = false;
            Request("null");

            var handler = _container.Resolve<ConnectionManager.Core.Managers.IProtocolHandlerManager>();
            for (var i = 0; i < 100 && Directory.GetFiles(_appSettings.ProtocolHandlerFolder).Any(); i++)
            {
                await Task.Delay(100);
            }
            Assert.Empty(Directory.GetFiles(_appSettings.ProtocolHandlerFolder));
            Request("{\"url\":\"https://vault.example/SecretServer\",\"token\":\"x\"}");
            for (var i = 0; i < 100 && _presenter.Dialogs.Count == 0; i++)
            {
                await Task.Delay(100);
            }
            await handler.Stop();

            Assert.Equal(new[] { "Warning: token" }, _presenter.Dialogs.Select(d => d.Title + ": " + d.Argument).ToArray());
        }

        [Fact]
        public async Task FavoritesAreGatheredFromTheUnlockedRepositories()
        {
            var (adapter, localId) = await OpenLocalRepositoryAsync();
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            var vault = repositories.CreateRepository(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            vault.IsLocked = true;
            repositories.UpdateRepository(vault);
            var secrets = new List<SecretRepositoryEntity>();
            foreach (var name in new[] { "web01", "db01", "app01" })
            {
                secrets.Add(await adapter.CreateSecret(new RdpSecret { Name = name, SecretRepositoryId = localId, ComputerName = name + ".corp" }));
            }
            var favorites = _container.Resolve<IFavoriteSecretsProvider>();

            await favorites.Favorite(secrets, true);
            await favorites.Favorite(secrets[1], false);

            var request = new GetEntitiesRequest { SortColumn = "Name", SortDirection = System.ComponentModel.ListSortDirection.Ascending, PageSize = 1 };
            var page = await favorites.GetFavorites(request);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal("app01", Assert.Single(page.Entities).Name);
            request.FilterText = "web";
            Assert.Equal("web01", Assert.Single((await favorites.GetFavorites(request)).Entities).Name);
            request.Folder = new SecretFolder { SecretRepositoryId = localId };
            await Assert.ThrowsAsync<ArgumentException>(() => favorites.GetFavorites(request));
        }

        [Fact]
        public async Task LocalContentIsCopiedMovedAndDeletedInTheLocalStorage()
        {
            var (adapter, localId) = await OpenLocalRepositoryAsync();
            var servers = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            var archive = await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = localId });
            var web = await adapter.CreateSecret(new RdpSecret { Name = "web01", SecretRepositoryId = localId, ParentFolderId = servers.Id, ComputerName = "web01.corp" });
            var db = await adapter.CreateSecret(new SshSecret { Name = "db01", SecretRepositoryId = localId, ParentFolderId = servers.Id, ComputerName = "db01.corp" });
            var content = _container.Resolve<ILocalRepositoryContentManager>();

            // Each returns the entries as they now stand: the new copy, the moved secret.
            Assert.NotEqual(web.Id, Assert.Single(await content.CopyItems(archive, new[] { web })).Id);
            Assert.Equal(archive.Id, Assert.Single(await content.MoveItems(archive, new[] { db })).ParentFolderId);
            Assert.Equal(new[] { "db01", "web01" }, (await content.GetSecretsInFolder(archive)).Select(s => s.Name));
            Assert.Equal(new[] { "web01" }, (await content.GetSecretsInFolder(servers)).Select(s => s.Name));

            // Deleting asks first: declined keeps the item, confirmed removes it.
            _presenter.Confirm = false;
            await content.DeleteItems(new[] { web });
            _presenter.Confirm = true;
            await content.DeleteItems(new SecretRepositoryEntity[] { servers });
            Assert.Equal(new[] { "Archive" }, (await adapter.GetChildFolders()).Select(f => f.Name));
            Assert.Equal(new[] { "1 items were copied successfully", "1 items were moved successfully", "web01", @"My computer\Servers" },
                _presenter.Shown.OfType<ErrorDialogViewModel>().Select(d => d.Message.Split('\r', '\n')[0])
                    .Concat(_presenter.Dialogs.Select(d => d.Argument)).ToArray());
        }

        private Task<(ISecretRepositoryAdapter, string)> OpenLocalRepositoryAsync() => _host.OpenLocalRepositoryAsync();

        private Task CreateStorageAsync() => _host.CreateStorageAsync();

        public void Dispose() => _host.Dispose();
    }
}
