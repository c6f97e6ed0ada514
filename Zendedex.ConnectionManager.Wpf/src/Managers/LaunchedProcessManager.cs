/*
 * Tracks every process descended from one launched process, plus processes whose names match a
 * list of "additional" names, so they can be listed and the launched tree killed later.
 * StartProcess subscribes to the process manager's start and stop events, whose handlers only
 * enqueue them. A background loop drains that queue every 100 ms and sorts each event into the
 * dictionaries below, while a second loop prunes stopped tree entries every 10 seconds. Events
 * that match nothing are kept and retried for up to 30 seconds. StopProcess awaits the tasks
 * StartProcess creates, so StartProcess must run first.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    /// <summary>
    /// Launched process manager for process start and process enumeration
    /// </summary>
    public sealed class LaunchedProcessManager : ILaunchedProcessManager
    {
        private readonly IProcessManager processManager; 
        private readonly IMvxLog log;

        /// <summary>
        /// Every process recognised as part of the launched tree, stopped ones included; a new
        /// process whose parent id is here joins the tree. Entries that are no longer in
        /// runningProcesses are pruned 30 seconds after their info was recorded.
        /// </summary>
        private ConcurrentDictionary<int, ProcessInfo> allProcesses = new ConcurrentDictionary<int, ProcessInfo>();
        /// <summary>
        /// Launched-tree processes believed to be still running, id to name; StopProcess kills
        /// whatever remains here.
        /// </summary>
        private ConcurrentDictionary<int, string> runningProcesses = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Every process ever matched as additional, kept so that children of an additional process
        /// are also counted as additional.
        /// </summary>
        private ConcurrentDictionary<int, string> allAdditionalProcesses = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Additional processes currently running; unlike runningProcesses, these are not killed by
        /// StopProcess.
        /// </summary>
        private ConcurrentDictionary<int, string> additionalRunningProcesses = new ConcurrentDictionary<int, string>();
        /// <summary>
        /// Filled from the process manager's event handlers and drained only by TryProcessEvents.
        /// </summary>
        private ConcurrentQueue<ProcessEvent> queue = new ConcurrentQueue<ProcessEvent>();
        /// <summary>
        /// Events that matched nothing on an earlier pass; only read and replaced inside
        /// TryProcessEvents, which runs from one sequential loop.
        /// </summary>
        private List<ProcessEvent> uncategorized = new List<ProcessEvent>();

        /// <summary>
        /// Lowercased file names, each in both its with-extension and without-extension form (see
        /// PreprocessProcessNames); CheckAdditionalProcess depends on that form.
        /// </summary>
        private List<string> additionalProcessesToRecord;

        /// <summary>
        /// Root of the tracked tree: its id and its descendants decide what goes into allProcesses
        /// and runningProcesses.
        /// </summary>
        private Process launchedProcess;
        private Task processEventsTask;
        
        private Task cleanupAllProcessesTask;
        /// <summary>
        /// One token shared by both background loops; StopProcess cancels it to end them.
        /// </summary>
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();

        public LaunchedProcessManager(IProcessManager processManager,  IMvxLogProvider mvxLogProvider)
        {
            this.processManager = processManager; 
            log = mvxLogProvider.GetLogFor<LaunchedProcessManager>();
        }

        /// <summary>
        /// Events and enumerated processes from any other session are ignored.
        /// </summary>
        private static readonly int currentSessionId = Process.GetCurrentProcess().SessionId;

        /// <summary>
        /// Get currently running additional process
        /// </summary>
        /// <returns>List of running process ids</returns>
        public List<int> GetRunningAdditionalProcesses()
        {
            // Returns a copy of the keys, so callers can enumerate it while the event loop keeps
            // changing the dictionary.
            return additionalRunningProcesses.Keys.ToList();
        }

        /// <summary>
        /// Get all running processes
        /// </summary>
        /// <returns>List of running process ids</returns>
        public List<int> GetRunningLaunchedProcesses()
        {
            return runningProcesses.Keys.ToList();
        }

        /// <summary>
        /// Get additional running processes by name
        /// </summary>
        /// <param name="names">List of process names</param>
        /// <returns>List of running process ids</returns>
        public List<int> GetRunningAdditionalProcessesByName(IEnumerable<string> names)
        {
            // Matching is a case-insensitive substring test, and an id is added once for each name
            // it matches. For example, names {"note", "pad"} with a process named "notepad" add
            // its id twice.
            var resultList = new List<int>();
            foreach (var additionalProc in additionalRunningProcesses)
            {
                names.ToList().ForEach(n =>
                {
                    if (additionalProc.Value.ToLowerInvariant().Contains(n.ToLowerInvariant()))
                    {
                        resultList.Add(additionalProc.Key);
                    }
                });
            }
            return resultList;
        }

        /// <summary>
        /// Start process to launch RDP or SSH
        /// </summary>
        /// <param name="processStartInfo">Process information</param>
        /// <param name="additionalProcessesToRecord">List of additional process that should be recorded</param>
        /// <returns>Process object</returns>
        public async Task<Process> StartProcess(ProcessStartInfo processStartInfo, List<string> additionalProcessesToRecord)
        {
            //Verify that monitoring installed and wait if it in installation process 
            await processManager.CheckMonitoringStarted();

            // The names are prepared before subscribing because CheckAdditionalProcess reads them
            // on the event loop. Subscribing and starting the loops before Process.Start means the
            // new process's start event is queued rather than missed.
            this.additionalProcessesToRecord = PreprocessProcessNames(additionalProcessesToRecord);
            SubscribeProcessManagerEvents();
            processEventsTask = StartProcessEvents();
            cleanupAllProcessesTask = StartCleanupAllProcessesTask();

            // Seeds additional processes that are already running, because no start event will
            // arrive for them.
            ProcessRunningAdditionalProcesses();

            launchedProcess = Process.Start(processStartInfo);
            return launchedProcess;
        }

        private async Task StartCleanupAllProcessesTask()
        {
            try
            {
                while (true)
                {
                    // Runs one pass immediately and then one every 10 seconds; cancelling the
                    // delay ends the loop through the caught exception.
                    TryCleanupAllProcesses();
                    await Task.Delay(10000, cancelTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {

            }
        }

        private void TryCleanupAllProcesses()
        {
            try
            {
                allProcesses.Values.ToList().ForEach(p =>
                {
                    // Only entries that have left runningProcesses are pruned, and only 30 seconds
                    // after they were recorded. Until then, a late start event for a child can
                    // still find its parent id here.
                    if (!runningProcesses.ContainsKey(p.Id))
                    {
                        // CreationTime comes from DateTime.UtcNow in CreateProcessInfo, so it is
                        // compared against UtcNow here.
                        if (DateTime.UtcNow.Subtract(p.CreationTime).TotalSeconds > 30)
                        {
                            allProcesses.TryRemove(p.Id, out _);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                log.Error($"TryCleanupAllProcesses(): {ex}");
            }
        }

        private void ProcessRunningAdditionalProcesses()
        {
            // An empty path is passed, so only the process name is matched.
            foreach (var process in Process.GetProcesses().Where(p => p.SessionId == currentSessionId && CheckAdditionalProcess(p.ProcessName, "")))
            {
                // Recorded in both dictionaries: the "all" one for matching children by parent id,
                // the running one for listing.
                allAdditionalProcesses[process.Id] = process.ProcessName;
                additionalRunningProcesses[process.Id] = process.ProcessName;

            }
        }

        /// <summary>
        /// Example: "C:\Tools\Foo.EXE" adds "foo.exe" and then "foo"; a name already present is not
        /// added again.
        /// </summary>
        private List<string> PreprocessProcessNames(List<string> additionalProcessesToRecord)
        {
            var result = new List<string>();

            additionalProcessesToRecord.ForEach(path =>
            {
                var name = Path.GetFileName(path).ToLowerInvariant();
                if (!result.Contains(name))
                {
                    result.Add(name);
                }

                name = Path.GetFileNameWithoutExtension(name);
                if (!result.Contains(name))
                {
                    result.Add(name);
                }
            });

            return result;
        }

        private void SubscribeProcessManagerEvents()
        {
            processManager.OnProcessStarted += ProcessManager_OnProcessStarted;
            processManager.OnProcessStopped += ProcessManager_OnProcessStopped;
        }

        private void UnsubscribeProcessManagerEvents()
        {
            processManager.OnProcessStarted -= ProcessManager_OnProcessStarted;
            processManager.OnProcessStopped -= ProcessManager_OnProcessStopped;
        }

        private void ProcessManager_OnProcessStopped(object sender, ProcessEventArgs e)
        {
            // Handlers run on the process manager's threads and only enqueue with a local
            // timestamp, so all classification happens in TryProcessEvents.
            queue.Enqueue(new ProcessEvent { ProcessEventArgs = e, CreationTime = DateTime.Now });
        }

        private void ProcessManager_OnProcessStarted(object sender, ProcessEventArgs e)
        {
            queue.Enqueue(new ProcessEvent { ProcessEventArgs = e, IsStarted = true, CreationTime = DateTime.Now});
        }

        private async Task StartProcessEvents()
        {
            try
            {
                while (true)
                {
                    TryProcessEvents();
                    // ConfigureAwait(false) keeps the loop on thread-pool threads instead of
                    // returning to the caller's context.
                    await Task.Delay(100, cancelTokenSource.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {

            }
        }

        private void TryProcessEvents()
        {
            try
            {
                var currentProcessEvents = new List<ProcessEvent>();
                while (true)
                {
                    if (!queue.TryDequeue(out var processEvent))
                    {
                        break;
                    }
                    // Events from other sessions are dropped here and never retried.
                    if (currentSessionId == processEvent.ProcessEventArgs.SessionId)
                    {
                        currentProcessEvents.Add(processEvent);
                    }
                }

                var now = DateTime.Now;

                // Retried events older than 30 seconds, measured in local time like their enqueue
                // stamp, are dropped for good.
                currentProcessEvents.AddRange(uncategorized.Where(p => now.Subtract(p.CreationTime).TotalSeconds < 30));
                // Ordering by a bool puts false first, so all stops are handled before any starts,
                // each group in time order. Example: [start A at 1 s, stop B at 2 s, start C at 3
                // s] becomes [stop B, start A, start C].
                currentProcessEvents = currentProcessEvents.OrderBy(p => p.IsStarted).ThenBy(p => p.CreationTime).ToList();

                // Reset before the loop so that only events failing this pass are carried to the
                // next one.
                uncategorized = new List<ProcessEvent>();

                currentProcessEvents.ForEach(processEvent =>
                {
                    var result = processEvent.ProcessEventArgs;
                    if (processEvent.IsStarted && launchedProcess != null)
                    {
                        // A start joins the tree if it is the launched process, a direct child of
                        // it, or a child of any process already in allProcesses. Through that last
                        // test, grandchildren and deeper descendants are followed too.
                        if (result.ProcessId == launchedProcess.Id || 
                            result.ParentProcessId == launchedProcess.Id ||
                            allProcesses.ContainsKey(result.ParentProcessId))
                        {
                            if (allProcesses.TryGetValue(result.ProcessId, out var processInfo))
                            {
                                // An entry already marked stopped, because its stop was seen
                                // first, is not put back into runningProcesses.
                                if (!processInfo.IsStopped)
                                {
                                    runningProcesses[result.ProcessId] = result.ProcessName;
                                }
                            }
                            else
                            {
                                allProcesses[result.ProcessId] = CreateProcessInfo(result, false);
                                runningProcesses[result.ProcessId] = result.ProcessName;
                            }
                        }
                        else 
                        {
                            // Otherwise the start counts as additional if its name or executable
                            // path matches the list, or if its parent is a known additional
                            // process; ids already in the tree are excluded.
                            if (!allProcesses.ContainsKey(result.ProcessId) &&
                                (CheckAdditionalProcess(result.ProcessName, result.ExecutablePath) || 
                                 allAdditionalProcesses.ContainsKey(result.ParentProcessId)))
                            {
                                allAdditionalProcesses[result.ProcessId] = result.ProcessName;
                                additionalRunningProcesses[result.ProcessId] = result.ProcessName;
                            }
                            else
                            {
                                // Kept for retry, since the start of its parent may not have been
                                // classified yet.
                                uncategorized.Add(processEvent);
                            }
                        }
                    }
                    else
                    {
                        //Process stopped. Adjusting dictionaries.
                        if ((launchedProcess != null && result.ProcessId == launchedProcess.Id) || allProcesses.ContainsKey(result.ParentProcessId))
                        {
                            // Marks the root or a tree child as stopped with a fresh timestamp,
                            // which starts its 30-second cleanup countdown.
                            allProcesses[result.ProcessId] = CreateProcessInfo(result, true);
                        }
                        if (runningProcesses.ContainsKey(result.ProcessId))
                        {
                            runningProcesses.TryRemove(result.ProcessId, out var processName);
                        }
                        else if (additionalRunningProcesses.ContainsKey(result.ProcessId))
                        {
                            additionalRunningProcesses.TryRemove(result.ProcessId, out var processName);
                        }
                        else
                        {
                            // Stops for ids not yet known are retried for 30 seconds, in case
                            // their start is classified later.
                            uncategorized.Add(processEvent);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                log.Error($"TryProcessEvents(): {ex}");
            }
        }

        private ProcessInfo CreateProcessInfo(ProcessEventArgs result, bool isStopped)
        {
            // CreationTime is the UTC time of recording, not the process's real start time.
            return new ProcessInfo { Id = result.ProcessId, Name = result.ProcessName, CreationTime = DateTime.UtcNow, IsStopped = isStopped};
        }

        /// <summary>
        /// Check that process is an additional process to be monitored 
        /// </summary>
        /// <param name="processName">Process name</param>
        /// <param name="path">Path to process file</param>
        /// <returns></returns>
        private bool CheckAdditionalProcess(string processName, string path)
        {
            if (string.IsNullOrEmpty(processName))
            {
                return false;
            }

            // Both sides are reduced to a name without extension and then lowercased. Example:
            // name "Foo.exe" and path "C:\x\Foo.exe" both become "foo".
            processName = Path.GetFileNameWithoutExtension(processName);
            if (!string.IsNullOrEmpty(path))
            {
                path = Path.GetFileNameWithoutExtension(path);
            }
            return additionalProcessesToRecord.Contains(processName.ToLowerInvariant()) ||
                (!string.IsNullOrEmpty(path) && additionalProcessesToRecord.Contains(Path.GetFileName(path).ToLowerInvariant()));
        }

        /// <summary>
        /// Stop RDP or SSH and all launched processes
        /// </summary>
        /// <returns></returns>
        public async Task StopProcess()
        {
            //teardown process tracking
            cancelTokenSource.Cancel();

            // Both loops are awaited so that no pass is half-way through when runningProcesses is
            // read below.
            try
            {
                await processEventsTask;
                await cleanupAllProcessesTask;
                UnsubscribeProcessManagerEvents();
            }
            catch (Exception ex)
            {
                log.Error($"Launched process monitoring teardown: {ex}");
                // ignored
            }

            //trying to kill any remaining tracked processes
            string processName = null;
            // Only launched-tree processes are killed; additional processes are left running. Each
            // id is handled in its own try, so a process that has already gone does not stop the
            // rest.
            foreach (var id in runningProcesses.Keys.ToList())
            {
                try
                {
                    var proc = Process.GetProcessById(id);
                    processName = proc.ProcessName;
                    if (!proc.HasExited)
                    {
                        log.Debug($"can't confirm close for {processName}.  Force closing.");
                        proc.Kill();
                    }
                }
                catch (Exception ex)
                {
                    log.Error($"Failure ridding process name:({processName}): {ex}");
                }
            }
        }

        /// <summary>
        /// A queued event with its start flag and local enqueue time; the time drives ordering and
        /// the 30-second retry limit.
        /// </summary>
        internal struct ProcessEvent
        {
            public ProcessEventArgs ProcessEventArgs;
            public bool IsStarted;
            public DateTime CreationTime;
        }

        /// <summary>
        /// Record for one tree process; CreationTime is used only by the cleanup pass.
        /// </summary>
        internal struct ProcessInfo
        {
            public string Name;
            public DateTime CreationTime;
            public int Id;
            public bool IsStopped;
        }
    }
}
