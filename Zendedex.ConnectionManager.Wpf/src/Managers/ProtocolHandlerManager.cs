/*
 * Exposes the registry helper's protocol-handler operations behind IProtocolHandlerManager:
 * listing available handlers, reading the active one and setting a handler path for the current
 * user. Each method passes straight through to RegUtils with no checks or caching.
 */
using System.Collections.Generic;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Win.RegUtils;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    internal sealed class ProtocolHandlerManager : IProtocolHandlerManager
    {
        private readonly IMvxLog log;

        public ProtocolHandlerManager(IMvxLogProvider mvxLogProvider)
        {
            log = mvxLogProvider.GetLogFor<ProtocolHandlerManager>();
        }

        public IEnumerable<string> GetAvailableProtocolHandlers()
        {
            return RegUtils.GetAvailableProtocolHandlers();
        }

        public void SetProtocolHandler(string pathToPH)
        {
            RegUtils.SetActiveHandlerForCurrentUser(pathToPH);
        }

        public string GetActiveProtocolHandler()
        {
            return RegUtils.GetActivePH();
        }
    }
}
