/*
 * Wires the core layer into an Autofac container. Load registers the application managers and
 * providers as one shared instance each, folds in the external storage, local storage and
 * SecretServer modules, and then sets up object mapping. Mapping profiles found by scanning this
 * assembly feed a MapperConfiguration, and the single IMapper is built from it. That mapper
 * creates objects through the container, so the node view models are registered here as well.
 */
using System.Collections.Generic;
using System.Reflection;
using Autofac;
using Autofac.Core;
using AutoMapper;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core.Commands;
using Zendedex.ConnectionManager.Core.FavoriteSecrets;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ProtocolHandler;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.ExternalStorage.Config;
using Zendedex.ConnectionManager.LocalStorage.Config;
using Zendedex.ConnectionManager.SecretServer.Config;

namespace Zendedex.ConnectionManager.Core.Config
{
    public sealed class CoreModule : Autofac.Module
    {
        public CoreModule()
        { }

        protected override void Load(ContainerBuilder builder)
        {
            //Manager
            builder.RegisterType<SecretServerConnectAssistance>().As<ISecretServerConnectAssistance>()
                .SingleInstance();

            // Each nested module adds its own registrations to this same builder, so its services
            // resolve from the same container as the ones below.
            builder.RegisterModule(new ExternalStorageModule());
            builder.RegisterModule(new LocalStorageModule());
            builder.RegisterModule(new SecretServerModule());

            builder.RegisterType<AppMenuSharedCommandManager>().As<IAppMenuSharedCommandManager>().SingleInstance();
            builder.RegisterType<SessionManager>().As<ISessionManager>().SingleInstance();
            builder.RegisterType<ErrorProcessingManager>().As<IErrorProcessingManager>().SingleInstance();
            builder.RegisterType<ConfigurationManager>().As<IConfigurationManager>().SingleInstance();
            builder.RegisterType<ConfigurationManager>().As<IConfigurationManager>().SingleInstance();
            builder.RegisterType<SecretServerSecretManager>().As<ISecretServerSecretManager>().SingleInstance();
            // OnActivated runs Load on the new instance before it is handed out. With
            // SingleInstance that happens once, at the first resolution, so consumers receive an
            // already loaded manager; the two hooks below work the same way.
            builder.RegisterType<PublicKeyFingerprintStorageManager>().As<IPublicKeyFingerprintStorageManager>().SingleInstance()
                .OnActivated(c => c.Instance.Load());
            builder.RegisterType<LocalRepositoryContentManager>().As<ILocalRepositoryContentManager>().SingleInstance();
            builder.RegisterType<SecretServerRepositoryContentManager>().As<ISecretServerRepositoryContentManager>()
                .SingleInstance();
            builder.RegisterType<ProtocolHandlerManager>().As<IProtocolHandlerManager>().SingleInstance();
            builder.RegisterType<FavoriteSecretsProvider>().As<IFavoriteSecretsProvider>().SingleInstance();
            builder.RegisterType<SharedSecretsProvider>().As<ISharedSecretsProvider>().SingleInstance();
            builder.RegisterType<OneTimeLaunchOptionsManager>().As<IOneTimeLaunchOptionsManager>().SingleInstance();
            builder.RegisterType<TlsValidationBypassProvider>().As<ITlsValidationBypassProvider>().SingleInstance()
                .OnActivated(c => c.Instance.Load());
            builder.RegisterType<TlsValidatonManager>().As<ITlsValidatonManager>().SingleInstance();
            builder.RegisterType<DomainValidationManager>().As<IDomainValidationManager>().SingleInstance();
            builder.RegisterType<SecretServerUrlApprovalManager>().As<ISecretServerUrlApprovalManager>().SingleInstance()
                .OnActivated(c => c.Instance.Load());
            builder.RegisterType<CopyPasteManager>().As<ICopyPasteManager>().SingleInstance();
            builder.RegisterType<SecretsGridMetadataProvider>().As<ISecretsGridMetadataProvider>().SingleInstance();
            builder.RegisterType<SessionNameProvider>().As<ISessionNameProvider>().SingleInstance();
            builder.RegisterType<SecretGroupManager>().As<ISecretGroupManager>().SingleInstance();
            builder.RegisterType<ScreenshotsClientsManager>().As<IScreenshotsClientsManager>().SingleInstance();

            RegisterNodeViewModels(builder);
            RegisterClassesAsProfiles(builder);
        }

        /// <summary>
        /// These are registered as their own types with no lifetime set, so Autofac's default gives
        /// a fresh instance on every resolution.
        /// </summary>
        private static void RegisterNodeViewModels(ContainerBuilder builder)
        {
            builder.RegisterType<RepositoryViewModel>();
            builder.RegisterType<FolderViewModel>();
            builder.RegisterType<SecretTemplateViewModel>();
        }

        private static void RegisterClassesAsProfiles(ContainerBuilder builder)
        {
            // Picks only non-abstract, top-level public classes whose direct base is Profile. A
            // class deriving from another Profile subclass has that subclass as BaseType and is
            // skipped, and a nested public class fails IsPublic. All matches are exposed as
            // Profile, so resolving IEnumerable<Profile> returns every one.
            builder
                .RegisterAssemblyTypes(Assembly.GetAssembly(typeof(CoreModule)))
                .Where(t => t.BaseType == typeof(Profile) && !t.IsAbstract && t.IsPublic)
                .As<Profile>();

            builder
                .Register(c =>
                {
                    // No lifetime is set on this registration, so each resolution builds a new
                    // configuration. The action runs inside the constructor, while c is still
                    // usable, and adds every scanned profile.
                    var complexMapper = new MapperConfiguration(cfg =>
                    {
                        var profiles = c.Resolve<IEnumerable<Profile>>();

                        foreach (var profile in profiles)
                        {
                            cfg.AddProfile(profile);
                        }
                    });

                    return complexMapper;
                });

            // One mapper shared app-wide, created from the configuration resolved at that moment;
            // the node view models that the profiles construct through the service locator come
            // from the container.
            builder.Register(c =>
                {
                    // The c passed to a registration delegate may only be used during that call. A
                    // lasting IComponentContext is therefore resolved, and its Resolve is handed
                    // to CreateMapper as the factory for the types the mappings construct.
                    var context = c.Resolve<IComponentContext>();
                    return c.Resolve<MapperConfiguration>().CreateMapper(context.Resolve);
                })
                .As<IMapper>().SingleInstance();
        }
    }
}
