// Stand-in for MvvmCross 6.4 (not served by any registry): the static entry point to the IoC provider.
using System;
using MvvmCross.Base;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        // The provider sets itself here when it is constructed (MvxSingleton<IMvxIoCProvider>).
        public static IMvxIoCProvider IoCProvider
        {
            get => MvxSingleton<IMvxIoCProvider>.Instance;
            set => MvxSingleton<IMvxIoCProvider>.SetInstance(value);
        }

        [Obsolete("Use Mvx.IoCProvider.Resolve<T>() instead")]
        public static T Resolve<T>() where T : class
        {
            return IoCProvider.Resolve<T>();
        }
    }
}
