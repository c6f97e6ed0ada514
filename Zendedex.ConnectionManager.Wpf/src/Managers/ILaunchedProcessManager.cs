namespace Zendedex.ConnectionManager.Wpf.Managers
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading.Tasks;

    /// <summary>
    /// The process starts asynchronously; the name list adds further processes to be recorded along
    /// with it.
    /// </summary>
    interface ILaunchedProcessManager
    {
        /// <summary>
        /// Starts the process.
        /// </summary>
        /// <param name="processStartInfo">The process start information.</param>
        /// <param name="additionalProcessesToRecord">name of the process to record</param>
        /// <returns>The <see cref="Task{Process}"/>.</returns>
        Task<Process> StartProcess(ProcessStartInfo processStartInfo, List<string> additionalProcessesToRecord);

        /// <summary>
        /// Stops the process.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        Task StopProcess();

        /// <summary>
        /// Get a list of the last launched process or 0 for still running
        /// </summary>
        List<int> GetRunningLaunchedProcesses();

        /// <summary>
        /// Gets running additional processes
        /// </summary>
        /// <returns></returns>
        List<int> GetRunningAdditionalProcesses();

        /// <summary>
        /// Gets a list of the specified process name
        /// </summary>
        List<int> GetRunningAdditionalProcessesByName(IEnumerable<string> names);
    }
}
