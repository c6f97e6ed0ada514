using System.IO;
using log4net;
using log4net.Appender;
using Zendedex.ConnectionManager.Wpf.Properties;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    public static class Log4netUtils
    {
        /// <summary>
        /// Points every file appender of the configured log4net repository at the log file in the
        /// current data folder, and reopens it there.
        /// </summary>
        public static void UpdateLogFileLocation()
        {
            var logFile = Path.Combine(AppSettingsUtils.ResolveAppDataFolder(Settings.Default.AppDataFolder), Settings.Default.LogFileName);

            foreach (var appender in LogManager.GetRepository(typeof(Log4netUtils).Assembly).GetAppenders())
            {
                if (appender is FileAppender fileAppender)
                {
                    fileAppender.File = logFile;
                    fileAppender.ActivateOptions();
                }
            }
        }
    }
}
