using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Autofac.Extras.MvvmCross;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Hmi;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Config;
using Zendedex.ConnectionManager.Core.Dialogs;
using Zendedex.ConnectionManager.Core.Dialogs.Console;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Services.Interfaces;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.Wpf;
using Zendedex.ConnectionManager.Wpf.Managers;

namespace Zendedex.ConnectionManager.Console
{
    /// <summary>
    /// The console front end: the core's container with the console dialogs, and one menu: an RDP or
    /// SSH connection chosen from the local repositories (and printed), or the managed folders.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            Start();
            ShowMenu().GetAwaiter().GetResult();
        }

        /// <summary>
        /// The core's container as the WPF program's AppSetup builds it, from the same modules, with
        /// its non-WPF services (settings, encryption), the framework services the storage takes (log,
        /// messenger), the interaction service and the console dialog handlers it resolves; then the
        /// JSON defaults AppSetup sets last. <paramref name="replace"/> may register over them.
        /// </summary>
        internal static IContainer Start(Action<ContainerBuilder> replace = null)
        {
            var builder = new ContainerBuilder();
            builder.RegisterType<AppSettings>().As<IAppSettings>().SingleInstance();
            builder.RegisterType<EncryptionAlgorythm>().As<IEncryptionAlgorythm>().SingleInstance();
            builder.RegisterModule(new LocalizationModule());
            builder.RegisterModule(new ValidationModule());
            builder.RegisterModule(new CoreModule());
            builder.RegisterType<Log4NetLogProvider>().As<IMvxLogProvider>().SingleInstance();
            builder.RegisterType<MvxMessengerHub>().As<IMvxMessenger>().SingleInstance();
            builder.RegisterType<InteractionService>().As<IInteractionService>().SingleInstance();
            builder.RegisterType<ConsoleRdpDialogHandler>().As<IDialogHandler<RdpSecretRequest, RdpSecretResponse>>();
            builder.RegisterType<ConsoleSshDialogHandler>().As<IDialogHandler<SshSecretRequest, SshSecretResponse>>();
            builder.RegisterType<ConsoleManagedFolderDialogHandler>().As<IDialogHandler<EditFolderRequest, FolderDialogResponse>>();
            replace?.Invoke(builder);
            var container = builder.Build();
            new AutofacMvxIocProvider(container);
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new MvxEnumJsonConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.All
            };
            return container;
        }

        /// <summary>
        /// Runs the chosen menu once; the program ends after it.
        /// </summary>
        internal static Task ShowMenu()
        {
            var interactions = Mvx.IoCProvider.Resolve<IInteractionService>();
            var menu = new ConsoleActionMenu("Zendedex Connection Manager");
            menu.AddOption("RDP connections", async () =>
            {
                var response = await interactions.ShowDialogRequest(new RdpSecretRequest { RootFolder = await LoadConnections<RdpSecret>() });
                if (response.Result)
                    System.Console.WriteLine($"{response.Secret.FullPath}: {response.Secret.ComputerName}:{response.Secret.Port}");
            });
            menu.AddOption("SSH connections", async () =>
            {
                var response = await interactions.ShowDialogRequest(new SshSecretRequest { RootFolder = await LoadConnections<SshSecret>() });
                if (response.Result)
                    System.Console.WriteLine($"{response.Secret.FullPath}: {response.Secret.ComputerName}:{response.Secret.Port}");
            });
            menu.AddOption("Managed folders", async () => await MenuGenerator.GetSecretFolderHierarchyAsync(await ConnectLocalRepositories()));
            return menu.Show();
        }

        /// <summary>
        /// The connections of one kind in the local repositories, one entry for each folder that holds
        /// some, named by its path, in the order of the paths; without a storage there are no entries.
        /// </summary>
        private static async Task<SecretFolder> LoadConnections<TSecret>() where TSecret : Secret
        {
            var root = new SecretFolder { Name = Mvx.IoCProvider.Resolve<IAppSettings>().AppDataFolder };
            foreach (var adapter in await ConnectLocalRepositories())
            {
                root.ChildFolders.AddRange(adapter.ListEntities(null, null).OfType<TSecret>()
                    .OrderBy(secret => secret.FullPath).GroupBy(secret => secret.FolderPath)
                    .Select(folder => new SecretFolder { Name = folder.Key, Secrets = folder.ToList<Secret>() }));
            }
            return root;
        }

        /// <summary>
        /// The adapters of the local repositories, each connected to its repository. The storage in the data
        /// folder is opened first (with its password, asked for when it is encrypted); without one there are none.
        /// </summary>
        private static async Task<List<ISecretRepositoryAdapter>> ConnectLocalRepositories()
        {
            var storage = Mvx.IoCProvider.Resolve<ILocalStorageFacade>();
            var dataFolder = Mvx.IoCProvider.Resolve<IAppSettings>().AppDataFolder;
            var adapters = new List<ISecretRepositoryAdapter>();
            if (!storage.IsLocalStorageLoaded)
            {
                var format = await storage.Load(dataFolder);
                if (format == DataFormatType.Base64 || format == DataFormatType.LegacyBase64)
                {
                    System.Console.Write("Password: ");
                    await storage.LoadEncrypted(dataFolder, System.Console.ReadLine());
                }
                if (!storage.IsLocalStorageLoaded)
                    return adapters;
            }

            var repositories = Mvx.IoCProvider.Resolve<ISecretRepositoriesProvider>();
            foreach (var repository in repositories.GetRepositories(SecretRepositoryType.Local))
            {
                await repositories.UnlockRepository(repository.Id);
                adapters.Add(await repositories.CreateRepositoryAdapter(repository.Id));
            }
            return adapters;
        }
    }
}
