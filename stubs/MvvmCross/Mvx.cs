// Stand-in for MvvmCross 6.4 (not served by any registry): the static entry point to the IoC provider.
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider IoCProvider { get; set; }
    }
}
