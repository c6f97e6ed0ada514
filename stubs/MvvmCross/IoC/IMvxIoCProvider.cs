// Stand-in for MvvmCross 6.4 (not served by any registry): the IoC provider contract the code calls.
namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T GetSingleton<T>() where T : class;

        T Resolve<T>() where T : class;
    }
}
