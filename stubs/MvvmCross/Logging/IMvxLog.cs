// Stand-in for MvvmCross 6.4 (not served by any registry): the logging contracts.
using System;

namespace MvvmCross.Logging
{
    public enum MvxLogLevel
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    public enum MvxLogProviderType
    {
        Console,
        EntLib,
        Log4Net,
        Loupe,
        NLog,
        Serilog,
        None
    }

    public interface IMvxLog
    {
        bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters);

        bool IsLogLevelEnabled(MvxLogLevel logLevel);
    }

    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(Type type);

        IMvxLog GetLogFor<T>();

        IMvxLog GetLogFor(string name);
    }
}
