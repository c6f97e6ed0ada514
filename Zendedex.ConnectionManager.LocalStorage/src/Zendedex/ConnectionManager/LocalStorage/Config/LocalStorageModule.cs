/*
 * Registers the local storage layer's services in an Autofac container and builds the AutoMapper
 * setup from this assembly's profiles. Profiles are found by reflection and registered as Profile,
 * a MapperConfiguration factory resolves all of them, and one shared IMapper is created from that
 * configuration. From the JSON converter on, each type is bound to its interface as a single
 * instance, except the Local repository adapter.
 */
using System.Linq;
using System.Reflection;
using App.LocalStorage;
using Autofac;
using AutoMapper;
using MvvmCross.Base;
using MvvmCross.Plugin.Json;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.RecentSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;

namespace Zendedex.ConnectionManager.LocalStorage.Config
{
    public sealed class LocalStorageModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Only types whose direct base type is Profile are picked up, so a profile deriving
            // from another profile class is skipped, as are abstract ones.
            builder.RegisterAssemblyTypes(Assembly.GetAssembly(typeof(LocalStorageModule)))
                .Where(t =>  t.BaseType == typeof(Profile) && !t.IsAbstract).As<Profile>();

            // Registered with no lifetime, so each resolve builds a new MapperConfiguration; the
            // single-instance IMapper below resolves it once.
            builder.Register(c =>
            {
                var config = new MapperConfiguration(cfg =>
                {
                    // Yields every Profile registered above; with none, the configuration holds no
                    // maps.
                    var profiles = c.Resolve<System.Collections.Generic.IEnumerable<Profile>>();

                    foreach (var profile in profiles)
                    {
                        cfg.AddProfile(profile);
                    }
                });

                return config;
            });
            builder.Register(c => c.Resolve<MapperConfiguration>().CreateMapper()).As<IMapper>().SingleInstance();


            builder.RegisterType<MvxJsonConverter>().As<IMvxJsonConverter>().SingleInstance();

            // Encryption services
            builder.RegisterType<PasswordEncryptor>().As<IEncryptStringAlgorithm>().SingleInstance();
            // Class and interface names pair crosswise here: EncryptedSettingsStore2 serves
            // IEncryptedContentStore and EncryptedContentStore serves IEncryptedContentVault, so
            // check this list before changing either.
            builder.RegisterType<EncryptedSettingsStore2>().As<IEncryptedContentStore>().SingleInstance();
            builder.RegisterType<EncryptedContentStore>().As<IEncryptedContentVault>().SingleInstance();
            builder.RegisterType<JsonEncryptedFileStore>().As<IContentStore>().SingleInstance();
            builder.RegisterType<EncryptedSettingsStore>().As<ISettingsFileStore>().SingleInstance();
            // SettingsService serves the argument-free ISettingsStorage, while
            // EncryptedSettingsStore serves the folder-based ISettingsFileStore.
            builder.RegisterType<SettingsService>().As<ISettingsStorage>().SingleInstance();
            builder.RegisterType<FormatContentStore>().As<IContentFileStore>().SingleInstance();

            // Local Storage facade
            builder.RegisterType<LocalStorageFacade>().As<ILocalStorageFacade>().SingleInstance();

            // Local Storage 
            builder.RegisterType<SecretLocalStorage>().As<ILocalStorage>().SingleInstance();
            builder.RegisterType<UserSettingsService>().As<IUserSettingsStore>().SingleInstance();

            // secret repository provider
            builder.RegisterType<SecretRepositoriesProvider>().As<ISecretRepositoriesProvider>().SingleInstance();

            // recentSecret provider
            builder.RegisterType<RecentSecretProvider>().As<IRecentSecretProvider>().SingleInstance();

            builder.RegisterType<UserSettingsProvider>().As<IUserSettingsProvider>().SingleInstance();

            // FileVersionChecker provides IExportContentStore, the asynchronous ExportContent load
            // and save by folder.
            builder.RegisterType<FileVersionChecker>().As<IExportContentStore>().SingleInstance(); 
            builder.RegisterType<LocalStorageExporter>().As<IExportImportLocalStorage>().SingleInstance();
            // This is registered by name, with the Local repository type's string as the key, and
            // it has no single-instance lifetime, so each resolve by that key creates a new
            // adapter. Registered unnamed too, so the enumeration of all adapters holds it.
            builder.RegisterType<App.LocalStorage.LocalStorage>().Named<ISecretRepositoryAdapter>(SecretRepositoryType.Local.ToString()).As<ISecretRepositoryAdapter>();
        }
    }
}
