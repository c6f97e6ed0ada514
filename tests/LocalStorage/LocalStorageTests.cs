/*
 * Drives the local data-file storage from end to end, resolving its services from a
 * LocalStorageHost for each test. The facade loads a folder and creates, switches or closes the
 * data file. The repositories provider unlocks the local repository and gives out its adapter, and
 * the adapter and exporter change folders and connections. Writes finish in the background, so
 * tests wait for them before closing and reloading, and checks made after reopening show what was
 * actually stored. The tests share one collection so they never run in parallel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.RecentSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Exceptions;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace Zendedex.ConnectionManager.Tests.LocalStorage
{
    /// <summary>
    /// The local-storage jobs of 007 through the registrations of LocalStorageModule: the
    /// facade opens and switches the data file, the repositories provider unlocks the local
    /// repository and hands out its adapter ("Local"), the exporter writes and reads export files.
    /// </summary>
    [Collection("LocalStorage")]
    public class LocalStorageTests
    {
        /// <summary>
        /// The same master password is used to create and to reopen the encrypted file.
        /// </summary>
        private const string Password = "Correct horse 1";

        /// <summary>Creates the encrypted data file with its local repository and opens that repository's adapter.</summary>
        private static async Task<ISecretRepositoryAdapter> CreateEncryptedAsync(LocalStorageHost host)
        {
            var facade = host.Resolve<ILocalStorageFacade>();
            // Load runs on an empty folder before the create. CreateEncrypted names the local
            // repository "My computer", which becomes the first segment of every FullPath.
            await facade.Load(host.Folder);
            await facade.CreateEncrypted(host.Folder, Password, "My computer");
            return await OpenLocalRepositoryAsync(host);
        }

        /// <summary>Unlocks the local repository and connects its adapter, as the repositories view does.</summary>
        private static async Task<ISecretRepositoryAdapter> OpenLocalRepositoryAsync(LocalStorageHost host)
        {
            var provider = host.Resolve<ISecretRepositoriesProvider>();
            // Single fails the test unless there is exactly one local repository.
            var repositoryId = provider.GetRepositories(SecretRepositoryType.Local).Single().Id;
            // The repository must be unlocked before an adapter can be created for it.
            Assert.True(await provider.UnlockRepository(repositoryId));
            return await provider.CreateRepositoryAdapter(repositoryId);
        }

        private static async Task ReopenEncryptedAsync(LocalStorageHost host)
        {
            var facade = host.Resolve<ILocalStorageFacade>();
            // Waiting for pending writes before closing makes sure the reload reads every change
            // made before it.
            await host.WaitForWritesAsync();
            await facade.CloseDataFile();
            // An encrypted file is detected as Base64 by Load and then opened with LoadEncrypted.
            Assert.Equal(DataFormatType.Base64, await facade.Load(host.Folder));
            await facade.LoadEncrypted(host.Folder, Password);
        }

        private static SecretFolder Folder(ISecretRepositoryAdapter adapter, string repositoryId, string name, SecretFolder parent = null)
        {
            // The adapter returns the created folder with its Id set, and that Id becomes
            // children's ParentFolderId. A null parent makes a root folder.
            return adapter.CreateFolder(new SecretFolder { Name = name, SecretRepositoryId = repositoryId, ParentFolderId = parent?.Id }).Result;
        }

        private static Secret Rdp(ISecretRepositoryAdapter adapter, string repositoryId, string name, SecretFolder parent = null)
        {
            // The RDP secret carries two passwords, its own and the embedded credential's, so the
            // export tests can check both.
            return adapter.CreateSecret(new RdpSecret
            {
                Name = name, SecretRepositoryId = repositoryId, ParentFolderId = parent?.Id, ComputerName = name + ".corp", Password = "rdp-pw",
                Credentials = new EmbededCredentials { UserName = "admin", Password = "cred-pw" }
            }).Result;
        }

        private static Secret Ssh(ISecretRepositoryAdapter adapter, string repositoryId, string name, SecretFolder parent = null)
        {
            return adapter.CreateSecret(new SshSecret { Name = name, SecretRepositoryId = repositoryId, ParentFolderId = parent?.Id, ComputerName = name + ".corp", Password = "ssh-pw" }).Result;
        }

        // An encrypted repository with a master password survives closing; a wrong password is refused.
        [Fact]
        public async Task EncryptedRepository_ReopensWithItsPassword_AndRefusesAWrongOne()
        {
            using (var host = new LocalStorageHost())
            {
                var adapter = await CreateEncryptedAsync(host);
                // The repository Id is read from the storage rather than from the adapter.
                var repositoryId = host.Resolve<ILocalStorage>().LocalRepositoryId;
                Rdp(adapter, repositoryId, "web01", Folder(adapter, repositoryId, "Servers"));
                var facade = host.Resolve<ILocalStorageFacade>();
                await host.WaitForWritesAsync();
                await facade.CloseDataFile();

                Assert.Equal(DataFormatType.Base64, await facade.Load(host.Folder));
                // A wrong password throws InvalidStorageFileOrPasswordException, and the next line
                // shows it leaves nothing loaded.
                await Assert.ThrowsAsync<InvalidStorageFileOrPasswordException>(() => facade.LoadEncrypted(host.Folder, "wrong password"));
                Assert.False(facade.IsLocalStorageLoaded);

                await facade.LoadEncrypted(host.Folder, Password);
                // After a reload the adapter must be created again, since the earlier one belonged
                // to the closed file.
                adapter = await OpenLocalRepositoryAsync(host);
                var servers = (await adapter.GetChildFolders()).Single();
                Assert.Equal("Servers", servers.Name);
                var web = (RdpSecret)(await adapter.GetChildSecrets(servers)).Single();
                // FullPath joins the repository name, the folder and the secret with backslashes.
                Assert.Equal(@"My computer\Servers\web01", web.FullPath);
                // The credential password comes back readable after the encrypted round trip.
                Assert.Equal("cred-pw", ((EmbededCredentials)web.Credentials).Password);
            }
        }

        // An unencrypted store switched to encrypted and back keeps its repositories.
        [Fact]
        public async Task UnencryptedStore_SwitchedToEncryptedAndBack_KeepsItsContents()
        {
            using (var host = new LocalStorageHost())
            {
                var facade = host.Resolve<ILocalStorageFacade>();
                var provider = host.Resolve<ISecretRepositoriesProvider>();
                // Load on a folder with no data file returns Invalid.
                Assert.Equal(DataFormatType.Invalid, await facade.Load(host.Folder));
                await facade.CreateUnencrypted(host.Folder);
                // StoreCredentialsInLocalStorage is true, so the user name is kept in the
                // encrypted file.
                provider.CreateRepository(new SecretServerRepository { Name = "Vault", Url = "https://vault.corp", UserName = "u", Password = "p", StoreCredentialsInLocalStorage = true });

                await facade.SwitchToEncrypted(Password, "My computer");
                await ReopenEncryptedAsync(host);
                Assert.Equal(new[] { "My computer", "Vault" }, provider.GetRepositories().Select(r => r.Name).OrderBy(n => n));
                // The Vault user name survived the switch to encrypted and the reload.
                Assert.Equal("u", ((SecretServerRepository)provider.GetRepositories(SecretRepositoryType.SecretServer).Single()).UserName);

                await facade.SwitchToUnencrypted();
                await host.WaitForWritesAsync();
                await facade.CloseDataFile();
                // After switching back, the file is read as Xml.
                Assert.Equal(DataFormatType.Xml, await facade.Load(host.Folder));
                var vault = (SecretServerRepository)provider.GetRepositories().Single();
                Assert.Equal("https://vault.corp", vault.Url);
                // The URL is kept but UserName is not, and Single shows that only Vault remains,
                // without "My computer".
                Assert.Null(vault.UserName);
            }
        }

        // A store created without a load before it is switched to encrypted in its own file.
        [Fact]
        public async Task StoreCreatedUnencrypted_SwitchedToEncrypted_WithoutALoadBeforeIt()
        {
            using (var host = new LocalStorageHost())
            {
                var facade = host.Resolve<ILocalStorageFacade>();
                // CreateUnencrypted works here with no Load called before it.
                await facade.CreateUnencrypted(host.Folder);
                await facade.SwitchToEncrypted(Password, "My computer");
                await ReopenEncryptedAsync(host);
                Assert.Equal("My computer", host.Resolve<ISecretRepositoriesProvider>().GetRepositories().Single().Name);
            }
        }

        // Folders and RDP/SSH connections are added, renamed, moved, copied and deleted through the
        // local adapter, read back after reopening, and paged with a filter and sorting.
        [Fact]
        public async Task FoldersAndConnections_ChangedThroughTheAdapter_ReadBackAfterReopening()
        {
            using (var host = new LocalStorageHost())
            {
                var adapter = await CreateEncryptedAsync(host);
                var id = host.Resolve<ILocalStorage>().LocalRepositoryId;
                var servers = Folder(adapter, id, "Servers");
                var linux = Folder(adapter, id, "Linux", servers);
                var archive = Folder(adapter, id, "Archive");
                var web = Rdp(adapter, id, "web01", servers);
                var db = Ssh(adapter, id, "db01", linux);
                var gone = Ssh(adapter, id, "old01", servers);
                var empty = Folder(adapter, id, "Empty");

                // The rename is saved through UpdateFolder, which returns the updated folder.
                archive.Name = "Old";
                archive = await adapter.UpdateFolder(archive);
                // The target folder is the first argument, here moving web01 into Old.
                await adapter.MoveSecret(archive, web);
                // Linux moves under Old, taking db01 with it.
                linux = await adapter.MoveFolder(archive, linux);
                // GetSecret fetches the full secret before it is copied into Servers.
                await adapter.CopySecret(servers, await adapter.GetSecret(db.Id));
                // This copies Linux, now under Old, back into Servers.
                await adapter.CopyFolder(servers, linux);
                await adapter.DeleteSecret(await adapter.GetSecret(gone.Id));
                await adapter.DeleteFolder(empty);
                // The names are created out of order so that the sorted reads below prove the
                // sorting.
                foreach (var name in new[] { "c3", "a1", "b2" })
                    Rdp(adapter, id, name, archive);

                await ReopenEncryptedAsync(host);
                adapter = await OpenLocalRepositoryAsync(host);

                Assert.Equal(new[] { "Old", "Servers" }, (await adapter.GetChildFolders()).Select(f => f.Name).OrderBy(n => n));
                var old = (await adapter.GetChildFolders()).Single(f => f.Name == "Old");
                var oldLinux = (await adapter.GetChildFolders(old)).Single();
                Assert.Equal(@"My computer\Old\Linux\db01", (await adapter.GetChildSecrets(oldLinux)).Single().FullPath);
                var newServers = (await adapter.GetChildFolders()).Single(f => f.Name == "Servers");
                Assert.Equal("Linux", (await adapter.GetChildFolders(newServers)).Single().Name);
                // Servers keeps only the copied db01, because web01 moved out and old01 was
                // deleted.
                Assert.Equal(new[] { "db01" }, (await adapter.GetChildSecrets(newServers)).Select(s => s.Name));
                Assert.Equal(new[] { "a1", "b2", "c3", "web01" }, (await adapter.GetChildSecrets(old)).Select(s => s.Name).OrderBy(n => n));

                // The folder comes first, so the second page position starts at the first secret.
                var page = await adapter.GetEntities(new GetEntitiesRequest { Folder = old, SortColumn = "Name", SortDirection = ListSortDirection.Ascending, Offset = 1, PageSize = 2 });
                // Old holds the Linux folder and four secrets, so TotalCount is 5. With the folder
                // at position 0 in ascending order, offset 1 and page size 2 give a1 and b2.
                Assert.Equal(5, page.TotalCount);
                Assert.Equal(new[] { "a1", "b2" }, page.Entities.Select(e => e.Name));
                // Only a1 and web01 contain "1", and descending order puts web01 first.
                var filtered = await adapter.GetEntities(new GetEntitiesRequest { Folder = old, SortColumn = "Name", SortDirection = ListSortDirection.Descending, FilterText = "1", PageSize = 10 });
                Assert.Equal(new[] { "web01", "a1" }, filtered.Entities.Select(e => e.Name));
            }
        }

        // Favorites and recent connections are kept per repository; a deleted connection leaves both.
        [Fact]
        public async Task FavoritesAndRecentConnections_KeptPerRepository_DeletedConnectionLeavesBoth()
        {
            using (var host = new LocalStorageHost())
            {
                var adapter = await CreateEncryptedAsync(host);
                var id = host.Resolve<ILocalStorage>().LocalRepositoryId;
                var provider = host.Resolve<ISecretRepositoriesProvider>();
                var recent = host.Resolve<IRecentSecretProvider>();
                var servers = Folder(adapter, id, "Servers");
                var web = Rdp(adapter, id, "web01", servers);
                var db = Ssh(adapter, id, "db01", servers);
                // A second repository is created so that recent entries from two repositories can
                // be compared.
                var vault = provider.CreateRepository(new SecretServerRepository { Name = "Vault", Url = "https://vault.corp" });

                await adapter.FavoriteEntities(new SecretRepositoryEntity[] { servers, web, db }, true);
                // Unfavoriting db01 after the batch leaves Servers and web01 as favorites.
                await adapter.FavoriteEntity(db, false);
                // web01 is dated a minute earlier than the vault item.
                recent.CreateRecentSecret(new RecentSecret { Id = web.Id, SecretRepositoryId = id, Name = web.Name, RecentSecretType = SecretType.Rdp, ConnectedOn = DateTime.Now.AddMinutes(-1) });
                recent.CreateRecentSecret(new RecentSecret { Id = "42", SecretRepositoryId = vault.Id, Name = "vault item", RecentSecretType = SecretType.SecretServer, ConnectedOn = DateTime.Now });

                await ReopenEncryptedAsync(host);
                adapter = await OpenLocalRepositoryAsync(host);
                Assert.Equal(new[] { "Servers", "web01" }, (await adapter.GetFavorites()).Select(f => f.Name).OrderBy(n => n));
                // Recent entries come back newest first.
                Assert.Equal(new[] { "vault item", "web01" }, recent.GetRecentSecrets().Select(r => r.Name));

                provider.DeleteRepository(provider.GetRepository(vault.Id));
                await adapter.DeleteSecret(await adapter.GetSecret(web.Id));
                // Deleting web01 removes it from the favorites.
                Assert.Equal(new[] { "Servers" }, (await adapter.GetFavorites()).Select(f => f.Name));
                // Opening the deleted connection from the recent list finds nothing; the session
                // manager then drops the entry.
                var entry = recent.GetRecentSecrets().Single();
                await Assert.ThrowsAsync<EntityNotFoundException>(() => adapter.GetSecret(entry.Id));
                recent.DeleteRecentSecret(entry);
                Assert.Empty(recent.GetRecentSecrets());
            }
        }

        // User settings saved through the provider are read back from the settings file.
        [Fact]
        public async Task UserSettings_SavedAndReadBack()
        {
            using (var host = new LocalStorageHost())
            {
                var facade = host.Resolve<ILocalStorageFacade>();
                var settingsProvider = host.Resolve<IUserSettingsProvider>();
                await facade.Load(host.Folder);
                await facade.CreateUnencrypted(host.Folder);
                // The provider hands out a settings object that is changed and then saved back.
                var settings = settingsProvider.UserSettings;
                settings.RdpSettings.RunAsAdmin = true;
                settings.SshSettings.FontSize = 14;
                await settingsProvider.SaveUserSettings(settings);

                await host.WaitForWritesAsync();
                await facade.CloseDataFile();
                // Once the file is closed, the provider reports the default font size of 8, not
                // the saved 14.
                Assert.Equal(8, settingsProvider.UserSettings.SshSettings.FontSize);
                Assert.Equal(DataFormatType.Xml, await facade.Load(host.Folder));
                // The saved values come back only after the file is loaded again.
                Assert.True(settingsProvider.UserSettings.RdpSettings.RunAsAdmin);
                Assert.Equal(14, settingsProvider.UserSettings.SshSettings.FontSize);
            }
        }

        // A folder, and a selection, are exported with and without passwords and imported into
        // another folder; a file of an older schema version imports too.
        [Fact]
        public async Task ExportedFolderAndSelection_ImportIntoAnotherFolder_AndOldSchemaImports()
        {
            using (var host = new LocalStorageHost())
            {
                var adapter = await CreateEncryptedAsync(host);
                var id = host.Resolve<ILocalStorage>().LocalRepositoryId;
                var exporter = host.Resolve<IExportImportLocalStorage>();
                var servers = Folder(adapter, id, "Servers");
                var web = Rdp(adapter, id, "web01", servers);
                Ssh(adapter, id, "db01", Folder(adapter, id, "Linux", servers));
                var jump = Ssh(adapter, id, "jump", null);
                var target = Folder(adapter, id, "Imported");

                // The folder is exported without passwords, while the selection below is exported
                // with them.
                await exporter.Export(host.PathOf("folder.json"), servers, new ExportOptions { ExportPassword = false });
                await exporter.Export(host.PathOf("selection.json"), new SecretRepositoryEntity[] { web, jump }, new ExportOptions { ExportPassword = true });

                var folderResult = await exporter.Import(host.PathOf("folder.json"), target);
                // The result lists only the top-level imported entity, Servers, not its contents.
                Assert.Equal(new[] { "Servers" }, folderResult.Entities.Select(e => e.Name));
                var imported = (await adapter.GetChildFolders(target)).Single();
                var importedWeb = (RdpSecret)(await adapter.GetChildSecrets(imported)).Single();
                // Both passwords were left out of the export, but the user name was kept.
                Assert.Null(importedWeb.Password);
                Assert.Null(((EmbededCredentials)importedWeb.Credentials).Password);
                Assert.Equal("admin", ((EmbededCredentials)importedWeb.Credentials).UserName);
                Assert.Equal(@"My computer\Imported\Servers\Linux\db01", (await adapter.GetChildSecrets((await adapter.GetChildFolders(imported)).Single())).Single().FullPath);

                var selectionResult = await exporter.Import(host.PathOf("selection.json"), target);
                Assert.Equal(new[] { "jump", "web01" }, selectionResult.Entities.Select(e => e.Name).OrderBy(n => n));
                // Among target's direct children, web01 is the only RDP secret, because jump is
                // SSH.
                var withPasswords = (await adapter.GetChildSecrets(target)).OfType<RdpSecret>().Single();
                Assert.Equal("rdp-pw", withPasswords.Password);
                Assert.Equal("cred-pw", ((EmbededCredentials)withPasswords.Credentials).Password);

                // The older schema spells the template key differently, and the import maps it
                // onto SecretTemplateName.
                File.WriteAllText(host.PathOf("v2.json"),
                    "{\"SchemaVersion\":\"2.0\",\"Folders\":[{\"Id\":\"f1\",\"Name\":\"Legacy\",\"Credentials\":{\"Type\":\"SecretServer\",\"SecretId\":\"7\",\"SecretTempleteName\":\"Windows Account\"}}]," +
                    "\"Secrets\":[{\"Type\":\"Rdp\",\"Id\":\"s1\",\"ParentFolderId\":\"f1\",\"Name\":\"dc01\",\"ComputerName\":\"dc01.corp\"}]}");
                // A null target imports at the root of the local repository.
                await exporter.Import(host.PathOf("v2.json"), null);
                var legacy = (await adapter.GetChildFolders()).Single(f => f.Name == "Legacy");
                Assert.Equal("Windows Account", ((SecretServerCredentials)legacy.Credentials).SecretTemplateName);
                Assert.Equal("dc01.corp", ((RdpSecret)(await adapter.GetChildSecrets(legacy)).Single()).ComputerName);
            }
        }

        // Rules: a folder cannot be moved or copied into its own subtree, and an imported folder whose
        // name clashes with a sibling (ignoring case) merges into it.
        [Fact]
        public async Task Rules_NoMoveIntoOwnSubtree_AndImportMergesNameClashes()
        {
            using (var host = new LocalStorageHost())
            {
                var adapter = await CreateEncryptedAsync(host);
                var id = host.Resolve<ILocalStorage>().LocalRepositoryId;
                var exporter = host.Resolve<IExportImportLocalStorage>();
                var servers = Folder(adapter, id, "Servers");
                var linux = Folder(adapter, id, "Linux", servers);
                var deep = Folder(adapter, id, "Deep", linux);

                // Moving Servers into its grandchild Deep is refused, as is moving it into itself
                // and copying it into its child Linux.
                await Assert.ThrowsAsync<InvalidOperationException>(() => adapter.MoveFolder(deep, servers));
                await Assert.ThrowsAsync<InvalidOperationException>(() => adapter.MoveFolder(servers, servers));
                await Assert.ThrowsAsync<InvalidOperationException>(() => adapter.CopyFolder(linux, servers));
                // After the refused calls Servers still has exactly one child folder.
                Assert.Equal("Linux", (await adapter.GetChildFolders(servers)).Single().Name);

                var other = Folder(adapter, id, "Other");
                // "servers" in lower case, under Other, clashes with the root "Servers" only when
                // case is ignored.
                Ssh(adapter, id, "db01", Folder(adapter, id, "servers", other));
                // The export options are null.
                await exporter.Export(host.PathOf("clash.json"), (await adapter.GetChildFolders(other)).Single(), null);
                var result = await exporter.Import(host.PathOf("clash.json"), null);

                // The import returns the existing Servers folder instead of a new one.
                Assert.Equal(servers.Id, result.Entities.Single().Id);
                Assert.Equal(new[] { "Other", "Servers" }, (await adapter.GetChildFolders()).Select(f => f.Name).OrderBy(n => n));
                // db01 was merged into the existing Servers folder.
                Assert.Equal("db01", (await adapter.GetChildSecrets(servers)).Single().Name);
            }
        }
    }

    /// <summary>
    /// The local storage is reached through the process-wide Mvx.IoCProvider (the mapper), so these
    /// tests run alone.
    /// </summary>
    [CollectionDefinition("LocalStorage", DisableParallelization = true)]
    public class LocalStorageCollection
    {
    }
}
