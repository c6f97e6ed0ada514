/*
 * Sends command text, given as a string array, or a single console key to an SSH session.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public interface ISshSessionViewModel
    {
        Task ExecuteCommand(string[] commandText);

        Task ExecuteConsoleKeyCommand(ConsoleKey key);
    }
}
