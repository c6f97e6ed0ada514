// Stand-in for MvvmCross 6.4 (not served by any registry): the framework's own log.
using MvvmCross.IoC;
using MvvmCross.Logging.LogProviders;

namespace MvvmCross.Logging
{
    public class MvxLog
    {
        private static IMvxLog _instance;

        // Public here (internal in MvvmCross, quirk Q2). Unless set by the setup, it is taken from the
        // registered IMvxLogProvider, or from log4net when none is registered.
        public static IMvxLog Instance
        {
            get
            {
                if (_instance != null)
                    return _instance;
                IMvxLogProvider provider = null;
                if (Mvx.IoCProvider == null || !Mvx.IoCProvider.TryResolve(out provider))
                    provider = new Log4NetLogProvider();
                _instance = provider.GetLogFor("mvx");
                return _instance;
            }
            set => _instance = value;
        }
    }
}
