// Stand-in for MvvmCross 6.4 (not served by any registry): the IMvxLog extension methods.
using System;

namespace MvvmCross.Logging
{
    public static class MvxLogExtensions
    {
        public static bool IsEnabled(this IMvxLog logger, MvxLogLevel level)
        {
            return logger.Log(level, null);
        }

        public static void Debug(this IMvxLog logger, Func<string> messageFunc)
        {
            logger.Log(MvxLogLevel.Debug, messageFunc);
        }

        public static void Debug(this IMvxLog logger, string message)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Debug))
                logger.Log(MvxLogLevel.Debug, () => message);
        }

        public static void Debug(this IMvxLog logger, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Debug))
                logger.Log(MvxLogLevel.Debug, () => message, null, args);
        }

        public static void Debug(this IMvxLog logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Debug))
                logger.Log(MvxLogLevel.Debug, () => message, exception, args);
        }

        public static void DebugException(this IMvxLog logger, string message, Exception exception, params object[] formatParams)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Debug))
                logger.Log(MvxLogLevel.Debug, () => message, exception, formatParams);
        }

        public static void Error(this IMvxLog logger, Func<string> messageFunc)
        {
            logger.Log(MvxLogLevel.Error, messageFunc);
        }

        public static void Error(this IMvxLog logger, string message)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Error))
                logger.Log(MvxLogLevel.Error, () => message);
        }

        public static void Error(this IMvxLog logger, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Error))
                logger.Log(MvxLogLevel.Error, () => message, null, args);
        }

        public static void Error(this IMvxLog logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Error))
                logger.Log(MvxLogLevel.Error, () => message, exception, args);
        }

        public static void ErrorException(this IMvxLog logger, string message, Exception exception, params object[] formatParams)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Error))
                logger.Log(MvxLogLevel.Error, () => message, exception, formatParams);
        }

        public static void Fatal(this IMvxLog logger, Func<string> messageFunc)
        {
            logger.Log(MvxLogLevel.Fatal, messageFunc);
        }

        public static void Fatal(this IMvxLog logger, string message)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Fatal))
                logger.Log(MvxLogLevel.Fatal, () => message);
        }

        public static void Fatal(this IMvxLog logger, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Fatal))
                logger.Log(MvxLogLevel.Fatal, () => message, null, args);
        }

        public static void Fatal(this IMvxLog logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Fatal))
                logger.Log(MvxLogLevel.Fatal, () => message, exception, args);
        }

        public static void FatalException(this IMvxLog logger, string message, Exception exception, params object[] formatParams)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Fatal))
                logger.Log(MvxLogLevel.Fatal, () => message, exception, formatParams);
        }

        public static void Info(this IMvxLog logger, Func<string> messageFunc)
        {
            logger.Log(MvxLogLevel.Info, messageFunc);
        }

        public static void Info(this IMvxLog logger, string message)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Info))
                logger.Log(MvxLogLevel.Info, () => message);
        }

        public static void Info(this IMvxLog logger, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Info))
                logger.Log(MvxLogLevel.Info, () => message, null, args);
        }

        public static void Info(this IMvxLog logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Info))
                logger.Log(MvxLogLevel.Info, () => message, exception, args);
        }

        public static void InfoException(this IMvxLog logger, string message, Exception exception, params object[] formatParams)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Info))
                logger.Log(MvxLogLevel.Info, () => message, exception, formatParams);
        }

        public static void Trace(this IMvxLog logger, Func<string> messageFunc)
        {
            logger.Log(MvxLogLevel.Trace, messageFunc);
        }

        public static void Trace(this IMvxLog logger, string message)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Trace))
                logger.Log(MvxLogLevel.Trace, () => message);
        }

        public static void Trace(this IMvxLog logger, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Trace))
                logger.Log(MvxLogLevel.Trace, () => message, null, args);
        }

        public static void Trace(this IMvxLog logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Trace))
                logger.Log(MvxLogLevel.Trace, () => message, exception, args);
        }

        public static void TraceException(this IMvxLog logger, string message, Exception exception, params object[] formatParams)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Trace))
                logger.Log(MvxLogLevel.Trace, () => message, exception, formatParams);
        }

        public static void Warn(this IMvxLog logger, Func<string> messageFunc)
        {
            logger.Log(MvxLogLevel.Warn, messageFunc);
        }

        public static void Warn(this IMvxLog logger, string message)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Warn))
                logger.Log(MvxLogLevel.Warn, () => message);
        }

        public static void Warn(this IMvxLog logger, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Warn))
                logger.Log(MvxLogLevel.Warn, () => message, null, args);
        }

        public static void Warn(this IMvxLog logger, Exception exception, string message, params object[] args)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Warn))
                logger.Log(MvxLogLevel.Warn, () => message, exception, args);
        }

        public static void WarnException(this IMvxLog logger, string message, Exception exception, params object[] formatParams)
        {
            if (logger.IsLogLevelEnabled(MvxLogLevel.Warn))
                logger.Log(MvxLogLevel.Warn, () => message, exception, formatParams);
        }
    }
}
