/*
 * Registers the Secret Server services with Autofac and builds one AutoMapper mapper from every
 * directly derived, concrete Profile in the assembly. Lifetimes differ by role: REST client, data
 * adapter, retrying connection and sync service are new per dependency; the connection manager,
 * session manager and adapter cache are shared singletons; session state, SOAP client, recorder
 * and expiry timer are one per lifetime scope, so a child scope holds exactly one of each.
 */
using System.Linq;
using Autofac;
using AutoMapper;
using Mappings;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;

namespace Zendedex.ConnectionManager.SecretServer.Config
{
    public sealed class SecretServerModule : Module
    {
        public SecretServerModule()
        {
        }
        protected override void Load(ContainerBuilder builder)
        {
            LoadMappingProfiles(builder);

            builder.RegisterType<SecretServerClient>().As<ISecretServerRestApi>().InstancePerDependency();
            builder.RegisterType<SecretServerDataAdapter>().As<ISecretServerDataProvider>().InstancePerDependency();
            builder.RegisterType<SecretRepositoryAccessor>().As<IRetryingSecretServerConnection>().InstancePerDependency();
            builder.RegisterType<SecretServerSyncService>().As<ISecretServerRepositoryAdapter>().InstancePerDependency();
            // Single instance: every resolver of ISecretServerConnectionManager receives the same
            // object.
            builder.RegisterType<SecretServerConnectionManager>().As<ISecretServerConnectionManager>().SingleInstance();
            builder.RegisterType<SecretSessionManager>().As<ISecretSessionManager>().SingleInstance();
            builder.RegisterType<RepositoryCache>().As<ISecretServerAdapterFactory>().SingleInstance();
            builder.RegisterType<SecretSessionState>().As<ILaunchedSecretSession>().InstancePerLifetimeScope();
            builder.RegisterType<SecretServerSoapClient>().As<ISecretSoapClient>().InstancePerLifetimeScope();
            builder.RegisterType<SessionRecorder>().As<ISecretScreenshotAdapter>().InstancePerLifetimeScope();
            builder.RegisterType<ElapsedTimer>().As<ISecretExpiryTracker>().InstancePerLifetimeScope();
            // Registered by name, so callers resolve this adapter with the repository type's name
            // as the key, and unnamed, so the enumeration of all adapters holds it.
            builder.RegisterType<SecretServerRepositoryAdapter>().Named<ISecretRepositoryAdapter>(SecretRepositoryType.SecretServer.ToString()).As<ISecretRepositoryAdapter>();
        }
        private static void LoadMappingProfiles(ContainerBuilder builder)
        {
            // Matches only types whose direct base type is Profile; a class deriving from another
            // Profile subclass is not picked up.
            builder.RegisterAssemblyTypes(typeof(SecretServerModule).Assembly)
                .Where(t => t.BaseType == typeof(Profile) && !t.IsAbstract)
                .As<Profile>();
            // Left with the default per-dependency lifetime, so each resolution builds a new
            // configuration; the singleton IMapper below resolves it once.
            builder.Register(
                    c =>
                    {
                        IComponentContext context = c;
                        return new MapperConfiguration(cfg =>
                        {
                            // This callback runs inside the MapperConfiguration constructor, while
                            // the resolving context is still active.
                            foreach (Profile profile in context.Resolve<System.Collections.Generic.IEnumerable<Profile>>())
                            {
                                cfg.AddProfile(profile);
                            }
                        });
                    });

            // Single instance, so the configuration and mapper are built once, on the first
            // IMapper resolution.
            builder.Register(c => c.Resolve<MapperConfiguration>().CreateMapper())
                .As<IMapper>().SingleInstance();

        }

    }
}
