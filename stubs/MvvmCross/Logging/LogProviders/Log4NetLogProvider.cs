// Stand-in for MvvmCross 6.4 (not served by any registry): the log provider of MvxLogProviderType.Log4Net,
// handing every entry on to log4net.
using System;
using log4net;

namespace MvvmCross.Logging.LogProviders
{
    public class Log4NetLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor(Type type)
        {
            return new Log4NetLog(LogManager.GetLogger(type));
        }

        public IMvxLog GetLogFor<T>()
        {
            return GetLogFor(typeof(T));
        }

        public IMvxLog GetLogFor(string name)
        {
            return new Log4NetLog(LogManager.GetLogger(typeof(Log4NetLogProvider).Assembly, name));
        }

        private class Log4NetLog : IMvxLog
        {
            private readonly ILog _log;

            public Log4NetLog(ILog log)
            {
                _log = log;
            }

            public bool IsLogLevelEnabled(MvxLogLevel logLevel)
            {
                switch (logLevel)
                {
                    case MvxLogLevel.Trace:
                    case MvxLogLevel.Debug:
                        return _log.IsDebugEnabled;
                    case MvxLogLevel.Info:
                        return _log.IsInfoEnabled;
                    case MvxLogLevel.Warn:
                        return _log.IsWarnEnabled;
                    case MvxLogLevel.Error:
                        return _log.IsErrorEnabled;
                    default:
                        return _log.IsFatalEnabled;
                }
            }

            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                if (messageFunc == null)
                    return IsLogLevelEnabled(logLevel);
                if (!IsLogLevelEnabled(logLevel))
                    return false;

                var message = MvxLogFormatter.Format(messageFunc(), formatParameters);
                switch (logLevel)
                {
                    case MvxLogLevel.Trace:
                    case MvxLogLevel.Debug:
                        _log.Debug(message, exception);
                        break;
                    case MvxLogLevel.Info:
                        _log.Info(message, exception);
                        break;
                    case MvxLogLevel.Warn:
                        _log.Warn(message, exception);
                        break;
                    case MvxLogLevel.Error:
                        _log.Error(message, exception);
                        break;
                    default:
                        _log.Fatal(message, exception);
                        break;
                }

                return true;
            }
        }
    }

    internal static class MvxLogFormatter
    {
        /// <summary>
        /// Only numbered placeholders are filled in this stub; the MvvmCross formatter also fills
        /// named ones such as {Name}, in argument order.
        /// </summary>
        public static string Format(string message, object[] formatParameters)
        {
            if (message == null || formatParameters == null || formatParameters.Length == 0)
                return message;
            try
            {
                return string.Format(message, formatParameters);
            }
            catch (FormatException)
            {
                return message + " " + string.Join(", ", formatParameters);
            }
        }
    }
}
