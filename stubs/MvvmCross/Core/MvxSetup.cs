// Stand-in for MvvmCross 6.4 (not served by any registry): the setup that builds the framework before the app
// starts: the IoC provider, the log provider, the view model loader, the messenger, the navigation, the app
// (its Initialize), the views container and the view presenter (platform), then the last chance.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Logging.LogProviders;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        private static Func<MvxSetup> _setupCreator;
        private static MvxSetup _instance;
        private bool _initialized;

        protected static IEnumerable<Assembly> ViewAssemblies { get; private set; } = new Assembly[0];

        public static void RegisterSetupType<TMvxSetup>(params Assembly[] assemblies)
            where TMvxSetup : MvxSetup, new()
        {
            ViewAssemblies = assemblies ?? new Assembly[0];
            _setupCreator = () => new TMvxSetup();
            _instance = null;
        }

        /// <summary>The setup of the registered type, made once.</summary>
        public static MvxSetup Instance()
        {
            if (_instance != null)
                return _instance;
            if (_setupCreator == null)
                throw new InvalidOperationException("No setup registered: call RegisterSetupType<TMvxSetup>() first");
            return _instance = _setupCreator();
        }

        public bool IsInitialized => _initialized;

        /// <summary>Runs the setup the first time it is asked for; later calls do nothing.</summary>
        public virtual void EnsureInitialized()
        {
            if (_initialized)
                return;
            InitializePrimary();
            InitializeSecondary();
            _initialized = true;
        }

        public virtual void InitializePrimary()
        {
            var iocProvider = CreateIocProvider();
            Mvx.IoCProvider = iocProvider;
            InitializeLoggingServices(iocProvider);
            InitializePlatformServices(iocProvider);
        }

        public virtual void InitializeSecondary()
        {
            var iocProvider = Mvx.IoCProvider;
            var viewModelLoader = new MvxViewModelLoader();
            iocProvider.RegisterSingleton<IMvxViewModelLoader>(viewModelLoader);
            iocProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            iocProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(viewModelLoader));

            var app = CreateApp();
            iocProvider.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();

            InitializeViewsContainer(iocProvider, app);
            InitializeViewDispatcher(iocProvider);
            InitializeLastChance();
        }

        // The provider is set into Mvx.IoCProvider by the setup; an app without its own provider must
        // have one set before (there is no built-in container here).
        protected virtual IMvxIoCProvider CreateIocProvider()
        {
            return Mvx.IoCProvider ?? throw new InvalidOperationException("No IoC provider: override CreateIocProvider");
        }

        public virtual MvxLogProviderType GetDefaultLogProviderType()
        {
            return MvxLogProviderType.Log4Net;
        }

        protected virtual IMvxLogProvider CreateLogProvider()
        {
            switch (GetDefaultLogProviderType())
            {
                case MvxLogProviderType.Log4Net:
                    return new Log4NetLogProvider();
                default:
                    // Only log4net is served here; other kinds log through it as well.
                    return new Log4NetLogProvider();
            }
        }

        protected virtual void InitializeLoggingServices(IMvxIoCProvider iocProvider)
        {
            var logProvider = CreateLogProvider();
            iocProvider.RegisterSingleton<IMvxLogProvider>(logProvider);
            MvxLog.Instance = logProvider.GetLogFor("mvx");
        }

        protected virtual void InitializePlatformServices(IMvxIoCProvider iocProvider)
        {
        }

        protected abstract IMvxApplication CreateApp();

        protected virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            return new[] { GetType().Assembly }.Concat(ViewAssemblies).Distinct();
        }

        protected virtual IEnumerable<Assembly> GetViewModelAssemblies(IMvxApplication app)
        {
            return new[] { app.GetType().Assembly };
        }

        protected virtual MvxViewsContainer CreateViewsContainer()
        {
            return new MvxViewsContainer();
        }

        protected virtual void InitializeViewsContainer(IMvxIoCProvider iocProvider, IMvxApplication app)
        {
            var container = CreateViewsContainer();
            container.AddByNamingConvention(GetViewAssemblies(), GetViewModelAssemblies(app).Concat(GetViewAssemblies()).Distinct());
            iocProvider.RegisterSingleton<IMvxViewsContainer>(container);
            RegisterViewsContainer(iocProvider, container);
        }

        /// <summary>Lets a platform register its view loader, which is the views container.</summary>
        protected virtual void RegisterViewsContainer(IMvxIoCProvider iocProvider, MvxViewsContainer container)
        {
        }

        protected virtual void InitializeViewDispatcher(IMvxIoCProvider iocProvider)
        {
        }

        protected virtual void InitializeLastChance()
        {
        }
    }

    public static class MvxSetupExtensions
    {
        public static void RegisterSetupType<TMvxSetup>(this object platformApplication, params Assembly[] assemblies)
            where TMvxSetup : MvxSetup, new()
        {
            MvxSetup.RegisterSetupType<TMvxSetup>(new[] { platformApplication.GetType().Assembly }.Concat(assemblies ?? new Assembly[0]).ToArray());
        }
    }
}
