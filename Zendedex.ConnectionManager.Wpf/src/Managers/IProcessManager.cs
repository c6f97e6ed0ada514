namespace Zendedex.ConnectionManager.Wpf.Managers
{
    using System;
    using System.Threading.Tasks;
    using Models;

    /// <summary>
    /// IProcessManager
    /// </summary>
    public interface IProcessManager
    {
        /// <summary>
        /// Occurs when [on process started].
        /// </summary>
        event EventHandler<ProcessEventArgs> OnProcessStarted;

        /// <summary>
        /// Occurs when [on process stopped].
        /// </summary>
        event EventHandler<ProcessEventArgs> OnProcessStopped;

        /// <summary>
        /// Stops
        /// </summary>
        void Stop();

        /// <summary>
        /// Checks if the monitor process has started
        /// </summary>
        Task<bool> CheckMonitoringStarted();
    }
}
