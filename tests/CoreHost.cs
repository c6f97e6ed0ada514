using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
using MvvmCross.Plugin.ResourceLoader;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Xunit;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Messages;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Config;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.Wpf.Managers;

namespace Zendedex.ConnectionManager.Tests
{
    /// <summary>
    /// The core as the program joins it, for the tests of its jobs: a container built as AppSetup builds it (the core's
    /// modules with the local storage and server modules they bring; its WPF services replaced by small
    /// doubles: app settings, wait state, watchdog, the view presenter), then the framework services
    /// registered as MvxWpfSetup registers them (log, view model loader, messenger, navigation, the
    /// core's App and its start, the presenter, the English texts). The data folder is a temp folder.
    /// </summary>
    internal sealed class CoreHost : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "cfg009-" + Guid.NewGuid().ToString("N"));
        private readonly IContainer _container;
        private readonly TestAppSettings _appSettings;
        private readonly TestPresenter _presenter = new TestPresenter();
        private readonly Func<JsonSerializerSettings> _previousJsonDefaults;

        public string Folder => _folder;
        public IContainer Container => _container;
        public TestAppSettings AppSettings => _appSettings;
        public TestPresenter Presenter => _presenter;

        /// <param name="register">Registrations a test puts in place of the program's (parts that can't run here).</param>
        public CoreHost(Action<ContainerBuilder> register = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(_appSettings = new TestAppSettings { AppDataFolder = _folder }).As<IAppSettings>();
            builder.RegisterType<TestWaitStateManager>().As<IAppWaitStateManager>().SingleInstance();
            builder.RegisterType<TestWatchDogManager>().As<IWatchDogManager>().SingleInstance();
            builder.RegisterType<EncryptionAlgorythm>().As<IEncryptionAlgorythm>().SingleInstance();
            builder.RegisterType<BrowserManager>().As<IBrowserManager>().SingleInstance();
            builder.RegisterType<MvxJsonConverter>().As<IMvxJsonConverter>().SingleInstance();
            // The texts the WPF program reads from its resources (NativeResourceLoader), read here from the core's.
            builder.RegisterInstance<IMvxResourceLoader>(new MvxEmbeddedResourceLoader(typeof(CoreModule).Assembly));
            builder.RegisterModule(new LocalizationModule());
            builder.RegisterModule(new ValidationModule());
            builder.RegisterModule(new CoreModule());
            RegisterMapper(builder);
            register?.Invoke(builder);
            _container = builder.Build();
            var ioc = new AutofacMvxIocProvider(_container);
            // MvxSetup: log, then loader, messenger, navigation, the app (its Initialize registers
            // the app start), the view presenter, and last the texts (AppSetup.InitializeLastChance).
            ioc.RegisterSingleton<IMvxLogProvider>(new Log4NetLogProvider());
            var loader = new MvxViewModelLoader();
            ioc.RegisterSingleton<IMvxViewModelLoader>(loader);
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(loader));
            var app = ioc.IoCConstruct<global::Zendedex.ConnectionManager.Core.App>();
            ioc.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
            ioc.RegisterSingleton<IMvxViewPresenter>(_presenter);
            _previousJsonDefaults = JsonConvert.DefaultSettings;
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new MvxEnumJsonConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.All
            };
            var texts = new TextProviderBuilder();
            texts.LoadResources("en");
            ioc.RegisterSingleton(texts.TextProvider);
        }

        /// <summary>
        /// The program's mapper can't be built in-process: the external storage's (002) profiles
        /// read their property names from the absent text table in their type initializers (hidden
        /// strings). The mapper is built from the local storage's (007), the server client's (010) and the core's profiles.
        /// </summary>
        internal static void RegisterMapper(ContainerBuilder builder)
        {
            builder.Register(c => new MapperConfiguration(cfg =>
            {
                foreach (var type in new[] { typeof(ILocalStorageFacade).Assembly, typeof(global::Zendedex.ConnectionManager.SecretServer.Config.SecretServerModule).Assembly, typeof(CoreModule).Assembly }
                             .SelectMany(assembly => assembly.GetTypes())
                             .Where(t => t.BaseType == typeof(Profile) && !t.IsAbstract))
                {
                    cfg.AddProfile((Profile)Activator.CreateInstance(type, true));
                }
            })).SingleInstance();
        }

        /// <summary>The local repository of a new encrypted storage (an unencrypted one has none), unlocked, and its adapter.</summary>
        public async Task<(ISecretRepositoryAdapter, string)> OpenLocalRepositoryAsync()
        {
            Directory.CreateDirectory(_folder);
            var facade = _container.Resolve<ILocalStorageFacade>();
            await facade.Load(_folder);
            await facade.CreateEncrypted(_folder, "Correct horse 1", "My computer");
            var repositories = _container.Resolve<ISecretRepositoriesProvider>();
            var localId = repositories.GetRepositories(SecretRepositoryType.Local).Single().Id;
            Assert.True(await repositories.UnlockRepository(localId));
            return (await repositories.CreateRepositoryAdapter(localId), localId);
        }

        /// <summary>
        /// An unencrypted local storage in the data folder (it is written in the background).
        /// </summary>
        public async Task CreateStorageAsync()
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
            Assert.True(File.Exists(file) && new FileInfo(file).Length > 0);
            await WaitForWritesAsync();
        }

        /// <summary>Waits until the storage's background saves have settled (see LocalStorageHost).</summary>
        public Task WaitForWritesAsync() => Tests.LocalStorage.LocalStorageHost.WaitForWritesAsync(_container.Resolve<ILocalStorage>(), _folder);

        /// <summary>
        /// The storage is written in the background: waits at most 5 s until its file holds the encrypted form
        /// that the storage's Load tells (base64 text of content that starts with the encryption marker).
        /// </summary>
        public async Task WaitForEncryptedStorageAsync()
        {
            var file = Path.Combine(_folder, _appSettings.LocalStorageFileName);
            for (var i = 0; i < 100 && !IsEncrypted(file); i++)
            {
                await Task.Delay(50);
            }
            Assert.True(IsEncrypted(file));
        }

        /// <summary>Read beside the storage's writer, so its write never fails on this handle.</summary>
        private static bool IsEncrypted(string file)
        {
            try
            {
                using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                {
                    return Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadToEnd())).StartsWith("CMEF");
                }
            }
            catch (Exception e) when (e is IOException || e is FormatException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _container.Dispose();
            Mvx.IoCProvider = null;
            JsonConvert.DefaultSettings = _previousJsonDefaults;
            try
            {
                Directory.Delete(_folder, true);
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// Plays the WPF presenter (AppPresenter): keeps what is shown, answers the notify dialogs as
        /// told (keeping their requests) and closes the other dialogs as their views' close button does.
        /// </summary>
        public sealed class TestPresenter : IMvxViewPresenter
        {
            private static readonly FieldInfo RequestField = typeof(DialogViewModelBase<NotificationRequest, NotificationResponse>)
                .GetField("request", BindingFlags.NonPublic | BindingFlags.Instance);

            public List<IMvxViewModel> Shown { get; } = new List<IMvxViewModel>();
            public List<NotificationRequest> Dialogs { get; } = new List<NotificationRequest>();
            public bool Confirm { get; set; } = true;

            /// <summary>Answers a dialog as the user would (fills it in, runs its command); true when it did.</summary>
            public Func<IMvxViewModel, bool> Answer { get; set; }

            public Task<bool> Show(MvxViewModelRequest request)
            {
                var viewModel = ((MvxViewModelInstanceRequest)request).ViewModelInstance;
                lock (Shown)
                {
                    Shown.Add(viewModel);
                    if (viewModel is NotifyDialogViewModel notify)
                        Dialogs.Add((NotificationRequest)RequestField.GetValue(notify));
                }
                if (Answer?.Invoke(viewModel) == true)
                    return Task.FromResult(true);
                if (viewModel is NotifyDialogViewModel dialog)
                    (Confirm ? dialog.ConfirmCommand : dialog.CancelCommand).Execute(null);
                else if (viewModel is ICloseDialog closable)
                    closable.CloseDialogCommand.Execute(null);
                return Task.FromResult(true);
            }

            public Task<bool> ChangePresentation(MvxPresentationHint hint) => Task.FromResult(true);

            public void AddPresentationHintHandler<THint>(Func<THint, Task<bool>> action) where THint : MvxPresentationHint
            {
            }

            public Task<bool> Close(IMvxViewModel toClose) => Task.FromResult(true);
        }

        private sealed class TestWatchDogManager : IWatchDogManager
        {
            public Task Start() => Task.CompletedTask;

            public Task Stop() => Task.CompletedTask;
        }

        private sealed class TestWaitStateManager : AppWaitStateManagerBase
        {
            protected override Task ActivateAppWaitStateOnTargetPlatform() => Task.CompletedTask;

            protected override Task DeactivateAppWaitStateOnTargetPlatform() => Task.CompletedTask;
        }
    }
}
