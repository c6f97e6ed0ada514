/*
 * Registers the localization facade as the single ILocalization instance in the container, so
 * every consumer shares one object.
 */
using Autofac;

namespace Zendedex.ConnectionManager.Core.Config
{
    public class LocalizationModule : Module
    {
        public LocalizationModule()
        { }

        protected override void Load(ContainerBuilder builder)
        {
            builder
                .RegisterType<Localization.LocalizationFacade>()
                .As<Localization.ILocalization>()
                .SingleInstance();
        }
    }
}
