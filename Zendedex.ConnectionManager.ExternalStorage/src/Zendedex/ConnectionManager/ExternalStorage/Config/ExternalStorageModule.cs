/*
 * Registers this assembly's external storage services with Autofac. Storages, text record readers
 * and CSV reports are registered by their closed generic types and their interfaces. The storage
 * and property mapping providers are single instances, and an AutoMapper mapper is built from
 * every Profile in the assembly.
 */
using Autofac;
using AutoMapper;
using System.Reflection;
using App.Import;

namespace Zendedex.ConnectionManager.ExternalStorage.Config
{
    public sealed class ExternalStorageModule : Autofac.Module
    {
        public ExternalStorageModule()
        {
        }

        protected override void Load(ContainerBuilder builder)
        {
            Automapping(builder);

            var service = Assembly.GetExecutingAssembly();

            builder.RegisterAssemblyTypes(service)
                .AsClosedTypesOf(typeof(IExternalStorage<>))
                .AsImplementedInterfaces();

            builder.RegisterAssemblyTypes(service)
                .AsClosedTypesOf(typeof(ITextRecordReader<>))
                .AsImplementedInterfaces();

            builder.RegisterAssemblyTypes(service)
                .AsClosedTypesOf(typeof(CsvReportBase<>))
                .AsImplementedInterfaces();


            builder.RegisterType<ExternalStorageProvider>()
                .As<IExternalStorageProvider>().SingleInstance();

            builder.RegisterType<PropertyMappingProvider>()
                .As<IPropertyMappingProvider>().SingleInstance();
        }

        static void Automapping(ContainerBuilder builder)
        {
            // Only types whose direct base is Profile are picked up; a profile deriving from
            // another profile class is skipped.
            builder.RegisterAssemblyTypes(Assembly.GetAssembly(typeof(ExternalStorageModule)))
                .Where(t => t.BaseType == typeof(Profile) && !t.IsAbstract).As<Profile>();

            // MapperConfiguration has no SingleInstance, but the IMapper below is a singleton, so
            // the mapper resolves the configuration once, on first use.
            builder
                .Register(context => new MapperConfiguration(cfg =>
                {
                    foreach (var profile in context.Resolve<System.Collections.Generic.IEnumerable<Profile>>())
                        cfg.AddProfile(profile);
                }));

            builder.Register(c => c.Resolve<MapperConfiguration>().CreateMapper()).As<IMapper>().SingleInstance();
        }
    }
}
