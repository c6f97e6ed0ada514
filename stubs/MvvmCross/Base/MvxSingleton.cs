// Stand-in for MvvmCross 6.4 (not served by any registry): a singleton that publishes itself on construction.
namespace MvvmCross.Base
{
    public abstract class MvxSingleton
    {
    }

    public abstract class MvxSingleton<TInterface> : MvxSingleton
        where TInterface : class
    {
        protected MvxSingleton()
        {
            // The latest instance wins, so a new container (for example in each test) replaces the old one.
            Instance = this as TInterface;
        }

        public static TInterface Instance { get; private set; }

        internal static void SetInstance(TInterface instance)
        {
            Instance = instance;
        }
    }
}
