namespace Zendedex.ConnectionManager.Core
{
    using MvvmCross;
    using MvvmCross.Base;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;
    using MvvmCross.ViewModels;
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Zendedex.ConnectionManager.Common.Constants;
    using Zendedex.ConnectionManager.Common.Interfaces;
    using Zendedex.ConnectionManager.Common.Models;
    using Zendedex.ConnectionManager.Core.Managers;
    using Zendedex.ConnectionManager.Core.Messages;
    using Zendedex.ConnectionManager.Core.Utils;
    using Zendedex.ConnectionManager.Core.ViewModels;

    public class App : MvxApplication
    {

        public App()
        {

        }

        public override void Initialize()
        {
            // AppStart replaces the default start, so command-line processing runs on every
            // launch.
            RegisterCustomAppStart<AppStart>();
        }
    }
}

namespace A
{
    using System;

    /// <summary>Defines the AssemblyInfo attribute.</summary>
    /// <seealso cref="System.Attribute" />
    internal class AssemblyInfoAttribute : Attribute
    {

        /// <summary>Initializes a new instance of the <see cref="AssemblyInfoAttribute"/> class.</summary>
        /// <param name="str">The STR.</param>
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}

namespace Zendedex.ConnectionManager.Core
{
    using MvvmCross;
    using MvvmCross.Base;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmCross.Plugin.Messenger;
    using MvvmCross.ViewModels;
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Zendedex.ConnectionManager.Common.Constants;
    using Zendedex.ConnectionManager.Common.Interfaces;
    using Zendedex.ConnectionManager.Common.Models;
    using Zendedex.ConnectionManager.Core.Managers;
    using Zendedex.ConnectionManager.Core.Messages;
    using Zendedex.ConnectionManager.Core.Utils;
    using Zendedex.ConnectionManager.Core.ViewModels;

    /// <summary>
    /// Define the <see cref="AppStart" />.
    /// </summary>
    public class AppStart : MvxAppStart
    {

        /// <summary>
        /// Define the _appNeedToExit.
        /// </summary>
        private bool _appNeedToExit;

        /// <summary>
        /// Define the _messengerHub.
        /// </summary>
        private readonly IMvxMessenger _messengerHub;

        /// <summary>Initializes a new instance of the <see cref="AppStart" /> class.</summary>
        /// <param name="application">The application.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="messenger">The messenger.</param>
        public AppStart(IMvxApplication application, IMvxNavigationService navigationService, IMvxMessenger messenger) : base(
                application, navigationService)
        {
            _messengerHub = messenger;
            // This replaces the process-wide protocol set, so it applies to every later
            // ServicePointManager connection in the process, not only to this class.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }

        /// <summary>Applications the startup.</summary>
        /// <param name="hint">The hint.</param>
        /// <returns>A Task.</returns>
        protected override async Task<object> ApplicationStartup(object hint = null)
        {
            // Arguments are applied before the watchdog and the base startup run, so settings such
            // as AppDataFolder and ApplicationMode are already changed when later code reads them.
            ProcessCommandLineArguments(hint as string[]);
            var watchDogManager = Mvx.IoCProvider.Resolve<IWatchDogManager>();
            await watchDogManager.Start();
            return await base.ApplicationStartup(hint);
        }

        /// <summary>Navigates the to first view model.</summary>
        /// <param name="hint">The hint.</param>
        /// <returns>A Task.</returns>
        protected override async Task NavigateToFirstViewModel(object hint = null)
        {
            await NavigationService.Navigate<MainViewModel>();
            // The exit message is published only after the main view model is shown, so
            // subscribers created during that navigation receive it.
            if (_appNeedToExit)
            {
                _messengerHub.Publish(new AppExitInSilentModeMessage(this));
            }
            else if (!Mvx.IoCProvider.Resolve<IAppSettings>().IsAppInLockedMode)
            {
                // The data folder's storage is loaded at start; it releases the main views
                // (LocalStorageLoadedMessage) once the configuration is unlocked. A locked start
                // (--locked) stays locked: the storage opens when the menu's unlock runs.
                await Mvx.IoCProvider.Resolve<IConfigurationManager>().SetInitialConfiguration(true);
            }
        }

        /// <summary>Processes the command line arguments.</summary>
        /// <param name="args">The args.</param>
        private void ProcessCommandLineArguments(string[] args)
        {
            // A null args array is passed through as is when the hint is not a string[].
            var commandLineArguments = new CommandLineArguments(args);

            var appSettings = Mvx.IoCProvider.Resolve<IAppSettings>();
            var optionsManager = Mvx.IoCProvider.Resolve<IOneTimeLaunchOptionsManager>();

            if (commandLineArguments.IsAppInLockedMode)
            {
                // Locked mode only switches to silent mode. By itself it does not request an exit.
                appSettings.ApplicationMode = ApplicationMode.Silent;
            }

            if (!string.IsNullOrEmpty(commandLineArguments.ChangeLocalStoragePath))
            {
                // A non-empty storage path also sets IsAppium. The folder is changed before any
                // one-time files below are written.
                appSettings.IsAppium = true;
                appSettings.AppDataFolder = commandLineArguments.ChangeLocalStoragePath;
            }

            if (!string.IsNullOrEmpty(commandLineArguments.SecretServerUrl))
            {
                // The name may be null. When no auth type is given, Integrated is used.
                var secretServerRepository = new SecretServerRepository
                {
                    Name = commandLineArguments.SecretServerName,
                    Url = commandLineArguments.SecretServerUrl,
                    AuthType = commandLineArguments.SecretServerAuthType ?? SecretServerAuthType.Integrated
                };

                optionsManager.CreateNewRepositoryFile(secretServerRepository);
                // Each one-time option sets the exit flag independently. Several options in one
                // launch are all written, and the app still exits once.
                _appNeedToExit = true;
            }

            if (commandLineArguments.DisableLocalVault)
            {
                optionsManager.CreateDisableLocalVaultFile();
                _appNeedToExit = true;
            }

            if (!string.IsNullOrEmpty(commandLineArguments.Logo))
            {
                optionsManager.CreateLogoFile(commandLineArguments.Logo);
                _appNeedToExit = true;
            }

            if (!string.IsNullOrEmpty(commandLineArguments.LogoCollapsed))
            {
                optionsManager.CreateLogoCollapsedFile(commandLineArguments.LogoCollapsed);
                _appNeedToExit = true;
            }
        }
    }
}

namespace A
{
    using System;
    using System.Reflection;

    /// <summary>Defines the <see cref="EmbeddedAssemblyResolver" />.</summary>
    internal class EmbeddedAssemblyResolver
    {

        /// <summary>Defines the embedded assembly.</summary>
        private static readonly Assembly _embeddedAssembly;

        /// <summary>Initializes static members of the <see cref="EmbeddedAssemblyResolver"/> class.</summary>
        static EmbeddedAssemblyResolver()
        {
            // Both handlers are attached before the Assembly.Load below, because that load asks
            // for a name that only OnAssemblyResolve can satisfy. If the handlers are attached
            // afterwards, the load fails and the type initializer throws.
            AppDomain.CurrentDomain.ResourceResolve +=
                    new ResolveEventHandler(OnResourceResolve);
            AppDomain.CurrentDomain.AssemblyResolve +=
                    new ResolveEventHandler(OnAssemblyResolve);

            var currentAssembly = Assembly.GetExecutingAssembly();
            var assemblyName = GetEmbeddedResourceName(currentAssembly);

            // The requested name is the resource name, for example
            // "Zendedex.ConnectionManager.Core&". It matches the StartsWith test in
            // OnAssemblyResolve, so this call is answered from the embedded stream.
            _embeddedAssembly = Assembly.Load(assemblyName);
        }

        /// <summary>Triggers the static initialization.</summary>
        internal static void Initialize()
        {

        }

        /// <summary>Resolves the embedded assembly.</summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="args">The args<see cref="ResolveEventArgs"/>.</param>
        /// <returns>The <see cref="Assembly"/>.</returns>
        private static Assembly OnAssemblyResolve(object sender,
            ResolveEventArgs args)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            var embededFile = GetEmbeddedResourceName(executingAssembly);

            // This is a prefix match on the requested name. A request for
            // "Zendedex.ConnectionManager.Core&" matches, while the plain assembly name without
            // the trailing '&' never does.
            if (args.Name.StartsWith(embededFile))
            {
                var fileNameStream = executingAssembly.GetManifestResourceStream(embededFile);
                var assemblyData = cbd2b37d81119e102a483a191d402128d.c785e468cc5a323d5ec59cbacfcd5b61c(97L, fileNameStream);

                return Assembly.Load(assemblyData);
            }

            return null;
        }

        /// <summary>Gets the embedded resource name for the assembly.</summary>
        /// <param name="assembly">The assembly<see cref="Assembly"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        private static string GetEmbeddedResourceName(Assembly assembly)
        {
            var assemblyName = assembly.FullName;
            var index = assemblyName.IndexOf(',');
            if (index >= 0)
            {
                assemblyName = assemblyName.Substring(0, index);
            }

            return $"{assemblyName}&";
        }

        /// <summary>Resolves resources from the embedded assembly.</summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="args">The args<see cref="ResolveEventArgs"/>.</param>
        /// <returns>The <see cref="Assembly"/>.</returns>
        private static Assembly OnResourceResolve(object sender,
            ResolveEventArgs args)
        {
            // This stays null until the static constructor has finished loading. Resource requests
            // that arrive earlier get null, which means they go unresolved.
            if (_embeddedAssembly != null)
            {
                foreach (var source in _embeddedAssembly.GetManifestResourceNames())
                    if (source == args.Name)
                    {
                        return _embeddedAssembly;
                    }

                // A null return tells the runtime that this handler does not own the resource.
                return null;
            }

            return _embeddedAssembly;
        }
    }
}
