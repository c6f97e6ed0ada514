namespace Zendedex.ConnectionManager.Wpf.Managers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// IProtocolHandlerManager
    /// </summary>
    public interface IProtocolHandlerManager
    {
        /// <summary>
        /// Gets the available protocol handlers.
        /// </summary>
        /// <returns>The <see cref="IEnumerable{String}" />.</returns>
        IEnumerable<string> GetAvailableProtocolHandlers();

        /// <summary>
        /// Gets the active protocol handler.
        /// </summary>
        /// <returns>The <see cref="string" />.</returns>
        string GetActiveProtocolHandler();

        /// <summary>
        /// Sets the protocol handler.
        /// </summary>
        /// <param name="pathToPH"></param>
        void SetProtocolHandler(string pathToPH);
    }
}
