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

        /// <summary>Asks the user a question; true when the user confirms.</summary>
        Task<bool> AskUser(string title, string message, string confirmButtonName, string cancelButtonName);

        /// <summary>Shows the user a message with the given buttons.</summary>
        Task DisplayAlert(string title, string message, string confirmButtonName, string cancelButtonName, string alternateButtonName);
    }
}
