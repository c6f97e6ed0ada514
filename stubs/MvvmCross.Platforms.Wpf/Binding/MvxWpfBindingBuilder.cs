// Stand-in for MvvmCross 6.4's WPF binding builder (MvvmCross.Platforms.Wpf, not served by any registry): sets up
// what bindings need on WPF, the main-thread dispatcher (made on the UI thread, so it posts through WPF's
// dispatcher) through which bindings set their targets and the messenger delivers main-thread subscriptions.
using MvvmCross.Base;
using MvvmCross.IoC;

namespace MvvmCross.Platforms.Wpf.Binding
{
    public class MvxWpfBindingBuilder
    {
        public virtual void DoRegistration(IMvxIoCProvider iocProvider)
        {
            iocProvider.RegisterSingleton<IMvxMainThreadDispatcher>(new MvxMainThreadDispatcher());
        }
    }
}
