/*
 * Runs the client objects that SecretServerModule registers in Autofac against a
 * SecretServerStandIn server on a free loopback port. Each test gets a fresh server and container,
 * because xUnit builds a new class instance per test and disposes it afterwards. Most tests get a
 * bearer token from the server through RequestToken, then swap a new HttpClient carrying that
 * token onto the resolved client. Tests that go through the data provider, adapters or session
 * manager first publish a signed-in connection through the connection manager, so calls resolved
 * later from the same container find it. Replies swaps in fixed HTTP answers where the server's
 * own replies can't produce the case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Mappings;
using MvvmCross.Base;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Messenger;
using SecretServerStandIn;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Config;
using Zendedex.ConnectionManager.SecretServer.Exceptions;
using Zendedex.ConnectionManager.SecretServer.Models;
using Stand = SecretServerStandIn.SecretServerStandIn;

namespace Zendedex.ConnectionManager.Tests.SecretServer
{
    /// <summary>
    /// The secrets-server client (010) as SecretServerModule registers it, against the stand-in server
    /// on 127.0.0.1. Connecting ends at the server's licence check; the other jobs run from behind it
    /// with a token the stand-in grants.
    /// </summary>
    public class SecretServerTests : IDisposable
    {
        /// <summary>
        /// Seeded into the server's users below and sent as the token grant's credentials, so every
        /// sign-in in these tests depends on the two matching.
        /// </summary>
        private const string UserName = "alice";
        private const string Password = "correct horse";
        /// <summary>
        /// Created in the constructor and disposed after the container in Dispose.
        /// </summary>
        private readonly Stand server;
        private readonly IContainer container;

        /// <summary>
        /// Seeds one user with Id 7, two templates, a folder tree and six secrets, starts the
        /// server, then builds the container. The asserts below depend on these exact ids, names
        /// and parent links.
        /// </summary>
        public SecretServerTests()
        {
            server = new Stand(FreePort());
            server.Users.Add(new StandInUser { Id = 7, UserName = UserName, Password = Password, DisplayName = "Alice" });
            server.Templates.Add(new StandInTemplate { Id = 6001, Name = "Windows Account" });
            server.Templates.Add(new StandInTemplate { Id = 6002, Name = "Unix Account (SSH)" });
            server.Folders.Add(new StandInFolder { Id = 1, Name = "Servers" });
            // Folders 2 and 3 sit under folder 1, and folders 1 and 4 have no parent, so the roots
            // are Servers and Lab and the children of Servers are Linux and Windows.
            server.Folders.Add(new StandInFolder { Id = 2, Name = "Linux", ParentId = 1 });
            server.Folders.Add(new StandInFolder { Id = 3, Name = "Windows", ParentId = 1 });
            server.Folders.Add(new StandInFolder { Id = 4, Name = "Lab" });
            // Adds secrets 101 to 105 named web01 to web05 in the Windows folder, each with a
            // recorded Console launcher with Id 5. For example, i = 3 gives Id 103, name web03 and
            // machine web03.example.test.
            for (var i = 1; i <= 5; i++)
            {
                server.Secrets.Add(new StandInSecret
                {
                    Id = 100 + i, Name = $"web{i:00}", FolderId = 3, TemplateId = 6001,
                    Fields = new List<StandInField>
                    {
                        new StandInField { Name = "Machine", Slug = "machine", Value = $"web{i:00}.example.test" },
                        new StandInField { Name = "Username", Slug = "username", Value = "administrator" },
                        new StandInField { Name = "Password", Slug = "password", Value = "s3cret", IsPassword = true }
                    },
                    Launchers = new List<StandInLauncher> { new StandInLauncher { Id = 5, Name = "Console", Application = "Custom Launcher", ProcessName = "console.exe", IsRecorded = true } }
                });
            }
            // The only secret with CheckOutEnabled set, which the access-request and check-out
            // tests use.
            server.Secrets.Add(new StandInSecret { Id = 200, Name = "db01", FolderId = 2, TemplateId = 6002, CheckOutEnabled = true });
            // Started before the container is built, so the server is already answering when any
            // test makes its first call.
            server.Start();

            var builder = new ContainerBuilder();
            builder.RegisterModule(new SecretServerModule());
            // The module's types need a JSON converter, a log provider and a messenger hub. These
            // are registered here as single instances shared by everything resolved from this
            // container.
            builder.RegisterType<MvxJsonConverter>().As<IMvxJsonConverter>().SingleInstance();
            builder.RegisterType<Log4NetLogProvider>().As<IMvxLogProvider>().SingleInstance();
            builder.RegisterType<MvxMessengerHub>().As<IMvxMessenger>().SingleInstance();
            // One class answers both interfaces; with Autofac's default lifetime each resolution
            // gets a new instance. Every member throws NotSupportedException, so a test that
            // reached them would fail.
            builder.RegisterType<UnusedConnectAssistance>().As<ISecretServerConnectAssistance>().As<ITlsValidatonManager>();
            container = builder.Build();
        }

        public void Dispose()
        {
            // The container goes first, so nothing resolved from it is still calling the server
            // when the server is disposed.
            container.Dispose();
            server.Dispose();
        }

        [Fact]
        public async Task Connecting_ends_at_the_servers_licence_check()
        {
            var connectionManager = container.Resolve<ISecretServerConnectionManager>();

            // Connecting through the connection manager succeeds up to the licence check, which
            // then throws SecretServerLicenseException.
            await Assert.ThrowsAsync<SecretServerLicenseException>(() => connectionManager.CreateOwnConnection(Repository()));
        }

        [Fact]
        public async Task Token_for_user_name_and_password_signs_the_client_in()
        {
            // Null token, so the HttpClient has no Authorization header for the password grant.
            var client = Client(null);

            var token = await client.RequestToken(UserName, Password);
            // A new HttpClient with the granted token as bearer replaces the one without;
            // GetCurrentUser returns the seeded user Id 7 only after this swap.
            client.HttpClient = Http(server.Url, token.access_token);
            var user = await client.GetCurrentUser();

            Assert.Equal(7, user.Id);
        }

        [Fact]
        public async Task Refresh_token_gives_a_new_access_token_once()
        {
            var client = Client(null);
            var first = await client.RequestToken(UserName, Password);

            var refreshed = await client.RefreshToken(first.refresh_token);
            client.HttpClient = Http(server.Url, refreshed.access_token);
            var user = await client.GetCurrentUser();
            // The first refresh token has already been used once, so the server refuses it. The
            // client surfaces the server's "invalid_grant" as the exception message.
            var reused = await Assert.ThrowsAsync<ConnectionErrorFromServerException>(() => client.RefreshToken(first.refresh_token));

            Assert.NotEqual(first.access_token, refreshed.access_token);
            Assert.Equal(7, user.Id);
            Assert.Equal("invalid_grant", reused.Message);
        }

        /// <summary>
        /// A wrong password is refused at the token grant with the server's reason, the error the
        /// connect dialog catches and shows (ConnectionErrorFromServerException); a token the server
        /// no longer accepts gives the auth error the retrying connection catches to sign in again.
        /// </summary>
        [Fact]
        public async Task Sign_in_errors_surface_as_the_clients_errors()
        {
            var repository = Repository();
            repository.Password = "wrong";
            // Cast to the concrete SecretServerClient, on which GetTemplateRecords and
            // GetTokensAsync are called below.
            var client = (SecretServerClient)Client(null);

            var refused = await Assert.ThrowsAsync<ConnectionErrorFromServerException>(() => container.Resolve<ISecretServerConnectionManager>().CreateOwnConnection(repository));
            // "expired" is a token the server never granted, so the next authorized request is
            // refused as unauthorized.
            client.HttpClient = Http(server.Url, "expired");
            await Assert.ThrowsAsync<RequestAuthErrorException>(() => client.GetTemplateRecords());
            // A newly probed port with nothing listening, so the connect itself fails. The client
            // wraps the resulting HttpRequestException in RequestNetworkErrorException.
            client.HttpClient = Http($"http://127.0.0.1:{FreePort()}", null);
            var closed = await Assert.ThrowsAsync<RequestNetworkErrorException>(() => client.GetTokensAsync(UserName, Password));

            Assert.Equal("Login failed.", refused.Message);
            Assert.IsType<HttpRequestException>(closed.InnerException);
        }

        /// <summary>
        /// A later folder page that comes back empty ends the listing with what was read, and a
        /// server error that carries only its message reaches the caller with that message.
        /// </summary>
        [Fact]
        public async Task Folder_pages_end_at_an_empty_page_and_a_server_errors_message_is_kept()
        {
            var client = Client(null);
            // The first reply reports total 3 but holds one folder; every later request gets the
            // empty page. The listing has to stop there rather than keep asking for the missing
            // two.
            client.HttpClient = Http(server.Url, null, new Replies(HttpStatusCode.OK,
                "{\"total\":3,\"folders\":[{\"model\":{\"id\":1,\"folderName\":\"A\"}}]}", "{\"total\":3,\"folders\":[]}"));
            var listing = client.GetFoldersByParent(null);
            // Races the listing against a 10 second delay. If the client kept paging past the
            // empty page, the delay would win and Assert.Same would fail instead of the test
            // hanging.
            Assert.Same(listing, await Task.WhenAny(listing, Task.Delay(10000)));
            Assert.Equal(new[] { "A" }, (await listing).Select(f => f.FolderName));

            // A 500 whose JSON body has only a message field; the client must map it to
            // RequestInternalServerErrorException carrying "Server busy".
            client.HttpClient = Http(server.Url, null, new Replies(HttpStatusCode.InternalServerError, "{\"message\":\"Server busy\"}"));
            var error = await Assert.ThrowsAsync<RequestInternalServerErrorException>(() => client.GetFoldersByParent(null));
            Assert.Equal("Server busy", error.Message);
        }

        /// <summary>
        /// Folders come from the repository adapter's folder cache. Its entity pages sort through the
        /// MvvmCross IoC provider (the program's global container) and its secret pages stop at a hidden
        /// string (the page cache key, BuildEntitiesQuery), so the secrets of a folder are paged and
        /// filtered through the client call the adapter makes after it.
        /// </summary>
        [Fact]
        public async Task Folders_are_listed_and_a_folders_secrets_browsed_by_page_and_filter()
        {
            var adapter = await ConnectedAdapter();
            var client = await SignedInClient();

            var roots = (await adapter.GetChildFolders()).ToList();
            var children = (await adapter.GetChildFolders(roots.Single(f => f.Name == "Servers"))).ToList();
            var windows = children.Single(f => f.Name == "Windows");
            var request = new GetEntitiesRequest { Folder = windows, FilterText = "web" };
            // Page size 2 at offset 0 gives web01 and web02. Item2 is the total match count, 5,
            // for the filter "web" across the Windows folder.
            var firstPage = await client.GetSecretSummaryPage(request, 2, 0);
            // Offset 4 with page size 2 covers items five and six, and only web05 exists there.
            var lastPage = await client.GetSecretSummaryPage(request, 2, 4);
            request.FilterText = "web03";
            // Only web03 matches this filter, so the single result must be Id 103.
            var filtered = await client.GetSecretSummaryPage(request, 10, 0);

            Assert.Equal(new[] { "Lab", "Servers" }, roots.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Linux", "Windows" }, children.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "web01", "web02" }, firstPage.Item1.Select(s => s.Name));
            Assert.Equal(5, firstPage.Item2);
            Assert.Equal(new[] { "web05" }, lastPage.Item1.Select(s => s.Name));
            Assert.Equal(103, filtered.Item1.Single().Id);
        }

        [Fact]
        public async Task A_secrets_fields_and_the_templates_are_read()
        {
            var dataProvider = container.Resolve<ISecretServerDataProvider>();
            // The data provider finds the connection that PublishedRepository published in this
            // container.
            await dataProvider.Connect(await PublishedRepository());
            var client = await SignedInClient();

            var templates = (await dataProvider.GetSecretTemplates()).ToList();
            var secret = (await client.GetSecret("102")).Item1;
            // Id 999 was never seeded, so the server answers 404. The client raises
            // SecretServerApiException with StatusCode NotFound.
            var missing = await Assert.ThrowsAsync<SecretServerApiException>(() => client.GetSecret("999"));

            Assert.Equal(new[] { "Unix Account (SSH)", "Windows Account" }, templates.Select(t => t.Name).OrderBy(n => n));
            // Template ids come back as strings, so the seeded 6001 is compared as "6001".
            Assert.Equal("6001", templates.Single(t => t.Name == "Windows Account").Id);
            Assert.Equal("Windows Account", secret.SecretTemplateName);
            Assert.Equal("web02.example.test", secret.Items.Single(i => i.Slug == "machine").ItemValue);
            Assert.True(secret.Items.Single(i => i.Slug == "password").IsPassword);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        }

        /// <summary>
        /// FavoriteEntity's server call is a hidden string (SetSecretFavoritedAsync's path); this is
        /// the repository's own favorites list that the call updates after the server answered.
        /// </summary>
        [Fact]
        public async Task A_secret_is_added_to_and_removed_from_the_favorites()
        {
            var repository = await PublishedRepository();
            // The adapter is registered under the name of the SecretServer repository type, so it
            // is resolved by that enum value's ToString.
            var adapter = container.ResolveNamed<ISecretRepositoryAdapter>(SecretRepositoryType.SecretServer.ToString());
            await adapter.Connect(repository);
            // The factory's adapter is the one whose UpdateSecret sends the favorite change; the
            // named adapter above reads the favorites list back.
            var cached = await container.Resolve<ISecretServerAdapterFactory>().CreateRepositoryAdapter(repository);
            var secret = new SecretServerSecret { Id = "101", Name = "web01", IsFavorite = true };

            // IsFavorite true adds secret 101. The same object is then flipped to false and sent
            // again, and that removes it.
            await cached.UpdateSecret(secret);
            var afterAdd = (await adapter.GetFavorites()).Select(e => e.Id).ToList();
            secret.IsFavorite = false;
            await cached.UpdateSecret(secret);
            var afterRemove = (await adapter.GetFavorites()).Select(e => e.Id).ToList();

            Assert.Equal(new[] { "101" }, afterAdd);
            Assert.Empty(afterRemove);
        }

        [Fact]
        public async Task Access_is_requested_listed_and_the_request_canceled()
        {
            var dataProvider = container.Resolve<ISecretServerDataProvider>();
            await dataProvider.Connect(await PublishedRepository());

            // The request window starts now and ends one hour later; the returned Id is what the
            // cancel call takes below.
            var requested = await dataProvider.RequestSecretAccess(new AccessSecret { SecretId = "200", Comment = "maintenance", StartDate = DateTime.Now, ExpirationDate = DateTime.Now.AddHours(1) });
            var listed = (await dataProvider.GetSecretAccessRequests("200")).ToList();
            var canceled = await dataProvider.CancelSecretAccessRequest(requested.Id);

            Assert.True(requested.IsSuccess);
            Assert.True(listed.Single().IsPending);
            Assert.True(canceled.IsSuccess);
            // Checks the server's own record, so the cancel is proven to have reached the server
            // and not only to have reported success.
            Assert.Equal("Canceled", server.AccessRequests.Single().Status);
        }

        [Fact]
        public async Task A_secret_is_checked_out_and_checked_in()
        {
            var dataProvider = container.Resolve<ISecretServerDataProvider>();
            await dataProvider.Connect(await PublishedRepository());
            var client = await SignedInClient();

            // Reading secret 200, which has check-out enabled, through GetSecretResponseCode
            // checks it out to the signed-in user. The next read shows CheckedOut with
            // CheckOutUserId 7.
            var checkout = await client.GetSecretResponseCode("200");
            var checkedOut = (await client.GetSecret("200")).Item1;
            // Check-in goes through the data provider's published connection, while the reads
            // before and after use the separately signed-in client.
            await dataProvider.CheckinSecret("200");
            var checkedIn = (await client.GetSecret("200")).Item1;

            Assert.Null(checkout.Error);
            Assert.True(checkedOut.CheckedOut);
            Assert.Equal(7, checkedOut.CheckOutUserId);
            Assert.False(checkedIn.CheckedOut);
        }

        [Fact]
        public async Task A_secret_is_launched_and_its_session_recorded()
        {
            var repository = await PublishedRepository();
            repository.IsLocked = false;
            var sessions = container.Resolve<ISecretSessionManager>();
            // Id "5" matches the Console launcher seeded on secrets 101 to 105, whose process name
            // console.exe the opened secret must carry.
            var launcher = new SecretLauncher { Id = "5", Name = "Console", Type = SecretType.ExternalApplication };

            var session = await sessions.OpenSession(repository, new SecretServerSecret { Id = "101", Name = "web01" }, launcher, null);
            // The three bytes must reach the server both as a screenshot and as a recording
            // segment, as the asserts below check.
            await sessions.UpdateSessionClientConnected(session, new Screenshot(new byte[] { 1, 2, 3 }));
            await sessions.CloseSession(session);

            // Single also requires that opening the session caused exactly one launch on the
            // server.
            var launch = server.Launches.Single();
            var opened = Assert.IsType<ExternalApplicationSecret>(session.Secret);
            Assert.Equal("console.exe", opened.ProcessName);
            Assert.Equal("administrator", opened.UserName);
            Assert.Equal(launch.SessionKey, session.SecretServerSessionId);
            // Read at registration and with the connected client's frame.
            Assert.Equal(2, launch.StatusUpdates);
            Assert.Equal(new byte[] { 1, 2, 3 }, launch.Screenshots.Single());
            Assert.Equal(new byte[] { 1, 2, 3 }, launch.Segments.Single());
            Assert.True(launch.RecordingComplete);
        }

        /// <summary>
        /// Built fresh on each call, so a test can change its password or lock state without
        /// affecting others. SecretTempletes lists both seeded template ids.
        /// </summary>
        private SecretServerRepository Repository()
        {
            return new SecretServerRepository
            {
                Id = "remote-1", Name = "Remote", Url = server.Url, AuthType = SecretServerAuthType.UsernameAndPassword,
                UserName = UserName, Password = Password, SecretTempletes = new[] { "6001", "6002" }
            };
        }

        /// <summary>
        /// A connection signed in with a token the stand-in grants, published through the connection
        /// manager as the connect dialog does after its own checks.
        /// </summary>
        private async Task<SecretServerRepository> PublishedRepository()
        {
            // The repository's own password is not used here; the token comes from a separate
            // RequestToken call with the shared credentials.
            var repository = Repository();
            var client = Client(null);
            var token = await client.RequestToken(UserName, Password);
            // Fills the connection fields the connect flow would set, including both tokens, the
            // user with Id 7 and settings that allow saving credentials.
            var connection = new SecretServerConnection
            {
                HttpClient = Http(server.Url, token.access_token), Repository = repository, AccessToken = token.access_token,
                RefreshToken = token.refresh_token, User = new SecretUser { Id = "7", Name = UserName },
                ConnectionManagerSettings = new ConnectionManagerSettings { AllowSavingSecretServerCredentials = true },
                TokenCreatedOn = DateTime.Now, GetSecretLaunchersMethodVersion = 1
            };
            // Without this publish step, the data provider, adapters and session manager resolved
            // later would have no connection for this repository.
            await container.Resolve<ISecretServerConnectionManager>().PublishConnection(repository, connection);
            return repository;
        }

        private async Task<ISecretRepositoryAdapter> ConnectedAdapter()
        {
            var adapter = container.ResolveNamed<ISecretRepositoryAdapter>(SecretRepositoryType.SecretServer.ToString());
            await adapter.Connect(await PublishedRepository());
            return adapter;
        }

        private async Task<ISecretServerRestApi> SignedInClient()
        {
            // Signs in without a token, then replaces the HttpClient with one that sends the
            // granted bearer token.
            var client = Client(null);
            var token = await client.RequestToken(UserName, Password);
            client.HttpClient = Http(server.Url, token.access_token);
            return client;
        }

        private ISecretServerRestApi Client(string accessToken)
        {
            // Each call resolves a client from the container and gives it its own HttpClient, so
            // swapping one test client's HttpClient doesn't change another.
            var client = container.Resolve<ISecretServerRestApi>();
            client.HttpClient = Http(server.Url, accessToken);
            return client;
        }

        private static HttpClient Http(string url, string accessToken, HttpMessageHandler handler = null)
        {
            // The trailing slash makes relative request paths resolve under the server URL instead
            // of replacing its last segment. The 10 second timeout bounds any request that gets no
            // answer.
            var http = new HttpClient(handler ?? new HttpClientHandler()) { BaseAddress = new Uri(url + "/"), Timeout = TimeSpan.FromSeconds(10) };
            if (accessToken != null)
            {
                // Only set for a non-null token, so Client(null) sends unauthenticated requests
                // such as the token grant.
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }
            return http;
        }

        /// <summary>
        /// Answers each request with the next body, the last one from then on.
        /// </summary>
        private class Replies : HttpMessageHandler
        {
            private readonly HttpStatusCode status;
            private readonly string[] bodies;
            /// <summary>
            /// Counts requests answered so far; it picks the body index and keeps growing after the
            /// bodies run out.
            /// </summary>
            private int sent;

            public Replies(HttpStatusCode status, params string[] bodies)
            {
                this.status = status;
                this.bodies = bodies;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Answered later, as a server does, so a caller that keeps asking still lets the test's wait end.
                await Task.Delay(10, cancellationToken);
                // Math.Min holds the index at the last body. With two bodies, requests one, two
                // and three get bodies 0, 1 and 1.
                var body = bodies[Math.Min(sent++, bodies.Length - 1)];
                return new HttpResponseMessage(status) { Content = new StringContent(body) };
            }
        }

        private static int FreePort()
        {
            // Port 0 asks the operating system for an unused port. The listener is stopped right
            // away, so the port is free again for the server or the failed-connect test.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The image a session view hands over (a WPF capture in the program).
        /// </summary>
        private class Screenshot : IScreenshotProvider
        {
            private readonly byte[] image;

            public Screenshot(byte[] image) => this.image = image;

            /// <summary>
            /// Hands back the constructor's byte array as the screenshot object, so the test can
            /// compare exactly those bytes on the server.
            /// </summary>
            public object CreateScreenshot() => image;
        }

        /// <summary>
        /// The connect assistance and TLS check live in Core (009); connecting over http to the
        /// stand-in never reaches them.
        /// </summary>
        private class UnusedConnectAssistance : ISecretServerConnectAssistance, ITlsValidatonManager
        {
            /// <summary>
            /// Every member throws NotSupportedException, so any test that reached the connect
            /// assistance or TLS validation would fail at once rather than continue.
            /// </summary>
            public Task<ISecretServerConnection> CreateConnectionWithCustomerAssistance(SecretServerRepository secretServerRepository) => throw new NotSupportedException();

            public Task<SecretServerRepository> UpdateSecretServerConnectionAndApplySettings(SecretServerRepository secretServerRepository) => throw new NotSupportedException();

            public Task<bool> ProcessNetworkFailure(ISecretServerConnection secretServerConnection, SecretServerRepository secretServerRepository) => throw new NotSupportedException();

            public Task<TlsValidationResult> Validate(string url) => throw new NotSupportedException();
        }
    }
}
