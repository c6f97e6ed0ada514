/*
 * Tests the configuration manager, the app start, the protocol handler, the TLS check, favorites
 * and local content moves by resolving them from a CoreHost, which joins the core with a storage
 * folder, test settings and a recording presenter. xUnit builds a new instance, and so a new host,
 * for each test and disposes it afterwards, so no test sees another's storage or dialogs. Most
 * tests first create the storage, and some then close its data file so the next call sees a fresh
 * start. Messenger subscriptions default to weak references, so each token is held with
 * GC.KeepAlive until the asserts have run. The presenter's Confirm and Answer settings decide how
 * dialogs are answered, and its Shown and Dialogs lists are what the asserts read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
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
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.Tests.Core;

namespace Zendedex.ConnectionManager.Tests.Configuration
{
    /// <summary>
    /// The configuration manager's jobs, and the app start, through the core as the program joins it (<see cref="CoreHost"/>).
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class ConfigurationManagerTests : IDisposable
    {
        /// <summary>
        /// One host per test instance; every property below reads from it, so they all refer to the
        /// same folder, container, settings and presenter.
        /// </summary>
        private readonly CoreHost _host = new CoreHost();

        private string _folder => _host.Folder;
        private IContainer _container => _host.Container;
        private TestAppSettings _appSettings => _host.AppSettings;
        private CoreHost.TestPresenter _presenter => _host.Presenter;

        /// <summary>
        /// Resolved from the container at each access; tests that call it several times keep it in
        /// a local first.
        /// </summary>
        private IConfigurationManager Configuration => _container.Resolve<IConfigurationManager>();

        /// <summary>A self-signed certificate for CN=localhost with its key (PKCS#12, no password, valid for a hundred years from 2026).</summary>
        private const string LocalhostPfx = "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIbnhd/HO2xqYCAggAgIIDaH3VcxOKalNJRL/0pYL7EoAv9S+JzJ89s+bdEKN1MMAVG9YCCqJ2DdSPQIXi0e9ENb0eHcws6kMZU43RK44mVBK/yIcYZYAMEh/n7KF+VRYNgPxqPv8eh4FKkzlAYxCHN3PnzjwfmOggs58S02bEGUiGjKe7Yo5u3LPi2MmYaBYZ1dzwOWLt4Ig4Nfb3ZxnbUGBF0Cch2CH90142LOeaB2lpwui0q6Ojj0m0TuGY4GNl6qT3yrYJnJEWsbQRUdHAR4ySeTUv5saBL24kvqWe2J5rfeSS2qjMq2wFdPXCqcRZQ6QYv3DPyGHZpBgubxT2ex7VGlqIpGXgSpX2lXjgpODMFtqf/FhjmrWzslSnETN9RqB+LBSug60tvs0tYFn2ImV8Rk852aKgVltVVQWAToTYS7oZTDnGgawbUDhgd6zv7vb3LjqOi3TZJAJd0/FhLWfvVg/zoZ4os8xQoNG5wdFhKtAtwzrWOdQcKPG9AnmqcOOcuI7TNlFC8G13G65KabnMhUpvgcqc+Z24u2pmb3divzTvNAqPpOoDhoHqq8rBDlz1r9kL3CGnAS3Pek8OIQnihO1qZecVfn220l2RN3E5H5DwoOwUEysGVpPjFpBpuJXvVLTB3w6ph2ZqYUWbEfkM+LPqr5APc0WhPxo6s19xRUWx7cpqrVcEHzPdOsxkTWB8Vq5EvFuFFY7zQguUvdf3SjCrIgJeLqIf9l9sgUGhFVrrkGi7Zrs1vXo32aBsHJ35ySW7ipgN5pILdNJj42FLVVr0TfbzmKX/RGlC6KdrUmVTR32F6RgNAE+gH4zLdJn7FAmSh7h5t8HqbIHgNJ7O4SUdmGExKTYO/Nkym8vCvT+wVw7jR8oskRNS9S7QOU3ZkwWUx9TNNM0ITh/bgHxpPlEWgE1+OD8HKql8SV4iUPVZp5s0FeFVXYIYD4doudhNDPh2yVPEITkyMd6UXojxLo+JZp59qbiZln2Yx6I1f3LXXmUzqGYRKe0pqO2Uv4ZcDgwJ6wF/NiEKd2ZLkIaB+RWPVm0qOzWW0bjG1Ufy2ki/C1Ki2BJ/9VRbdyAA2Ip/EKgXiu/faZGcKdqwlKAAmj44rMKKiEuR2TYOTIvHdXk6MkYag2wUOAvFQkpouEKOCHo44Gk3+wveT5y2o1oDRerhSDO5MIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUqMIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECA1ewixG1j9EAgIIAASCBMh84OsPuTtNRvDgrmS07ssKVnMcGiAglltiakJbNvTWV3LOzu2SqWU/BQMALP1zqX47mw3zDKQjPAjGeKak7/eQE6Su4Yi08eLKDv9b3zLNS+lvVbafwQ4Av4Gnxp2dN80OkOwRwPgMvUZB6FRjbuuUeXLSEtzRJldZ4YKVLelMiGWUc1bcjS5FmXiQphQLkJHQHUBXi88xL8XP7thd9xFR36EZO717tDwXLVwYo5vjUBWfbtZlum/qb3Opf/vub12KGERNCdSymCsUMg0Vm7uoB5/zRkL2mg9A2vFyLzFWQJlo/kb/5pv9gRiefciZb1QlUXLMx5UxxW886ncUhma0sEq2L7kNOdk8TT3/xEMbEvJComARHuCQVffc/cNOe9cmfOTNXIV6GRGwXSrgTt9aKkuGCUA9q2ba1uthjCcacz2webT3tyj1DdNhLdo1g7+iW48LOAERrTHvkXvWUxGvITTElMh63fqlqWRsc4vAUKttnAZ893O1iintm+du1FehaTlcWRSoA1QX35e1VyQIdFYgbCeoZBSpT16VT8umJrl5jtgnnhIpl9V+KbKGwT83n4pf6cEBQeOZqDO+v4kAG+LWcaPjgjYNMHmpgjAu6vFQflunH6voWxy01vDY78FkASm4GBFRPNlwcQIHk2q2YoRWwWNVWinhS/P6rtzGBkYLTNcO3GBDDdK1hZd/49ul2jJoizYC2cehk4RQCZ5U+vWJBdtPVcUjJvwuho7f8DPflwwMMtwNjfLZ1reDCJzgel1l1AkGG9t5h1TPEz0wW73HceHSdA5kNNiPgvCA+XIvnjKCmFlEcZJGztZI9O4l42bczke5BqKzMZgfO3XWWP3ifPjBZBb2R9zWsZm1QP/AEYT/XXML1+Bf0feiTaYV8PuB30nfI/9l4DqvwyHn00Sbz1wNPN04454hulxcIHVVLoGp63y8Tun4aEyVfD/gyT6fNiwBSz5/Y8SIWeeIR3LDdyHJB9nQj2UfuaDupvZZ+Fo/aeIKrW5t2gzQfh5pEC3UsGL5uOlyMi/d6AdUe8nAGNf6IM0WKvcZRngcK/PZfPt00WaFVFBNeKu5e8ax8rOu8QSCqG3fSFE/48fq/tLxpqwTrvyMbIiF2hjbUwZrD41phcxKr5/EBnOhLl9qpjA33W5gOnKJb5TJmnmYCSOOtAwbZxqTgjgqQXznIDemWh5qx+Aoyj1m6uNygijpwwuTFuWTiDDJXtOPSqVNkN0ha2G4ykSPl6T44rpUqZTAgiLa+PpD5s5AQPTY0J9mP/kHqNiDh6EUoXbrmOCcGFi2sVB87UYhcnbuiTnP1eVuTJBHMYAJFfe6APFkuSx+qZSH/690x5k2S8TJhPsJuXevWRzKa2Fqn+PFEEA/Df5NLR3PVjbqvbY+WRRp8WCJ2WvKClKpEeEVqJ1980RMaMWzMpj/Cms69M8VZDgHOviPCXnFXCN7TVZ3ZPBMPESxvi8P4dbmoioUVGU7UwqDShhJprF3ePrL6K1GCB+G34KvHCjIMlBFtU5gE5NcgNjf5SN6Hdf99JxIuAIjbPPSROkiDtwg1EOMQhbhH7oUS2Z6ge9x1kPJm3dKQ/o8ESFld55RCws/qpxYghtwy0Y1+reH+SOxoZgxJTAjBgkqhkiG9w0BCRUxFgQUZ3cgO+4Gqb8olUdbByAqkBIAle0wMTAhMAkGBSsOAwIaBQAEFLlJyAg9LQs1wadWogc6eOEgorF/BAhV1v02dEufYwICCAA=";

        [Fact]
        public async Task FirstRunWithoutStorageAsksForInitializationAndHasNoRepositories()
        {
            // Resolved before any storage exists, so the calls below run against an empty folder.
            var configuration = Configuration;

            // With no storage yet, processing the global settings puts the app into
            // Initialization.
            await configuration.ProcessGlobalSettings();
            Assert.Equal(ApplicationMode.Initialization, _appSettings.ApplicationMode);

            // The mode is reset first so the assert shows what LoadUserSettings chose rather than
            // the value left by the step before.
            _appSettings.ApplicationMode = ApplicationMode.LocationNotSelected;
            await configuration.LoadUserSettings();
            Assert.Equal(ApplicationMode.NoRepositoriesConfigured, _appSettings.ApplicationMode);
            // This test never creates the folder itself, so this checks that the folder exists
            // after loading.
            Assert.True(Directory.Exists(_folder));

            // Locked without a master password: nothing to unlock with, so back to initialization.
            _appSettings.ApplicationMode = ApplicationMode.UserLocked;
            // UserLocked with no master password leaves nothing to unlock with, so
            // ProcessConfiguration falls back to Initialization.
            await configuration.ProcessConfiguration();
            Assert.Equal(ApplicationMode.Initialization, _appSettings.ApplicationMode);
        }

        [Fact]
        public async Task StoredStorageDecidesTheModeByItsEncryption()
        {
            // Here the folder is created before the storage, unlike the first test.
            Directory.CreateDirectory(_folder);
            await CreateStorageAsync();
            // As at the next start: nothing is loaded yet.
            await _container.Resolve<ILocalStorageFacade>().CloseDataFile();
            var configuration = Configuration;

            _appSettings.ApplicationMode = ApplicationMode.LocationNotSelected;
            await configuration.LoadUserSettings();
            // An unencrypted storage on disk is loaded straight away.
            Assert.Equal(ApplicationMode.LoadConfigurationFromLocalStorage, _appSettings.ApplicationMode);

            // Settings exist now: the mode stays.
            await configuration.ProcessGlobalSettings();
            // Unlike the first test, existing settings leave the mode as it was.
            Assert.Equal(ApplicationMode.LoadConfigurationFromLocalStorage, _appSettings.ApplicationMode);

            // Encrypted under a master password: the storage waits for it.
            var facade = _container.Resolve<ILocalStorageFacade>();
            // Encrypts the storage under a master password; the second argument is the name later
            // paths start with, as "My computer\Servers" in the content test shows.
            await facade.SwitchToEncrypted("master password 1", "My computer");
            // The host's wait must finish before the file is closed, so the reload below finds the
            // encrypted storage.
            await _host.WaitForEncryptedStorageAsync();
            await facade.CloseDataFile();
            _appSettings.ApplicationMode = ApplicationMode.LocationNotSelected;
            await configuration.LoadUserSettings();
            // An encrypted storage is not loaded but waits for its master password to be given.
            Assert.Equal(ApplicationMode.WaitForUnlockLocalStorage, _appSettings.ApplicationMode);

            // Locked with a master password: it stays locked until unlocked.
            _appSettings.ApplicationMode = ApplicationMode.UserLocked;
            await configuration.ProcessConfiguration();
            // Compare with the first test: with a master password to unlock with, UserLocked stays
            // instead of going back to Initialization.
            Assert.Equal(ApplicationMode.UserLocked, _appSettings.ApplicationMode);
        }

        [Fact]
        public async Task UnlockingTheConfigurationUnlocksTheActiveRepository()
        {
            await CreateStorageAsync();
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            // The repository is created unlocked; setting IsLocked and then UpdateRepository
            // stores the locked flag.
            var server = repositories.CreateRepository(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            server.IsLocked = true;
            repositories.UpdateRepository(server);
            // Making it the active repository is what UnlockConfiguration acts on below.
            Assert.True(await repositories.SetActiveRepositoryAsync(server.Id));
            _appSettings.ApplicationMode = ApplicationMode.UserLocked;
            var configuration = Configuration;
            // Before the unlock the configuration reports itself locked.
            Assert.False(configuration.IsConfigurationUnlocked);

            await configuration.UnlockConfiguration();

            // The flag is read back from the provider, so this checks the stored repository, not
            // the local object.
            Assert.False(repositories.GetRepository(server.Id).IsLocked);
            // Unlocking with a Secret Server repository active switches the app into
            // SecretServerMode.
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
            // Writes the one-time repository file that a start with --ssurl leaves behind;
            // StartAsync below should import it.
            launchOptions.CreateNewRepositoryFile(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            // Counts LocalStorageLoadedMessage deliveries, to prove the storage loads exactly once
            // during start.
            var loaded = 0;
            var token = Mvx.IoCProvider.Resolve<IMvxMessenger>().Subscribe<LocalStorageLoadedMessage>(m => loaded++);

            // No arguments, so this is a normal start rather than a one-time option run.
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new string[0]);

            // Exactly one view is shown, and its view model is MainViewModel.
            Assert.IsType<MainViewModel>(Assert.Single(_presenter.Shown));
            Assert.Equal(ApplicationMode.Local, _appSettings.ApplicationMode);
            Assert.Equal(1, loaded);
            // The server from the one-time file becomes the only Secret Server repository, with
            // its address kept and added locked.
            var server = Assert.IsType<SecretServerRepository>(Assert.Single(
                _container.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.SecretServer)));
            Assert.Equal("https://vault.example/SecretServer", server.Url);
            Assert.True(server.IsLocked);
            // After the import the one-time file is gone, so a later start will not add the server
            // again.
            Assert.False(launchOptions.CheckNewRepositoryFile(out _));
            Assert.True(Configuration.IsConfigurationUnlocked);
            GC.KeepAlive(token);
        }

        /// <summary>
        /// A start with --ssurl and --ssname only writes the server into the one-time file and asks
        /// the app to exit.
        /// </summary>
        [Fact]
        public async Task AStartWithAOneTimeOptionWritesItAndExitsWithoutLoadingTheStorage()
        {
            await CreateStorageAsync();
            await _container.Resolve<ILocalStorageFacade>().CloseDataFile();
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var published = new List<string>();
            var loadedToken = messenger.Subscribe<LocalStorageLoadedMessage>(m => published.Add("loaded"));
            var exitToken = messenger.Subscribe<AppExitInSilentModeMessage>(m => published.Add("exit"));

            // The values follow their options: the address after --ssurl, the name after --ssname.
            await Mvx.IoCProvider.Resolve<IMvxAppStart>().StartAsync(new[] { "--ssurl", "https://vault.example/SecretServer", "--ssname", "vault" });

            // Only the exit message is published; no load message means the storage was never
            // loaded.
            Assert.Equal(new[] { "exit" }, published);
            // No mode is chosen, since the app leaves without loading anything.
            Assert.Equal(ApplicationMode.UnknownMode, _appSettings.ApplicationMode);
            Assert.True(_container.Resolve<IOneTimeLaunchOptionsManager>().CheckNewRepositoryFile(out var server));
            // The file holds the name and the address given on the command line.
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
            // Collects the RepositoryId of every deletion message, so the assert can check the
            // count and the id.
            var token = messenger.Subscribe<RepositoryDeletedMessage>(m => deleted.Add(m.RepositoryId));

            await Configuration.DeleteSecretServer(server.Id);

            Assert.False(repositories.ContainsRepository(server.Id));
            // Exactly one deletion message, carrying the deleted server's id.
            Assert.Equal(new[] { server.Id }, deleted);
            GC.KeepAlive(token);
        }

        [Fact]
        public async Task ProtocolHandlerFilesOfThisProcessAreReadCheckedAndRemoved()
        {
            await CreateStorageAsync();
            // Request files are named "{processId}_{guid}{extension}"; with 4120 as this process,
            // the file from 77 belongs to another process.
            _appSettings.ApplicationProcessId = 4120;
            // Only vault.example is allowed, so the request for other.example must show nothing.
            _appSettings.AllowedDomains.Add("vault.example");
            Directory.CreateDirectory(_appSettings.ProtocolHandlerFolder);
            void Request(int processId, string json) => File.WriteAllText(
                Path.Combine(_appSettings.ProtocolHandlerFolder, $"{processId}_{Guid.NewGuid()}{ProtocolHandlerDefines.ProtocolHandlerFileExtension}"), json);
            // Four requests: a plain-HTTP address with apiVersion "1", one with an extra "token"
            // key, one for a host not allowed, and one from process 77.
            Request(4120, "{\"url\":\"http://vault.example/SecretServer/secrets\",\"apiVersion\":\"1\"}");
            Request(4120, "{\"url\":\"https://vault.example/SecretServer\",\"token\":\"x\"}");
            Request(4120, "{\"url\":\"https://other.example/SecretServer\"}");
            Request(77, "{\"url\":\"http://vault.example/SecretServer\"}");
            // Every question is declined, so the token request is dropped after its warning.
            _presenter.Confirm = false;

            // Nothing here calls a start method; after resolving, the loop below just waits for
            // the files and dialogs.
            var handler = _container.Resolve<ConnectionManager.Core.Managers.IProtocolHandlerManager>();
            // Polls up to 100 times at 100 ms, about ten seconds, until at least two dialogs are
            // shown and the folder is empty.
            for (var i = 0; i < 100 && (_presenter.Dialogs.Count < 2 || Directory.GetFiles(_appSettings.ProtocolHandlerFolder).Any()); i++)
            {
                await Task.Delay(100);
            }
            // A short extra wait so that any third dialog would be shown before the assert counts
            // them.
            await Task.Delay(300);
            try
            {
                // Stop can end in OperationCanceledException, which is caught so it cannot fail
                // the test.
                await handler.Stop();
            }
            catch (OperationCanceledException)
            {
            }

            // Every file is removed; the unknown key is asked about (declined: dropped), the other host
            // and the other process's file show nothing, and the plain one reaches the TLS check with
            // its secrets address versioned (plain HTTP: refused with a notice).
            Assert.Empty(Directory.GetFiles(_appSettings.ProtocolHandlerFolder));
            // Sorted so the check does not depend on the order the files were handled. The
            // versioned address comes from the first request: "/secrets" with apiVersion "1"
            // becomes "/api/v1/secrets".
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
            // Every request here carries this process's id, 4120, so all of them are for this
            // process.
            void Request(string json) => File.WriteAllText(
                Path.Combine(_appSettings.ProtocolHandlerFolder, $"4120_{Guid.NewGuid()}{ProtocolHandlerDefines.ProtocolHandlerFileExtension}"), json);
            _presenter.Confirm = false;
            // A request whose JSON is null; it must be removed without ending the handler.
            Request("null");

            var handler = _container.Resolve<ConnectionManager.Core.Managers.IProtocolHandlerManager>();
            // Waits until the empty request's file has been removed.
            for (var i = 0; i < 100 && Directory.GetFiles(_appSettings.ProtocolHandlerFolder).Any(); i++)
            {
                await Task.Delay(100);
            }
            Assert.Empty(Directory.GetFiles(_appSettings.ProtocolHandlerFolder));
            // A second request sent after the empty one; its warning proves the handler still
            // works.
            Request("{\"url\":\"https://vault.example/SecretServer\",\"token\":\"x\"}");
            // Polls up to ten seconds for the first dialog.
            for (var i = 0; i < 100 && _presenter.Dialogs.Count == 0; i++)
            {
                await Task.Delay(100);
            }
            await handler.Stop();

            // Only the token warning; the empty request showed nothing.
            Assert.Equal(new[] { "Warning: token" }, _presenter.Dialogs.Select(d => d.Title + ": " + d.Argument).ToArray());
        }

        /// <summary>
        /// A server whose certificate is self-signed is let through only when the user goes on at both
        /// questions; one who declines the second is refused.
        /// </summary>
        [Fact]
        public async Task ASelfSignedServerDeclinedAtTheSecondQuestionIsRefused()
        {
            // Port 0 lets the system pick a free port, read back from LocalEndpoint below.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The PFX has no password, so it is opened with an empty one.
            var certificate = new X509Certificate2(Convert.FromBase64String(LocalhostPfx), "");
            // Serves until the listener stops.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    // Each connection is handled and disposed in turn. After listener.Stop the
                    // accept throws, which ends the loop and this discarded task.
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var tls = new SslStream(client.GetStream()))
                    {
                        // The client ends the handshake when it refuses the certificate.
                        await tls.AuthenticateAsServerAsync(certificate).ContinueWith(t => t.Exception);
                    }
                }
            });
            // Counts the answers given across both validations.
            var answers = 0;
            // Only the second answer cancels. The first validation gets answers 0 (go on) and 1
            // (cancel), so it is declined; the second gets answers 2 and 3, both go on, so it is
            // accepted.
            _presenter.Answer = vm => TreeSteps.Fill<NotifyDialogViewModel>(vm, dialog => (answers++ == 1 ? dialog.CancelCommand : dialog.ConfirmCommand).Execute(null));
            async Task<TlsValidationResult> ValidateAsync()
            {
                // Asks for validation against the local TLS server, which presents the self-signed
                // certificate.
                var validating = _container.Resolve<ITlsValidatonManager>().Validate($"https://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/");
                // If validation hangs, WhenAny returns the 30-second delay, so Assert.Same fails
                // instead of the test hanging.
                Assert.Same(validating, await Task.WhenAny(validating, Task.Delay(TimeSpan.FromSeconds(30))));
                return await validating;
            }

            // The order of these two calls matters, since the shared answer counter decides which
            // one is declined.
            var declined = await ValidateAsync();
            var accepted = await ValidateAsync();
            listener.Stop();

            // Each validation asks its two questions in the same order, four dialogs in all.
            Assert.Equal(Enumerable.Repeat(new[] { "Validation Errors", "Do you wish to continue despite the issues above?" }, 2).SelectMany(titles => titles),
                _presenter.Dialogs.Select(d => d.Title));
            // Declined: it fails and no HTTPS errors are bypassed.
            Assert.Equal((false, false), (declined.IsSuccess, declined.BypassHttpsErrors));
            // Accepted: it succeeds with HTTPS errors bypassed.
            Assert.Equal((true, true), (accepted.IsSuccess, accepted.BypassHttpsErrors));
        }

        [Fact]
        public async Task FavoritesAreGatheredFromTheUnlockedRepositories()
        {
            var (adapter, localId) = await OpenLocalRepositoryAsync();
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            var vault = repositories.CreateRepository(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            // A locked repository next to the local one; its content must not count among the
            // favorites.
            vault.IsLocked = true;
            repositories.UpdateRepository(vault);
            var secrets = new List<SecretRepositoryEntity>();
            foreach (var name in new[] { "web01", "db01", "app01" })
            {
                // Three RDP secrets in the local repository, each with a computer name built from
                // its name.
                secrets.Add(await adapter.CreateSecret(new RdpSecret { Name = name, SecretRepositoryId = localId, ComputerName = name + ".corp" }));
            }
            var favorites = _container.Resolve<IFavoriteSecretsProvider>();

            await favorites.Favorite(secrets, true);
            // Unmarking db01 leaves web01 and app01 as favorites.
            await favorites.Favorite(secrets[1], false);

            // One entry per page, sorted by name: of app01 and web01, the first page holds app01,
            // while TotalCount still counts both.
            var request = new GetEntitiesRequest { SortColumn = "Name", SortDirection = System.ComponentModel.ListSortDirection.Ascending, PageSize = 1 };
            var page = await favorites.GetFavorites(request);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal("app01", Assert.Single(page.Entities).Name);
            // The filter narrows the two favorites to web01.
            request.FilterText = "web";
            Assert.Equal("web01", Assert.Single((await favorites.GetFavorites(request)).Entities).Name);
            request.Folder = new SecretFolder { SecretRepositoryId = localId };
            // Favorites are gathered across repositories, so a request limited to a folder throws
            // ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => favorites.GetFavorites(request));
        }

        [Fact]
        public async Task LocalContentIsCopiedMovedAndDeletedInTheLocalStorage()
        {
            var (adapter, localId) = await OpenLocalRepositoryAsync();
            var servers = await adapter.CreateFolder(new SecretFolder { Name = "Servers", SecretRepositoryId = localId });
            var archive = await adapter.CreateFolder(new SecretFolder { Name = "Archive", SecretRepositoryId = localId });
            // web01 and db01 both start in Servers; one is copied and the other moved into Archive
            // below.
            var web = await adapter.CreateSecret(new RdpSecret { Name = "web01", SecretRepositoryId = localId, ParentFolderId = servers.Id, ComputerName = "web01.corp" });
            var db = await adapter.CreateSecret(new SshSecret { Name = "db01", SecretRepositoryId = localId, ParentFolderId = servers.Id, ComputerName = "db01.corp" });
            var content = _container.Resolve<ILocalRepositoryContentManager>();

            // Each returns the entries as they now stand: the new copy, the moved secret.
            Assert.NotEqual(web.Id, Assert.Single(await content.CopyItems(archive, new[] { web })).Id);
            // A move returns the same secret with its new parent, Archive.
            Assert.Equal(archive.Id, Assert.Single(await content.MoveItems(archive, new[] { db })).ParentFolderId);
            // Archive holds the moved db01 and the copy of web01.
            Assert.Equal(new[] { "db01", "web01" }, (await content.GetSecretsInFolder(archive)).Select(s => s.Name));
            // The copy left the original web01 in Servers.
            Assert.Equal(new[] { "web01" }, (await content.GetSecretsInFolder(servers)).Select(s => s.Name));

            // Deleting asks first: declined keeps the item, confirmed removes it.
            _presenter.Confirm = false;
            // Declined: web01 stays, and its name is the argument of the question.
            await content.DeleteItems(new[] { web });
            _presenter.Confirm = true;
            // Confirmed: the Servers folder goes, and its question carries the folder's path under
            // the local repository's name.
            await content.DeleteItems(new SecretRepositoryEntity[] { servers });
            // Only Archive is left among the child folders.
            Assert.Equal(new[] { "Archive" }, (await adapter.GetChildFolders()).Select(f => f.Name));
            // First the lines of the copy and move reports, each cut at its first line break, then
            // the arguments of the two delete questions, in the order shown.
            Assert.Equal(new[] { "1 items were copied successfully", "1 items were moved successfully", "web01", @"My computer\Servers" },
                _presenter.Shown.OfType<ErrorDialogViewModel>().Select(d => d.Message.Split('\r', '\n')[0])
                    .Concat(_presenter.Dialogs.Select(d => d.Argument)).ToArray());
        }

        private Task<(ISecretRepositoryAdapter, string)> OpenLocalRepositoryAsync() => _host.OpenLocalRepositoryAsync();

        private Task CreateStorageAsync() => _host.CreateStorageAsync();

        /// <summary>
        /// Disposing the host ends this test's core; xUnit calls this after each test.
        /// </summary>
        public void Dispose() => _host.Dispose();
    }
}
