// Stand-in for MvvmCross 6.4's WPF application (MvvmCross.Platforms.Wpf, not served by any registry). Its
// constructor registers the setup; when the main window is initialized the setup runs (with the main window as
// the presenter's root) and the registered app start is started with the hint GetAppStartHint gives.
using System.Windows;
using MvvmCross.Core;
using MvvmCross.Platforms.Wpf.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Wpf.Views
{
    public abstract class MvxApplication : Application
    {
        public MvxApplication()
        {
            RegisterSetup();
        }

        public virtual void ApplicationInitialized()
        {
            if (MainWindow == null)
                return;

            var setup = MvxSetup.Instance();
            (setup as MvxWpfSetup)?.PlatformInitialize(Dispatcher, MainWindow);
            setup.EnsureInitialized();
            RunAppStart();
        }

        protected virtual void RunAppStart(object hint = null)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxAppStart startup) && !startup.IsStarted)
                startup.Start(GetAppStartHint(hint));
        }

        protected virtual object GetAppStartHint(object hint = null)
        {
            return hint;
        }

        protected virtual void RegisterSetup()
        {
        }
    }
}
