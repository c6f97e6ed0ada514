// Stand-in for MvvmCross 6.4's WPF setup (MvvmCross.Platforms.Wpf, not served by any registry). On top of the
// core setup (IoC provider from CreateIocProvider, log provider of GetDefaultLogProviderType, view model loader,
// messenger, navigation, the app and its Initialize, views container, InitializeLastChance) it registers the WPF
// main-thread dispatcher, the WPF view loader and the view presenter made by CreateViewPresenter on the root
// window.
using System.Windows.Controls;
using System.Windows.Threading;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Wpf.Binding;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Wpf.Core
{
    public abstract class MvxWpfSetup : MvxSetup
    {
        private Dispatcher _uiThreadDispatcher;
        private ContentControl _root;

        public virtual void PlatformInitialize(Dispatcher uiThreadDispatcher, ContentControl root)
        {
            _uiThreadDispatcher = uiThreadDispatcher;
            _root = root;
        }

        protected override void InitializePlatformServices(IMvxIoCProvider iocProvider)
        {
            base.InitializePlatformServices(iocProvider);
            new MvxWpfBindingBuilder().DoRegistration(iocProvider);
        }

        protected override MvxViewsContainer CreateViewsContainer()
        {
            return new MvxWpfViewsContainer();
        }

        protected override void RegisterViewsContainer(IMvxIoCProvider iocProvider, MvxViewsContainer container)
        {
            iocProvider.RegisterSingleton<IMvxWpfViewLoader>((MvxWpfViewsContainer)container);
        }

        protected override void InitializeViewDispatcher(IMvxIoCProvider iocProvider)
        {
            var presenter = CreateViewPresenter(_root);
            iocProvider.RegisterSingleton<IMvxWpfViewPresenter>(presenter);
            iocProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
        }

        protected virtual IMvxWpfViewPresenter CreateViewPresenter(ContentControl root)
        {
            return new MvxWpfViewPresenter(root);
        }
    }

    public class MvxWpfSetup<TApplication> : MvxWpfSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp()
        {
            return Mvx.IoCProvider.IoCConstruct<TApplication>();
        }
    }
}
