using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading.Tasks;
using AutoMapper;
using Autofac;
using Mappings;
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using SecretServerStandIn;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models;
using Zendedex.ConnectionManager.SecretServer.Models.SecretServer;
using Stand = SecretServerStandIn.SecretServerStandIn;

namespace Zendedex.ConnectionManager.Tests.SecretServer
{
    /// <summary>
    /// The server repositories and server sessions through the core as the program joins it
    /// (<see cref="CoreHost"/>), against the secrets-server stand-in on 127.0.0.1. Connecting ends at
    /// the server's licence check, so the repository is signed in as the connect dialog leaves it after
    /// its checks. Two parts can't run here and are given by the test: the video segment provider
    /// (005, WPF imaging measures how much of a frame changed) and the TLS check (the stand-in speaks
    /// plain HTTP, which the program refuses).
    /// </summary>
    [Collection("LocalStorage")]
    public sealed class ServerJobsTests : IDisposable
    {
        private const string UserName = "alice";
        private const string Password = "correct horse";
        private readonly Stand server;
        private readonly CoreHost host;
        private string refreshToken;

        public ServerJobsTests()
        {
            server = new Stand(FreePort());
            server.Users.Add(new StandInUser { Id = 7, UserName = UserName, Password = Password });
            server.Folders.Add(new StandInFolder { Id = 1, Name = "Servers" });
            server.Folders.Add(new StandInFolder { Id = 2, Name = "Linux", ParentId = 1 });
            server.Secrets.Add(new StandInSecret
            {
                Id = 101, Name = "web01", FolderId = 1,
                Fields = new List<StandInField> { new StandInField { Slug = "machine", Value = "web01.example.test" }, new StandInField { Slug = "username", Value = "administrator" } },
                Launchers = new List<StandInLauncher> { new StandInLauncher { Id = 5, Name = "Console", Application = "Custom Launcher", ProcessName = "console.exe", IsRecorded = true } }
            });
            server.Secrets.Add(new StandInSecret
            {
                Id = 102, Name = "web02", FolderId = 1,
                Fields = new List<StandInField> { new StandInField { Slug = "machine", Value = "web02.example.test" }, new StandInField { Slug = "username", Value = "administrator" } },
                Launchers = new List<StandInLauncher> { new StandInLauncher { Id = 2, Name = "Remote Desktop", Application = "Rdp", TypeId = 2 } }
            });
            server.Start();
            host = new CoreHost(builder =>
            {
                builder.RegisterType<FrameDifference>().As<IVideoSegmentProvider>().InstancePerLifetimeScope();
                builder.RegisterType<AcceptedCertificate>().As<ITlsValidatonManager>().SingleInstance();
            });
        }

        public void Dispose()
        {
            host.Dispose();
            server.Dispose();
        }

        private T Resolve<T>() => host.Container.Resolve<T>();

        [Fact]
        public async Task TheServerListIsShownAndARemovedServerIsGoneAfterAReload()
        {
            await host.CreateStorageAsync();
            var repositories = Resolve<ISecretRepositoriesProvider>();
            repositories.CreateRepository(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            repositories.CreateRepository(new SecretServerRepository { Name = "alpha", Url = "https://alpha.example/SecretServer" });
            ConfigurationSecretServersDialogViewModel dialog = null;
            host.Presenter.Answer = vm =>
            {
                if (!(vm is ConfigurationSecretServersDialogViewModel shown))
                    return false;
                dialog = shown;
                return true;
            };

            var configurations = Resolve<IConfigurationManager>().OpenSecretServerDialogs();
            await WaitUntil(() => dialog != null);
            var listed = dialog.SecretServers.Select(s => $"{s.Name} {s.Url} {s.Repository?.Name}").ToArray();
            dialog.RemoveCommand.Execute(dialog.SecretServers.Single(s => s.Name == "vault"));
            await WaitUntil(() => dialog.SecretServers.Count == 1);
            dialog.CloseCommand.Execute(null);
            await configurations;
            var facade = Resolve<ILocalStorageFacade>();
            await host.WaitForWritesAsync();
            await facade.CloseDataFile();
            await facade.Load(host.Folder);

            Assert.Equal(new[] { "alpha https://alpha.example/SecretServer alpha", "vault https://vault.example/SecretServer vault" }, listed);
            Assert.Equal(new[] { "alpha" }, repositories.GetRepositories(SecretRepositoryType.SecretServer).Select(r => r.Name));
        }

        /// <summary>
        /// A launch the server's web page hands over through a protocol-handler file opens its RDP
        /// session, with the target the launcher gives as Computer.
        /// </summary>
        [Fact]
        public async Task AProtocolHandlerFileOpensItsSession()
        {
            await host.CreateStorageAsync();
            host.AppSettings.ApplicationProcessId = 4120;
            host.AppSettings.AllowedDomains.Add("127.0.0.1");
            Directory.CreateDirectory(host.AppSettings.ProtocolHandlerFolder);
            var launched = await (await SignedInClient()).LaunchSecret(new LaunchSecretArgs { SecretId = 102, LauncherId = 2 });
            File.WriteAllText(Path.Combine(host.AppSettings.ProtocolHandlerFolder, $"4120_{Guid.NewGuid()}{ProtocolHandlerDefines.ProtocolHandlerFileExtension}"),
                JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    ["url"] = Uri.UnescapeDataString(launched.encodedUrl), ["guid"] = launched.guid, ["sessionGuid"] = launched.sessionGuid,
                    ["launcherType"] = launched.launcherType, ["apiVersion"] = launched.apiVersion
                }));

            var handler = Resolve<IProtocolHandlerManager>();
            await WaitUntil(() => Shown<SecretServerRdpSessionViewModel>() != null);
            try
            {
                await handler.Stop();
            }
            catch (OperationCanceledException)
            {
            }

            var session = Shown<SecretServerRdpSessionViewModel>();
            Assert.IsType<ProtocolHandlerSecret>(session.SecretSession.SecretServerSecret);
            Assert.Equal("web02.example.test", session.Connection.ComputerName);
            Assert.Equal(1, server.Launches.Single().StatusUpdates);
        }

        [Fact]
        public async Task ClosingAServerSessionEndsItAtTheServer()
        {
            var session = await OpenRecordedSessionAsync();

            await Resolve<ISessionManager>().CloseSession(session.SessionId);

            Assert.True(server.Launches.Single().Ended);
            Assert.Empty(Resolve<ISessionManager>().GetSessions());
        }

        [Fact]
        public async Task ClosingTheSessionsOfASecretEndsThemAtTheServer()
        {
            await OpenRecordedSessionAsync();

            await ((SessionManager)Resolve<ISessionManager>()).CloseSessionsForSecretId("101");

            Assert.True(server.Launches.Single().Ended);
            Assert.Empty(Resolve<ISessionManager>().GetSessions());
        }

        /// <summary>
        /// The running session's frames read its status at the server: a warning is shown once, the
        /// end the server gives closes the session with its reason.
        /// </summary>
        [Fact]
        public async Task TheServersWarningAndEndOfASessionReachTheSessionManager()
        {
            var session = await OpenRecordedSessionAsync();
            var launch = server.Launches.Single();
            launch.Warning = true;
            launch.StatusMessage = "An administrator is watching";

            Connect(session, n => new byte[] { 1, 2, 3, 4 });
            await WaitUntil(() => host.Presenter.Dialogs.Any(d => d.Argument == launch.StatusMessage));
            launch.Ended = true;
            launch.StatusMessage = "Terminated by an administrator";
            await WaitUntil(() => !Resolve<ISessionManager>().GetSessions().Any());

            Assert.Equal(new[] { "Warning: An administrator is watching", "Error: Terminated by an administrator" },
                host.Presenter.Dialogs.Select(d => d.Title + ": " + d.Argument).ToArray());
        }

        /// <summary>
        /// Every frame of the session's screenshot loop is recorded with how much of it changed. The
        /// measure itself is the platform's (005 VideoSegmentProvider through 004's CalculateDifference,
        /// WPF imaging that doesn't run here); the test's provider counts the bytes that changed.
        /// </summary>
        [Fact]
        public async Task TheSessionsFramesAreRecordedWithHowMuchEachChanged()
        {
            var session = await OpenRecordedSessionAsync();
            var launch = server.Launches.Single();

            Connect(session, n => n < 2 ? new byte[] { 1, 2, 3, 4 } : new byte[] { 1, 2, 9, 9 });
            await WaitUntil(() => launch.Segments.Count >= 3);

            Assert.True(session.IsVideoRecording);
            Assert.Equal(100, launch.ImageDifferentials[0]);
            Assert.Contains(50, launch.ImageDifferentials);
            Assert.Equal(new byte[] { 1, 2, 9, 9 }, launch.Segments.Last());
        }

        [Fact]
        public async Task ABrowsedServersFoldersKeepTheirPaths()
        {
            var adapter = Resolve<IComponentContext>().ResolveNamed<ISecretRepositoryAdapter>(SecretRepositoryType.SecretServer.ToString());
            await adapter.Connect(await SignedInRepositoryAsync());

            var servers = (await adapter.GetChildFolders()).Single();
            var linux = (await adapter.GetChildFolders(servers)).Single();

            Assert.Equal(new[] { "Remote", @"Remote\Servers" }, new[] { servers.FolderPath, servers.FullPath });
            Assert.Equal(new[] { @"Remote\Servers", @"Remote\Servers\Linux" }, new[] { linux.FolderPath, linux.FullPath });
        }

        /// <summary>
        /// A read whose token the server no longer takes signs in again with the refresh token. That
        /// sign-in ends at the server's licence check (the stand-in is unlicensed), then the sign-in
        /// dialog is closed.
        /// </summary>
        [Fact]
        public async Task AReadAfterTheTokenExpiredSignsInAgain()
        {
            var repository = await SignedInRepositoryAsync("expired");
            var connection = Resolve<IRetryingSecretServerConnection>();
            await connection.ConfigureRepository(repository);

            await Assert.ThrowsAsync<ConnectionCanceledByUserException>(() => connection.ExecuteWithRetry(() => connection.RestClient.GetSecret("102")));
            var spent = await Assert.ThrowsAsync<ConnectionErrorFromServerException>(() => Client(null).RefreshToken(refreshToken));

            Assert.Equal("invalid_grant", spent.Message);
        }

        /// <summary>
        /// Check out (the grids' context menu, enabled for a server secret not checked out) reads the secret's
        /// state as a connect does, to check out when the state asks for it. On a server that reports secret
        /// states (from 11.0.8) that read is a hidden-string stop (README): the user is shown the stop, and the
        /// check-out request is not reached.
        /// </summary>
        [Fact]
        public async Task CheckOutReadsTheSecretsStateUpToTheHiddenStringStop()
        {
            server.Secrets.Add(new StandInSecret { Id = 103, Name = "db01", FolderId = 1, CheckOutEnabled = true });
            var repository = await SignedInRepositoryAsync(secretStates: true);
            await Mvx.IoCProvider.Resolve<IMvxNavigationService>().Navigate<FavoritesViewModel>();
            var favorites = Shown<FavoritesViewModel>();
            favorites.ItemSelectedCommand.Execute(Resolve<IMapper>().Map<SecretViewModel>(new SecretServerSecret { Id = "103", Name = "db01", SecretRepositoryId = repository.Id }));
            await WaitUntil(() => favorites.CheckoutCommand.CanExecute(null));

            favorites.CheckoutCommand.Execute(null);
            await WaitUntil(() => Shown<ErrorDialogViewModel>() != null);

            Assert.Contains("EmbeddedStrings", Shown<ErrorDialogViewModel>().Message);
            Assert.Null(server.Secrets.Single(s => s.Id == 103).CheckedOutByUserId);
        }

        /// <summary>A recorded launch of web01, opened through the session manager as the tree opens it.</summary>
        private async Task<SecretServerExternalAppSessionViewModel> OpenRecordedSessionAsync()
        {
            var repository = await SignedInRepositoryAsync();
            var launcher = new SecretLauncher { Id = "5", Name = "Console", Type = SecretType.ExternalApplication };

            await Resolve<ISessionManager>().CreateSession(new SecretServerSecret { Id = "101", Name = "web01", SecretRepositoryId = repository.Id, SelectedLauncher = launcher });

            return Shown<SecretServerExternalAppSessionViewModel>();
        }

        /// <summary>Plays the session's view: it gives frame n when asked for a screenshot, then reports the client connected.</summary>
        private static void Connect(SecretServerExternalAppSessionViewModel session, Func<int, byte[]> frame)
        {
            var frames = 0;
            session.TakeScreenshotInteraction.Requested += (sender, e) => e.Value.Screenshot = frame(frames++);
            session.ConnectionSuccededCommand.Execute(null);
        }

        private T Shown<T>() where T : class
        {
            lock (host.Presenter.Shown)
            {
                return host.Presenter.Shown.OfType<T>().FirstOrDefault();
            }
        }

        /// <summary>
        /// A server repository in the storage, signed in with the stand-in's token as the connect
        /// dialog publishes it (an expired access token when one is given; a server from 11.0.8, which
        /// reports secret states, when asked).
        /// </summary>
        private async Task<SecretServerRepository> SignedInRepositoryAsync(string accessToken = null, bool secretStates = false)
        {
            await host.CreateStorageAsync();
            var repositories = Resolve<ISecretRepositoriesProvider>();
            var repository = (SecretServerRepository)repositories.CreateRepository(new SecretServerRepository
            {
                Name = "Remote", Url = server.Url, AuthType = SecretServerAuthType.UsernameAndPassword, UserName = UserName, Password = Password
            });
            repository.IsLocked = false;
            repositories.UpdateRepository(repository);
            var token = await Client(null).RequestToken(UserName, Password);
            refreshToken = token.refresh_token;
            await Resolve<ISecretServerConnectionManager>().PublishConnection(repository, new SecretServerConnection
            {
                HttpClient = Http(accessToken ?? token.access_token), Repository = repository, AccessToken = accessToken ?? token.access_token,
                RefreshToken = token.refresh_token, User = new SecretUser { Id = "7", Name = UserName },
                ConnectionManagerSettings = new ConnectionManagerSettings(), TokenCreatedOn = DateTime.Now, GetSecretLaunchersMethodVersion = 1,
                IsSecretStateMethodAllowed = secretStates
            });
            return repository;
        }

        private async Task<ISecretServerRestApi> SignedInClient()
        {
            var token = await Client(null).RequestToken(UserName, Password);
            return Client(token.access_token);
        }

        private ISecretServerRestApi Client(string accessToken)
        {
            var client = Resolve<ISecretServerRestApi>();
            client.HttpClient = Http(accessToken);
            return client;
        }

        private HttpClient Http(string accessToken)
        {
            var http = new HttpClient { BaseAddress = new Uri(server.Url + "/"), Timeout = TimeSpan.FromSeconds(10) };
            if (accessToken != null)
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            return http;
        }

        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 150 && !condition(); i++)
            {
                await Task.Delay(100);
            }
            Assert.True(condition());
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The platform's measure of a frame (WPF imaging in 005): here the share of bytes that changed.</summary>
        private sealed class FrameDifference : IVideoSegmentProvider
        {
            private byte[] previous;

            public VideoSegment CreateSegment(byte[] screenshot)
            {
                var difference = previous?.Length == screenshot.Length ? 100 * screenshot.Where((b, i) => b != previous[i]).Count() / screenshot.Length : 100;
                previous = screenshot;
                return new VideoSegment { Content = screenshot, LatestScreenshotJpeg = screenshot, ImageDifferential = difference };
            }

            public void Dispose()
            {
            }
        }

        /// <summary>The stand-in speaks plain HTTP, which the program's TLS check refuses: its address passes here.</summary>
        private sealed class AcceptedCertificate : ITlsValidatonManager
        {
            public Task<TlsValidationResult> Validate(string url) => Task.FromResult(new TlsValidationResult(true, false));
        }
    }
}
