/*
 * Assembly-scanned Autofac module that registers the settings view model and the mapping profile
 * as singletons.
 */
using Autofac;
using Mappings;
using Zendedex.ConnectionManager.SecretServer.ViewModels;

namespace Zendedex.ConnectionManager.SecretServer.DependencyInjection
{
    public class CoreModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        { 
            // A single shared instance lets all consumers see the same name and port.
            builder.RegisterType<SettingsViewModel>().SingleInstance();

            // Resolvable through the interfaces Profile implements, not by its own class.
            builder.RegisterType<LaunchedSecretRecordConverter>().AsImplementedInterfaces().SingleInstance();
        }
    }
}
