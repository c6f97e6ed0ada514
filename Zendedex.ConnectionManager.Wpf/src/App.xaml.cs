/*
 * Starts the WPF client as a single instance per Windows user, then configures logging, theme,
 * logos and the update check before showing the main window. OnStartup drives everything: it takes
 * a per-user named mutex, runs MvvmCross setup through the base call, and exits early for some
 * command-line options. It then follows the Windows light/dark setting through a WMI registry
 * watcher and logs processor and disk details. The splash window is shared by OnStartup and the
 * update dialog hook. Unhandled WinForms and dispatcher exceptions go to the
 * IErrorProcessingManager singleton, and failures there are logged as fatal.
 */
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using log4net.Config;
using Zendedex.ConnectionManager.Wpf.Utills;
using Microsoft.Win32;
using MvvmCross.Core;
using MvvmCross.Logging;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Wpf.Views.Dialogs;

namespace Zendedex.ConnectionManager.Wpf
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : MvxApplication
    {
        /// <summary>
        /// Holds the single-instance mutex, so the handle stays open for as long as the app runs.
        /// </summary>
        private Mutex myMutex;
        /// <summary>
        /// Raw command-line arguments, stored by OnStartup before base startup so that
        /// GetAppStartHint can hand them to MvvmCross.
        /// </summary>
        private string[] arguments;

        const string RegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        const string RegistryValueName = "AppsUseLightTheme";

        private Window splash = new SplashWindow();

        public App()
        {
            // Routes exceptions from WinForms message loops, which the WPF dispatcher handler does
            // not see, to Application_ThreadException.
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
        }


        void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                // Exceptions whose Source equals the namespace of ProcessManager are skipped. The
                // returned task is not awaited, so this handler does not wait for processing to
                // finish.
                if (e.Exception.Source != typeof(Managers.ProcessManager).Namespace)
                {
                    var task = MvvmCross.Mvx.IoCProvider.GetSingleton<IErrorProcessingManager>().ProcessUnhandledException(e.Exception);
                }
            }
            catch (Exception ex)
            {
                MvvmCross.Mvx.IoCProvider.GetSingleton<IMvxLogProvider>().GetLogFor<App>().Fatal($"Fatal error occurred {ex}");
            }
        }

        protected override void RegisterSetup()
        {
            this.RegisterSetupType<AppSetup>();
        }

        protected override object GetAppStartHint(object hint = null)
        {
            return arguments;
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            arguments = e.Args;

            bool onlyInstance;

            // The mutex name ends with the current user's SID, so one instance runs per user.
            // onlyInstance is false when another process has already created the same name.
            myMutex = new Mutex(true, "Zendedex Connection Manager_" + WindowsIdentity.GetCurrent().User.Value, out onlyInstance);

            if (!onlyInstance)
            {
                myMutex.Close();
                Shutdown();
                return;
            }

            XmlConfigurator.Configure(); //logging setup
            Log4netUtils.UpdateLogFileLocation();

            var args = new CommandLineArguments(arguments);
            try
            {
                MainWindow = new MainWindow();
                // MvvmCross setup runs inside base.OnStartup, so any failure while building the
                // main window or running setup closes the app.
                base.OnStartup(e);
            }
            catch
            {
                Shutdown();
                return;
            }

            // With any of these one-time options the app closes after setup has run, without
            // showing a window.
            if (args.DisableLocalVault || !string.IsNullOrEmpty(args.SecretServerUrl) 
			        || !string.IsNullOrEmpty(args.Logo)|| !string.IsNullOrEmpty(args.LogoCollapsed))
            {
                Shutdown();
                return;
            }
            
            WatchTheme();
            ApplySharedSettings();
            LogEnvironmentConditions();

            // Locked mode skips the splash screen and the update check.
            if (args.IsAppInLockedMode)
            {
                MainWindow.Show();
                return;
            }
           
            splash.Show();
            // The splash screen always stays visible for a fixed five seconds before the update
            // setting is read.
            await Task.Delay(5000);
            var updateOnStartup = Wpf.Properties.Settings.Default.UpdateOnStartup;
            var performUpdate = true;
            // Updates are checked by default. Only a setting that parses as a boolean, for example
            // "False", turns the check off. A null or unparsable value leaves performUpdate true.
            if (updateOnStartup != null)
            {
                if (bool.TryParse(updateOnStartup.ToString(), out var updateOnStartupAsBool))
                {
                    performUpdate = updateOnStartupAsBool;
                }
            }

            if (performUpdate)
            {
                var au = new AppUpdate(MvvmCross.Mvx.IoCProvider.GetSingleton<IMvxLogProvider>());
                au.OnBeforeUpdateDialog += AppUpdate_OnBeforeUpdateDialog;
                // A true result from CheckUpdate closes the app instead of showing the main
                // window.
                performUpdate = await au.CheckUpdate();
            }

            splash.Close();
            if (!performUpdate)
            {
                MainWindow.Show();
            }
            else
            {
                Shutdown();
            }

        }

        /// <summary>
        /// Writes the assembly version and selected WMI processor and disk properties to the log.
        /// There is one block per processor or drive that WMI returns.
        /// </summary>
        private void LogEnvironmentConditions()
        {

            var log = MvvmCross.Mvx.IoCProvider.GetSingleton<IMvxLogProvider>().GetLogFor<App>();

            //Connection Manager Version
            log.Info("Connection Manager Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());

            ///////////////
            // Processor //
            ///////////////
            var searcherProcessor = new ManagementObjectSearcher("select * from Win32_Processor");
            foreach (ManagementObject obj in searcherProcessor.Get())
            {
                MngObjectPropertyInfo(log, obj, "Name");
                MngObjectPropertyInfo(log, obj, "Caption");
                MngObjectPropertyInfo(log, obj, "AddressWidth");
                MngObjectPropertyInfo(log, obj, "DataWidth");
                MngObjectPropertyInfo(log, obj, "CurrentClockSpeed");
                MngObjectPropertyInfo(log, obj, "MaxClockSpeed");
                MngObjectPropertyInfo(log, obj, "NumberOfCores");
                MngObjectPropertyInfo(log, obj, "SocketDesignation");
                MngObjectPropertyInfo(log, obj, "L2CacheSize");
                MngObjectPropertyInfo(log, obj, "L2CacheSpeed");
                MngObjectPropertyInfo(log, obj, "L3CacheSize");
                MngObjectPropertyInfo(log, obj, "L3CacheSpeed");
                MngObjectPropertyInfo(log, obj, "SecondLevelAddressTranslationExtensions");
            }

            //////////
            // Disk //
            //////////
            var searcherDisk = new ManagementObjectSearcher("Select * from Win32_DiskDrive");
            foreach (ManagementObject obj in searcherDisk.Get())
            {
                MngObjectPropertyInfo(log, obj, "Caption", "Caption: {0}");
                MngObjectPropertyInfo(log, obj, "Model", "Model: {0}");
                // The {0:0} format prints the numeric value with no decimal places.
                MngObjectPropertyInfo(log, obj, "MinMediaSize", "MinMediaSize: {0:0}");
                MngObjectPropertyInfo(log, obj, "MaxMediaSize", "MaxMediaSize: {0:0}");
                MngObjectPropertyInfo(log, obj, "Partitions", "Partitions: {0}");
                MngObjectPropertyInfo(log, obj, "Size", "Size: {0:0}");
                MngObjectPropertyInfo(log, obj, "Size", "Size: {0:0}");
                MngObjectPropertyInfo(log, obj, "Size", "Size: {0:0}");
            }
        }

        private void MngObjectPropertyInfo(IMvxLog log, ManagementObject obj, string propertyName)
        {
            MngObjectPropertyInfo(log, obj, propertyName, null);
        }

        /// <summary>
        /// When no format is given, it defaults to "Name: {0}". For example, NumberOfCores with a
        /// value of 8 logs "NumberOfCores: 8". A ManagementException for a property that WMI cannot
        /// supply is swallowed, so the other properties are still logged.
        /// </summary>
        private void MngObjectPropertyInfo(IMvxLog log, ManagementObject obj, string propertyName, string format)
        {
            try
            {
                format = string.IsNullOrEmpty(format) ? $"{propertyName}: {{0}}" : format;
                log.Info(string.Format(format, obj[propertyName]));
            }
            catch(ManagementException)
            {
                //do nothing as this is an expected error being thrown from the WMI
            }
        }

        enum WindowsTheme
        {
            Light,
            Dark
        }

        /// <summary>
        /// Applies the current theme at once, then subscribes to changes of AppsUseLightTheme for
        /// this user.
        /// </summary>
        public void WatchTheme()
        {
            var windowsTheme = GetWindowsTheme();
            ApplyTheme(windowsTheme);

            var windowsIdentity = WindowsIdentity.GetCurrent();
            // The query uses HKEY_USERS plus the user's SID because WMI registry events do not
            // cover HKEY_CURRENT_USER. Backslashes are doubled because WQL string literals escape
            // them.
            string wqlEventQuery = string.Format(CultureInfo.InvariantCulture,
                @"SELECT * FROM RegistryValueChangeEvent WHERE Hive = 'HKEY_USERS' " + @"AND KeyPath = '{0}\{1}' " +
                @"AND ValueName = '{2}'", windowsIdentity.User.Value, RegistryKeyPath.Replace(@"\", @"\\"), RegistryValueName);

            // If the watcher cannot be created or started, the theme stays as applied at startup.
            try
            {
                var watcher = new ManagementEventWatcher(wqlEventQuery);
                watcher.EventArrived += (sender, args) =>
                {
                    var newWindowsTheme = GetWindowsTheme();
                    // EventArrived fires on a WMI thread, so the resource change is posted to the
                    // UI dispatcher.
                    Dispatcher.BeginInvoke(new Action(() => ApplyTheme(newWindowsTheme)));
                };
                watcher.Start();
            }
            catch (Exception)
            {

            }

           var initWheme = GetWindowsTheme();
        }

        /// <summary>
        /// Clearing MergedDictionaries removes every merged dictionary, so only the chosen theme
        /// file remains merged after the switch.
        /// </summary>
        private void ApplyTheme(WindowsTheme newWindowsTheme)
        {
            if (newWindowsTheme == WindowsTheme.Dark)
            {
                Current.Resources.MergedDictionaries.Clear();
                Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("..\\Resources\\Theme.Dark.xaml", UriKind.Relative) });
            }
            else
            {
                Current.Resources.MergedDictionaries.Clear();
                Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("..\\Resources\\Theme.xaml", UriKind.Relative) });
            }
        }

        private static WindowsTheme GetWindowsTheme()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
            {
                object registryValueObject = key?.GetValue(RegistryValueName);
                // A missing key or value counts as Light. Otherwise a value above 0 means Light
                // and 0 means Dark, and the value is read as a DWORD cast to int.
                return registryValueObject == null ? WindowsTheme.Light : (int)registryValueObject > 0 ? WindowsTheme.Light : WindowsTheme.Dark;
            }
        }

        /// <summary>
        /// Hides rather than closes the splash screen so the update dialog is not covered.
        /// OnStartup still closes it afterwards.
        /// </summary>
        private void AppUpdate_OnBeforeUpdateDialog(object sender, EventArgs e)
        {
            splash.Hide();
        }


        private void MvxApplication_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                var task = MvvmCross.Mvx.IoCProvider.GetSingleton<IErrorProcessingManager>().ProcessUnhandledException(e.Exception);
            }
            catch (Exception ex)
            {
                MvvmCross.Mvx.IoCProvider.GetSingleton<IMvxLogProvider>().GetLogFor<App>().Fatal($"Fatal error occurred {ex}");
            }
            finally
            {
                // Set in finally so the exception counts as handled even if reporting it fails,
                // and the dispatcher does not end the app.
                e.Handled = true;
            }

        }

        private void ApplySharedSettings()
        {
            // Where the --logo and --logocollapsed start options put the images (OneTimeLaunchOptionsManager).
            var sharedSettingsFolder =
                Path.Combine(MvvmCross.Mvx.IoCProvider.GetSingleton<IAppSettings>().AppSharedDataFolder, "Assets");
            // logo.png sets both AppLogo and CollapsedLogo. A logo_collapsed.png then overrides
            // only CollapsedLogo, so with just logo.png present both resources show the same
            // image.
            var sharedAppLogoPath = Path.Combine(sharedSettingsFolder, "logo.png");
            try
            {
                if (File.Exists(sharedAppLogoPath))
                {
                    var logoImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(sharedAppLogoPath, UriKind.Absolute));
                    Resources["AppLogo"] = logoImage;
                    Resources["CollapsedLogo"] = Resources["AppLogo"];
                }

                var sharedAppCollapsedLogo = Path.Combine(sharedSettingsFolder, "logo_collapsed.png");
                if (File.Exists(sharedAppCollapsedLogo))
                {
                    var logoImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(sharedAppCollapsedLogo, UriKind.Absolute));
                    Resources["CollapsedLogo"] = logoImage;
                }
            }
            catch
            {
                //logo will not get loaded
            }
        }
    }
}
