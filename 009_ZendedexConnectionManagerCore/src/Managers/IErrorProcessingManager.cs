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
    }
}
