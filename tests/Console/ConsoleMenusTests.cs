/*
 * Runs the console program's menus against a container built by its own Start, with a temp data
 * folder and the tests' mapper. Each menu run swaps standard input for a reader of scripted answer
 * lines and captures standard output as a string. Tests that need connections first create and
 * unlock an encrypted local storage through the same container. Dispose undoes the global state
 * the start leaves behind: the static IoC provider and Json.NET's default settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using MvvmCross;
using Newtonsoft.Json;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Services.Interfaces;
using Zendedex.ConnectionManager.LocalStorage;
using ConsoleProgram = Zendedex.ConnectionManager.Console.Program;

namespace Zendedex.ConnectionManager.Tests.Console
{
    /// <summary>
    /// The console front end's menus through the container its start builds (its own registrations, with
    /// a temp data folder and the tests' mapper of <see cref="CoreHost"/>), answered from a redirected
    /// standard input.
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class ConsoleMenusTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own data folder and
        /// never sees another test's storage file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "console012-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so these are the defaults from
        /// before Start; Dispose puts them back.
        /// </summary>
        private readonly Func<JsonSerializerSettings> _previousJsonDefaults = JsonConvert.DefaultSettings;
        private readonly IContainer _container;

        public ConsoleMenusTests()
        {
            // Later tests resolve from Mvx.IoCProvider, so the start is relied on to leave it set;
            // Dispose clears it again.
            _container = ConsoleProgram.Start(builder =>
            {
                builder.RegisterInstance(new TestAppSettings { AppDataFolder = _folder }).As<IAppSettings>();
                CoreHost.RegisterMapper(builder);
            });
        }

        [Fact]
        public async Task RdpConnectionChosenByFolderThenTitleIsPrinted()
        {
            await CreateConnectionsAsync();

            // Going by the assertions, "1" opens the RDP choice, "2" picks the second folder
            // (Servers, after Office) and "2" picks its second connection, Web (Db comes first).
            var output = await RunMenuAsync("1", "2", "2");

            Assert.Contains("1. My computer\\Office", output);
            Assert.Contains("2. My computer\\Servers", output);
            Assert.EndsWith("My computer\\Servers\\Web: web.corp:3389" + Environment.NewLine, output);
        }

        [Fact]
        public async Task RdpConnectionFoundBySearchIsPrinted()
        {
            await CreateConnectionsAsync();

            // "serv" is typed in place of a number, which the menus take as search text; Servers
            // is then item 1, and its first connection is Db.
            var output = await RunMenuAsync("1", "serv", "1", "1");

            Assert.EndsWith("My computer\\Servers\\Db: db.corp:3389" + Environment.NewLine, output);
        }

        /// <summary>A folder chosen in the connection menus lists its own sub-folders, and their connections are chosen through them.</summary>
        [Fact]
        public async Task ConnectionInASubFolderIsChosenThroughItsFolder()
        {
            var interactions = Mvx.IoCProvider.Resolve<IInteractionService>();
            // Root holds Servers, which holds Racks, which holds the secret, so three "1" answers
            // reach it.
            SecretFolder Nested(Secret secret)
            {
                var servers = new SecretFolder { Name = "Servers" };
                servers.ChildFolders.Add(new SecretFolder { Name = "Racks", Secrets = new List<Secret> { secret } });
                var root = new SecretFolder { Name = "Root" };
                root.ChildFolders.Add(servers);
                return root;
            }
            var rdp = new RdpSecret { Name = "Web" };
            var ssh = new SshSecret { Name = "Shell" };
            RdpSecretResponse rdpResponse = null;
            SshSecretResponse sshResponse = null;

            // Only the RDP run's output is checked; the SSH run shows the same path works for the
            // other request type.
            var output = await RunAsync(async () => rdpResponse = await interactions.ShowDialogRequest(new RdpSecretRequest { RootFolder = Nested(rdp) }), "1", "1", "1");
            await RunAsync(async () => sshResponse = await interactions.ShowDialogRequest(new SshSecretRequest { RootFolder = Nested(ssh) }), "1", "1", "1");

            // Servers' menu lists its own child folder.
            Assert.Contains("Servers" + Environment.NewLine + "1. Racks", output);
            // The response carries the very instance placed in the folder.
            Assert.Same(rdp, rdpResponse.Secret);
            Assert.Same(ssh, sshResponse.Secret);
        }

        [Fact]
        public async Task ManagedFoldersMenuShowsItsOptionsAndGoesBack()
        {
            var output = await RunMenuAsync("3", "0");

            Assert.Contains("Edit Credentials - Settings - Managed Folders", output);
            // The last lines printed are the Managed Folders options.
            Assert.EndsWith("1. Add Folder" + Environment.NewLine + "0. Back  (or type text to search)" + Environment.NewLine, output);
        }

        [Fact]
        public async Task ManagedFoldersMenuAddsATopFolderThenManagesIt()
        {
            var adapter = await CreateStorageAsync();
            // The new storage's repository is still empty, so Add Folder has nothing to offer.
            Assert.EndsWith("Doesn't appear you have any Folders, go check your connections!" + Environment.NewLine, await RunMenuAsync("3", "1"));
            await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = LocalId });
            await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = LocalId });

            // The folders to add are listed by name (Archive, Servers); the assertions show
            // Servers added as unmanaged and then switched to managed.
            var output = await RunMenuAsync("3", "1", "2", "2", "1", "0");

            Assert.Contains("Secret Folders to Add" + Environment.NewLine + "1. Archive" + Environment.NewLine + "2. Servers", output);
            Assert.Contains("2. Servers [UNMANAGED]", output);
            Assert.EndsWith("2. Servers [MANAGED]" + Environment.NewLine + "0. Back  (or type text to search)" + Environment.NewLine, output);
        }

        /// <summary>
        /// The enumeration MenuGenerator.GetSecretRepositoryChildren asks for, in the program's container
        /// (the console's can't build the server adapter: its connect assistance takes the navigation
        /// service, which only the WPF setup registers).
        /// </summary>
        [Fact]
        public void AdaptersAreEnumeratedOnePerRepositoryTypeAndKeepTheirNames()
        {
            using (var host = new CoreHost())
            {
                // The enumeration is compared in order with the named registrations: Local first,
                // then SecretServer.
                var adapters = Mvx.IoCProvider.Resolve<IEnumerable<ISecretRepositoryAdapter>>().Select(adapter => adapter.GetType());

                Assert.Equal(new[] { SecretRepositoryType.Local, SecretRepositoryType.SecretServer }
                    .Select(type => host.Container.ResolveNamed<ISecretRepositoryAdapter>(type.ToString()).GetType()), adapters);
            }
        }

        public void Dispose()
        {
            // The container goes first; clearing the provider and restoring the Json defaults keep
            // this test's globals out of the next test.
            _container.Dispose();
            Mvx.IoCProvider = null;
            JsonConvert.DefaultSettings = _previousJsonDefaults;
            // An IOException from a file still held open is swallowed, so cleanup never fails a
            // test that passed.
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// An encrypted storage whose local repository "My computer" holds Office (RDP Printer, SSH Shell)
        /// and Servers (RDP Db and Web).
        /// </summary>
        private async Task CreateConnectionsAsync()
        {
            var adapter = await CreateStorageAsync();
            var localId = LocalId;
            // Folders are created first because each secret needs its parent folder's Id.
            var office = await adapter.CreateFolder(new SecretFolder { Name = "Office", SecretRepositoryId = localId });
            var servers = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            await adapter.CreateSecret(new RdpSecret { Name = "Printer", ComputerName = "printer.corp", Port = "3389", SecretRepositoryId = localId, ParentFolderId = office.Id });
            await adapter.CreateSecret(new SshSecret { Name = "Shell", ComputerName = "shell.corp", Port = "22", SecretRepositoryId = localId, ParentFolderId = office.Id });
            await adapter.CreateSecret(new RdpSecret { Name = "Web", ComputerName = "web.corp", Port = "3389", SecretRepositoryId = localId, ParentFolderId = servers.Id });
            await adapter.CreateSecret(new RdpSecret { Name = "Db", ComputerName = "db.corp", Port = "3389", SecretRepositoryId = localId, ParentFolderId = servers.Id });
        }

        /// <summary>An encrypted storage (password "Correct horse 1") with an empty local repository "My computer"; its adapter.</summary>
        private async Task<ISecretRepositoryAdapter> CreateStorageAsync()
        {
            // The folder has to exist before the facade loads from it.
            Directory.CreateDirectory(_folder);
            var facade = _container.Resolve<ILocalStorageFacade>();
            await facade.Load(_folder);
            await facade.CreateEncrypted(_folder, "Correct horse 1", "My computer");
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            // The repository is unlocked before an adapter for it is created.
            await repositories.UnlockRepository(LocalId);
            return await repositories.CreateRepositoryAdapter(LocalId);
        }

        /// <summary>
        /// Resolved on each use; Single throws unless there is exactly one local repository.
        /// </summary>
        private string LocalId => _container.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.Local).Single().Id;

        /// <summary>The console's menu answered by the given lines; what it printed.</summary>
        private static Task<string> RunMenuAsync(params string[] lines) => RunAsync(ConsoleProgram.ShowMenu, lines);

        /// <summary>The given menu answered by the given lines; what it printed.</summary>
        private static async Task<string> RunAsync(Func<Task> menu, params string[] lines)
        {
            // The original reader and writer are kept so the finally block restores them even when
            // the menu throws.
            var input = System.Console.In;
            var output = System.Console.Out;
            var printed = new StringWriter();
            // A newline is added after the last answer so it reads as a full line; past the
            // answers, ReadLine returns null.
            System.Console.SetIn(new StringReader(string.Join(Environment.NewLine, lines) + Environment.NewLine));
            System.Console.SetOut(printed);
            try
            {
                await menu();
            }
            finally
            {
                System.Console.SetIn(input);
                System.Console.SetOut(output);
            }
            // Read after the console is restored, so it holds only what the menu printed.
            return printed.ToString();
        }
    }
}
