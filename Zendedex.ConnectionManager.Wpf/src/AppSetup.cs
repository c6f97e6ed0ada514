/*
 * Configures MvvmCross startup for Core.App on WPF. It supplies a custom view presenter and builds
 * an Autofac container holding the app's services, modules and view models, wrapped as the
 * MvvmCross IoC provider. In the last initialization step it sets global Json.NET defaults and
 * registers a text provider loaded for the current UI culture. Those late registrations go through
 * Mvx.IoCProvider, so they depend on the provider from CreateIocProvider already being in place.
 * Logging is routed to log4net.
 */
using Autofac;
using Autofac.Extras.MvvmCross;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Localization;
using MvvmCross.Logging;
using MvvmCross.Platforms.Wpf.Core;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Controls;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core;
using Zendedex.ConnectionManager.Core.Config;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Resources;
using Zendedex.ConnectionManager.Wpf.Utills;
using Zendedex.ConnectionManager.Wpf.Video;

namespace Zendedex.ConnectionManager.Wpf
{
    public class AppSetup : MvxWpfSetup<Core.App>
    {
        /// <summary>
        /// The assembly holding App, scanned below for view model types.
        /// </summary>
        private static readonly Assembly AppAssembly = typeof(App).Assembly;

        protected override IMvxWpfViewPresenter CreateViewPresenter(ContentControl root)
        {
            return new AppPresenter(root);
        }

        /// <summary>
        /// Most services are SingleInstance, so one shared object serves the whole container. The
        /// video provider and launched-process manager use narrower lifetimes.
        /// </summary>
        protected override IMvxIoCProvider CreateIocProvider()
        {
            var builder = new ContainerBuilder();

            builder.RegisterType<AppSettings>()
                .As<IAppSettings>()
                .SingleInstance();

            builder.RegisterType<AppWaitStateManager>()
                .As<IAppWaitStateManager>()
                .SingleInstance();

            builder.RegisterType<ProcessManager>()
                .As<IProcessManager>()
                .SingleInstance();

            // One instance per lifetime scope rather than per container.
            builder.RegisterType<VideoSegmentProvider>()
                .As<IVideoSegmentProvider>()
                .InstancePerLifetimeScope();

            // A new instance on every resolve, so each consumer gets its own manager.
            builder.RegisterType<LaunchedProcessManager>()
                .As<ILaunchedProcessManager>()
                .InstancePerDependency();

            builder.RegisterType<LaunchedProcessScreenshotProvider>()
                .As<ILaunchedProcessScreenshotProvider>()
                .SingleInstance();
            
            builder.RegisterType<WatchDogManager>()
                .As<IWatchDogManager>()
                .SingleInstance();

            builder.RegisterType<WinDecryptPassword>()
                .As<IWinDecryptPassword>()
                .SingleInstance();

            builder.RegisterType<WinRdpDecryptPassword>()
                .As<IWinRdpDecryptPassword>()
                .SingleInstance();
            
            builder.RegisterType<Wpf.Managers.ProtocolHandlerManager>()
                .As<Wpf.Managers.IProtocolHandlerManager>()
                .SingleInstance();

            builder.RegisterType<DragWindowManager>()
                .As<IDragWindowManager>()
                .SingleInstance();

            builder.RegisterType<EncryptionAlgorythm>()
                .As<IEncryptionAlgorythm>()
                .SingleInstance();

            builder.RegisterType<LayoutManager>()
                .As<ILayoutManager>()
                .SingleInstance();

            builder.RegisterType<BrowserManager>()
                .As<IBrowserManager>()
                .SingleInstance();

            builder.RegisterType<ColumnDefinitionManager>()
                .As<IColumnDefinitionManager>()
                .SingleInstance();
            
            // Modules add their own registrations. Autofac uses the last registration of a service
            // as its default, so registrations after these lines take precedence over any the
            // modules make for the same service.
            builder.RegisterModule(new LocalizationModule());
            builder.RegisterModule(new ValidationModule());
            builder.RegisterModule(new CoreModule());

            // Every type in AppAssembly assignable to MvxViewModel is registered as itself and as
            // both IMvxViewModel and MvxViewModel. No lifetime is given, so each resolve creates a
            // fresh view model.
            builder.RegisterAssemblyTypes(AppAssembly)
                .AssignableTo<MvxViewModel>()
                .AsSelf()
                .As<IMvxViewModel, MvxViewModel>();

            // Registered after the modules, so this loader is the IMvxResourceLoader default even
            // if a module also registers one.
            builder.RegisterType<NativeResourceLoader>()
                 .As<IMvxResourceLoader>()
                 .SingleInstance();

            // Build fixes the registrations; the wrapper lets MvvmCross resolve from the Autofac
            // container.
            return new AutofacMvxIocProvider(builder.Build());
        }

        protected override void InitializeLastChance()
        {
            // The base work runs first, so the IoC provider is available for the registrations
            // below.
            base.InitializeLastChance();
            // This factory applies to every JsonConvert call made without explicit settings. Enums
            // go through MvxEnumJsonConverter and dates are written in ISO 8601.
            // TypeNameHandling.All writes type metadata for every object, so deserialization
            // rebuilds the concrete types.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new MvxEnumJsonConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.All
            };

            var builder = new TextProviderBuilder();
            // Resources are loaded once, by culture name such as "en-US", at startup.
            builder.LoadResources(CultureInfo.CurrentUICulture.Name);

            // The cast registers the builder under IMvxTextProviderBuilder rather than its
            // concrete type. Its TextProvider is registered separately so consumers can resolve
            // either one.
            Mvx.IoCProvider.RegisterSingleton((IMvxTextProviderBuilder)builder);
            Mvx.IoCProvider.RegisterSingleton(builder.TextProvider);
        }

        public override MvxLogProviderType GetDefaultLogProviderType()
        {
            return MvxLogProviderType.Log4Net;
        }
    }
}
