/*
 * Watches WMI for processes being created and deleted, and republishes each one as a
 * ProcessEventArgs through OnProcessStarted or OnProcessStopped. The constructor sets up both
 * watchers on a thread-pool task and returns immediately. CheckMonitoringStarted lets callers
 * await whether that setup succeeded. Events arrive on WMI threads, so subscribers run there
 * rather than on the UI thread. Stop stops and disposes whichever watchers were created.
 */
using System;
using System.Threading.Tasks;
using System.Management;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    /// <summary>
    /// Raises events when processes are started or stopped, using WMI event watchers.
    /// </summary>
    public sealed class ProcessManager : IProcessManager
    {
        /// <summary>
        /// Completed exactly once by the setup task: true when both watchers started, false if any
        /// step threw.
        /// </summary>
        private TaskCompletionSource<bool> monitoringStarted = new TaskCompletionSource<bool>();
        private ManagementEventWatcher processStartWatcher;
        private ManagementEventWatcher processStopWatcher;

        public ProcessManager()
        {
            Task.Run(() =>
            {
                try
                {
                    // WITHIN 1 asks WMI to poll for new Win32_Process instances every second, so
                    // events can lag by up to that interval and very short-lived processes may not
                    // be reported.
                    processStartWatcher = new ManagementEventWatcher("root\\CIMV2", "SELECT * FROM __InstanceCreationEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_Process'");
                    processStartWatcher.EventArrived += ProcessStartedEventHandler;
                    processStartWatcher.Start();

                    processStopWatcher = new ManagementEventWatcher("root\\CIMV2", "SELECT * FROM __InstanceDeletionEvent WITHIN 1 WHERE TargetInstance ISA 'Win32_Process'");
                    processStopWatcher.EventArrived += ProcessStoppedEventHandler;
                    processStopWatcher.Start();
                    monitoringStarted.SetResult(true);
                }
                catch
                {
                    // Any setup failure is reported only through this false result; nothing is
                    // rethrown to the caller.
                    monitoringStarted.SetResult(false);
                }
            });
        }

        public event EventHandler<ProcessEventArgs> OnProcessStarted;

        public event EventHandler<ProcessEventArgs> OnProcessStopped;

        public void Stop()
        {
            if (processStartWatcher != null)
            {
                processStartWatcher.Stop();
                processStartWatcher.Dispose();
            }
            if (processStopWatcher != null)
            {
                processStopWatcher.Stop();
                processStopWatcher.Dispose();
            }
        }

        /// <summary>
        /// Awaiting the shared task means callers that ask before setup finishes wait for it, and
        /// later callers get the stored result at once.
        /// </summary>
        public async Task<bool> CheckMonitoringStarted()
        {
            return await monitoringStarted.Task;
        }

        private void ProcessStoppedEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Exceptions from subscribers or from reading the event are swallowed, so they do not
            // propagate back into the WMI event thread.
            try
            {
                OnProcessStopped?.Invoke(this, CreateEventDescription(e));
            }
            catch { }
        }

        private void ProcessStartedEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                OnProcessStarted?.Invoke(this, CreateEventDescription(e));
            }
            catch { }
        }

        /// <summary>
        /// Reads the Win32_Process snapshot carried in TargetInstance. For a deletion event, this
        /// is the process as it was when it ended. Convert.ToInt32 turns the WMI numeric values
        /// into int, and the string casts yield null when WMI supplies no value.
        /// </summary>
        private ProcessEventArgs CreateEventDescription(EventArrivedEventArgs e)
        {
            var targetInstance = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;
            return new ProcessEventArgs
            {
                ProcessId = Convert.ToInt32(targetInstance.Properties["ProcessId"].Value),
                ParentProcessId = Convert.ToInt32(targetInstance.Properties["ParentProcessId"].Value),
                ProcessName = (string)targetInstance.Properties["Name"].Value,
                ExecutablePath = (string)targetInstance.Properties["ExecutablePath"].Value,
                SessionId = Convert.ToInt32(targetInstance.Properties["SessionId"].Value),
            };
        }
    }
}
