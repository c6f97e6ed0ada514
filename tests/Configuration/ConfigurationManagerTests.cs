// Pending: the tests project does not reference the Core (009) yet. Once it does (one ProjectReference line),
// rename this file to ConfigurationManagerTests.cs; it passes under Mono against the Core as of this commit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Autofac;
using Autofac.Extras.MvvmCross;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Config;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.Wpf.Managers;

namespace Zendedex.ConnectionManager.Tests.Configuration
{
    /// <summary>
    /// The configuration manager as the program joins it: resolved from a container built from the
    /// core's modules (with the local storage and server modules they bring), beside what the
    /// program's setup registers (app settings, log, messenger, navigation, DPAPI encryption, wait
    /// state). The data folder is a temp folder.
    /// </summary>
    public sealed class ConfigurationManagerTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cfg009-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;
        private readonly TestAppSettings _appSettings;

        public ConfigurationManagerTests()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_appSettings = new TestAppSettings { AppDataFolder = _folder }).As<IAppSettings>();
            builder.RegisterType<Log4NetLogProvider>().As<IMvxLogProvider>().SingleInstance();
            builder.RegisterType<MvxMessengerHub>().As<IMvxMessenger>().SingleInstance();
            builder.RegisterType<MvxJsonConverter>().As<IMvxJsonConverter>().SingleInstance();
            builder.RegisterType<EncryptionAlgorythm>().As<IEncryptionAlgorythm>().SingleInstance();
            builder.RegisterType<MvxViewModelLoader>().As<IMvxViewModelLoader>().SingleInstance();
            builder.RegisterType<MvxNavigationService>().As<IMvxNavigationService>().SingleInstance();
            var texts = new TextProviderBuilder();
            texts.LoadResources("en");
            builder.RegisterInstance(texts.TextProvider).As<IMvxTextProvider>();
            builder.RegisterType<TestWaitStateManager>().As<IAppWaitStateManager>().SingleInstance();
            builder.RegisterModule(new CoreModule());
            builder.RegisterModule(new LocalizationModule());
            builder.RegisterModule(new ValidationModule());
            // The external storage's profiles read their property names from the absent text table
            // (hidden strings); the mapper is built from the other profiles.
            builder.Register(c => new MapperConfiguration(cfg =>
            {
                foreach (var type in new[] { typeof(ILocalStorageFacade).Assembly, typeof(CoreModule).Assembly }
                             .SelectMany(assembly => assembly.GetTypes())
                             .Where(t => t.BaseType == typeof(Profile) && !t.IsAbstract))
                {
                    cfg.AddProfile((Profile)Activator.CreateInstance(type, true));
                }
            })).SingleInstance();
            _container = builder.Build();
            new AutofacMvxIocProvider(_container);
        }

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
            await Task.Delay(500);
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
        public async Task StartWithAPreRegisteredServerAddsItAndReleasesTheViews()
        {
            await CreateStorageAsync();
            await _container.Resolve<ILocalStorageFacade>().CloseDataFile();
            var launchOptions = _container.Resolve<IOneTimeLaunchOptionsManager>();
            launchOptions.CreateNewRepositoryFile(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            var loaded = 0;
            var token = _container.Resolve<IMvxMessenger>().Subscribe<LocalStorageLoadedMessage>(m => loaded++);

            await Configuration.SetInitialConfiguration(true);

            Assert.Equal(ApplicationMode.Local, _appSettings.ApplicationMode);
            var server = Assert.IsType<SecretServerRepository>(Assert.Single(
                _container.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.SecretServer)));
            Assert.Equal("https://vault.example/SecretServer", server.Url);
            Assert.True(server.IsLocked);
            Assert.False(launchOptions.CheckNewRepositoryFile(out _));
            Assert.Equal(1, loaded);
            GC.KeepAlive(token);
        }

        [Fact]
        public async Task DeletingAServerLocksItAndAnnouncesTheDeletion()
        {
            Directory.CreateDirectory(_folder);
            await CreateStorageAsync();
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            var server = repositories.CreateRepository(new SecretServerRepository { Name = "vault", Url = "https://vault.example/SecretServer" });
            var messenger = _container.Resolve<IMvxMessenger>();
            var deleted = new List<string>();
            var token = messenger.Subscribe<RepositoryDeletedMessage>(m => deleted.Add(m.RepositoryId));

            await Configuration.DeleteSecretServer(server.Id);

            Assert.True(repositories.GetRepository(server.Id).IsLocked);
            Assert.Equal(new[] { server.Id }, deleted);
            GC.KeepAlive(token);
        }

        /// <summary>
        /// An unencrypted local storage in the data folder (it is written in the background).
        /// </summary>
        private async Task CreateStorageAsync()
        {
            Directory.CreateDirectory(_folder);
            var facade = _container.Resolve<ILocalStorageFacade>();
            await facade.Load(_folder);
            await facade.CreateUnencrypted(_folder);
            var file = Path.Combine(_folder, _appSettings.LocalStorageFileName);
            for (var i = 0; i < 100 && !(File.Exists(file) && new FileInfo(file).Length > 0); i++)
            {
                await Task.Delay(50);
            }
            await Task.Delay(300);
        }

        public void Dispose()
        {
            _container.Dispose();
            Mvx.IoCProvider = null;
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        private sealed class TestWaitStateManager : AppWaitStateManagerBase
        {
            protected override Task ActivateAppWaitStateOnTargetPlatform() => Task.CompletedTask;

            protected override Task DeactivateAppWaitStateOnTargetPlatform() => Task.CompletedTask;
        }

        /// <summary>The Windows app's settings as far as the configuration reads them.</summary>
        private sealed class TestAppSettings : IAppSettings
        {
            public ApplicationMode ApplicationMode { get; set; }
            public DataFormatType StorageMode { get; set; }
            public string AppDataFolder { get; set; }
            public string AppSharedDataFolder => AppDataFolder;
            public string LocalStorageFileName => "LocalStorage.dat";
            public string AppSettingsFileName => "Settings.dat";
            public string ApprovedSsUrlStorageFileName => "ApprovedUrls.dat";
            public string PublicKeyFingerprintStorageFileName => "Fingerprints.dat";
            public string TlsValidationBypassStorageFileName => "TlsBypass.dat";
            public string ProtocolHandlerFolder => Path.Combine(AppDataFolder, "ProtocolHandler");
            public UserSettings DefaultUserSettings => new UserSettings
            {
                RdpSettings = new RdpSecret { AutoExpand = true, Port = "3389" },
                SshSettings = new SshSecret { Font = "Courier", FontSize = 8, Port = "22" },
                TabNamingSettings = new TabNamingSettings { DisplayServerNameBeforeSecretName = true }
            };
            public bool FrequentScreenShots => false;
            public bool IsMacApp => false;
            public bool IsAppium { get; set; }
            public int ApplicationProcessId => 0;
            public bool UseAltSelectAppModeUi => false;
            public bool IsAppInLockedMode => false;
            public int SSUrlVerificationType => 0;
            public bool SSHttpsCheckEnabled => true;
            public List<string> AllowedDomains => new List<string>();
            public bool DisableCheckCertificateRevocationList => false;
            public bool IsSavingCredentialsForLocalSecretsAllowed { get; set; } = true;
        }
    }
}
