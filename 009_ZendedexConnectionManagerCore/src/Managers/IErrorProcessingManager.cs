using System;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Central point for reporting unhandled exceptions, fatal errors and messages to the user.
    /// </summary>
    public interface IErrorProcessingManager
    {
        Task ProcessUnhandledException(Exception ex);
        Task ProcessFatalError(string message);
        Task ShowErrorMessageToUser(string message);

        /// <summary>Logs the exception and, with showPopUp, shows its message to the user.</summary>
        Task HandleException(Exception ex, bool showPopUp);

        /// <summary>Logs the exception; one fatal for the application is also shown to the user.</summary>
        Task ProcessException(Exception ex, bool fatalForApp = true);

        /// <summary>Logs the exception and shows its message to the user.</summary>
        Task ProcessExceptionWithPopup(Exception ex);

        /// <summary>Drops the error messages still waiting to be shown.</summary>
        Task ClearAllProcessingMessages();
    }
}
