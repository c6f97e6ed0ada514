/*
 * Tracks processes descended from a host process in the current session, and kills those still
 * running when stopped. Two ManagementEventWatcher instances push events from their callback
 * threads into a concurrent queue. Every 100 ms, a loop drains that queue, keeps events from this
 * session, adds deferred events younger than 30 seconds, and applies them in order to two
 * dictionaries. A second loop runs every 10 seconds and drops cached entries that are inactive and
 * older than 30 seconds. StopAsync cancels both loops, then stops the watchers and kills each id
 * left in activeProcesses.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace ProcessMonitor
{
    internal sealed class ProcessSessionWatcher
    {
        /// <summary>
        /// Only its Id is used, as the root parent that decides whether a started process is
        /// tracked.
        /// </summary>
        private readonly Process hostProcess;

        private ManagementEventWatcher startWatcher;

        private ManagementEventWatcher stopWatcher;

        private Task flushTask;

        private Task cleanupTask;

        /// <summary>
        /// Read once per type; FlushEvents discards queued events whose SessionId differs.
        /// </summary>
        private static readonly int currentSessionId = Process.GetCurrentProcess().SessionId;

#pragma warning disable CA2213
        /// <summary>
        /// Every id seen as a tracked start or exit. A child counts as tracked when its parent id
        /// is a key here, so descendants chain from the host. RemoveExpired deletes entries that
        /// are not active and are older than 30 seconds.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<int, CachedPage> cachedProcesses = new ConcurrentDictionary<int, CachedPage>();
#pragma warning restore CA2213
        /// <summary>
        /// Maps each tracked, still-running id to its command line; StopAsync kills these ids.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> activeProcesses = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// Written from the watcher callback threads and drained only by FlushEvents.
        /// </summary>
        private readonly ConcurrentQueue<ProcessEvent> eventQueue = new ConcurrentQueue<ProcessEvent>();
        /// <summary>
        /// Events that could not be matched yet, retried on the next flush; touched only inside
        /// FlushEvents and HandleEvent.
        /// </summary>
        private List<ProcessEvent> pendingEvents = new List<ProcessEvent>();

        private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

#pragma warning disable CA2214
        /// <summary>
        /// The watchers start before the loops, so events that arrive first just wait in the queue.
        /// </summary>
        public ProcessSessionWatcher(Process hostProcess)
#pragma warning restore CA2214
        {
            this.hostProcess = hostProcess;

            startWatcher = new ManagementEventWatcher(c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(108), c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(137));
            startWatcher.EventArrived += new EventArrivedEventHandler(OnProcessStarted);
            startWatcher.Start();

            stopWatcher = new ManagementEventWatcher(c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(108), c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(313));
            stopWatcher.EventArrived += new EventArrivedEventHandler(OnProcessStopped);
            stopWatcher.Start();

            // Each async loop runs synchronously up to its first await, so one flush and one
            // cleanup happen before the constructor returns.
            flushTask = FlushLoopAsync();
            cleanupTask = CleanupLoopAsync();
        }

        public async Task StopAsync()
        {
            // Cancelling first ends both loops at their Task.Delay; they catch the
            // OperationCanceledException, so the awaits below complete normally.
            cancellationTokenSource.Cancel();

            try
            {
                await flushTask;
                await cleanupTask;

                if (startWatcher != null)
                {
                    startWatcher.Stop();
                    startWatcher.Dispose();
                }

                if (stopWatcher != null)
                {
                    stopWatcher.Stop();
                    stopWatcher.Dispose();
                }
            }
            catch
            {
            }

            // Keys are copied to a list first. GetProcessById throws for an id that is no longer
            // running, and that is caught, so the loop moves on to the next id.
            foreach (var i in activeProcesses.Keys.ToList())
            {
                try
                {
                    var anotherProcess2 = Process.GetProcessById(i);
                    var processName2 = anotherProcess2.ProcessName;
                    if (!anotherProcess2.HasExited)
                    {
                        anotherProcess2.Kill();
                    }
                }
                catch
                {
                }
            }
        }

        private void OnProcessStopped(object sender, EventArrivedEventArgs e)
        {
            try
            {
                eventQueue.Enqueue(CreateProcessEvent(e));
            }
            catch
            {
            }
        }

        private void OnProcessStarted(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // ProcessEvent is a struct, so IsStart is set on this local copy before the copy
                // is enqueued.
                var result = CreateProcessEvent(e);
                result.IsStart = true;
                eventQueue.Enqueue(result);
            }
            catch
            {
            }
        }

        private ProcessEvent CreateProcessEvent(EventArrivedEventArgs e)
        {
            // The embedded instance object holds the fields read below. Convert.ToInt32 turns a
            // null property value into 0. Timestamp uses local time, which FlushEvents compares
            // against DateTime.Now.
            var targetInstance = (ManagementBaseObject)e.NewEvent.Properties[c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(1)].Value;
            return new ProcessEvent
            {
                ProcessId = Convert.ToInt32(targetInstance.Properties[c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(30)].Value),
                ParentProcessId = Convert.ToInt32(targetInstance.Properties[c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(49)].Value),
                CommandLine = (string)targetInstance.Properties[c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(80)].Value,
                SessionId = Convert.ToInt32(targetInstance.Properties[c9deed39c14a2e690495a425c81bb8f21.c4de9c593dad482c0d008e14a4aa6d45f(89)].Value),
                Timestamp = DateTime.Now
            };
        }

        private async Task CleanupLoopAsync()
        {
            try
            {
                while (true)
                {
                    Cleanup();
                    await Task.Delay(10000, cancellationTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void Cleanup()
        {
            try
            {
                // Values are copied to a list, and RemoveExpired removes entries while walking
                // that snapshot.
                Enumerable.ToList(cachedProcesses.Values).ForEach(RemoveExpired);
            }
            catch
            {
            }
        }

        private async Task FlushLoopAsync()
        {
            try
            {
                while (true)
                {
                    FlushEvents();
                    await Task.Delay(100, cancellationTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private void FlushEvents()
        {
            try
            {
                var value = new List<ProcessEvent>();
                while (eventQueue.TryDequeue(out var item))
                {
                    if (currentSessionId == item.SessionId)
                    {
                        value.Add(item);
                    }
                }

                var lastChecked = DateTime.Now;
                // Deferred events are kept only if younger than 30 seconds. One queued 31 seconds
                // ago is left out, and because pendingEvents is replaced below, it is gone for
                // good.
                value.AddRange(pendingEvents
                    .Where(e => lastChecked.Subtract(e.Timestamp).TotalSeconds < 30));
                // False sorts before true, so all exits run before all starts, each group ordered
                // by time. For example, an exit and a start of pid 500 in one batch under a
                // tracked parent: the exit writes an exited page, and the start then leaves 500
                // inactive.
                value = value.OrderBy(e => e.IsStart)
                    .ThenBy(e => e.Timestamp).ToList();
                // The list is replaced before HandleEvent runs, so events deferred in this pass
                // land in the fresh list for the next flush.
                pendingEvents = new List<ProcessEvent>();
                value.ForEach(HandleEvent);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The timestamp is in UTC, matching the comparison in RemoveExpired; ProcessEvent
        /// timestamps use local time instead.
        /// </summary>
        private CachedPage CreateCachedPage(
              ProcessEvent processEvent
            , bool isExited)
        {
            return new CachedPage
            {
                ProcessId = processEvent.ProcessId,
                CommandLine = processEvent.CommandLine,
                Timestamp = DateTime.UtcNow,
                IsExited = isExited
            };
        }

        private void RemoveExpired(CachedPage cachedPage)
        {
            // Active ids are kept at any age. An inactive page whose timestamp is 31 seconds old
            // is removed, and one at 30 seconds stays until a later pass.
            if (!activeProcesses.ContainsKey(cachedPage.ProcessId)
                && DateTime.UtcNow.Subtract(cachedPage.Timestamp).TotalSeconds > 30)
            {
                var o = cachedProcesses.TryRemove(cachedPage.ProcessId, out _);
            }
        }

        private void HandleEvent(ProcessEvent processEvent)
        {
            if (processEvent.IsStart)
            {
                // The parent may be any cached id, even one already exited, so grandchildren of
                // the host are tracked too.
                if (processEvent.ParentProcessId == hostProcess.Id
                    || cachedProcesses.ContainsKey(processEvent.ParentProcessId))
                {
                    // A page already marked exited blocks reactivation; an existing live page just
                    // refreshes the active entry.
                    if (cachedProcesses.TryGetValue(processEvent.ProcessId, out var cachedPage))
                    {
                        if (!cachedPage.IsExited)
                        {
                            activeProcesses[processEvent.ProcessId] = processEvent.CommandLine;
                        }
                    }
                    else
                    {
                        cachedProcesses[processEvent.ProcessId] = CreateCachedPage(processEvent, false);
                        activeProcesses[processEvent.ProcessId] = processEvent.CommandLine;
                    }
                }
                else
                {
                    // The parent is unknown so far; the event is retried on each flush for up to
                    // 30 seconds, in case the parent's start is handled first.
                    pendingEvents.Add(processEvent);
                }
            }
            else
            {
                // Only children of the host or of tracked parents get an exited page. It stops a
                // start for the same id that is handled later from becoming active.
                if (processEvent.ParentProcessId == hostProcess.Id
                    || cachedProcesses.ContainsKey(processEvent.ParentProcessId))
                {
                    cachedProcesses[processEvent.ProcessId] = CreateCachedPage(processEvent, true);
                }

                if (activeProcesses.ContainsKey(processEvent.ProcessId))
                {
                    var o = activeProcesses.TryRemove(processEvent.ProcessId, out _);
                }
                else
                {
                    // An exit for an id not active is retried for up to 30 seconds, for example
                    // while its start is still deferred.
                    pendingEvents.Add(processEvent);
                }
            }
        }

        /// <summary>
        /// A value type: copies are made on enqueue and dequeue, and SessionId can be set only from
        /// within the assembly.
        /// </summary>
        internal struct ProcessEvent
        {
            public int ProcessId;
            public int ParentProcessId;
            public string CommandLine;
            private int sessionId;
            public bool IsStart;
            public DateTime Timestamp;
            public int SessionId
            {
                get => sessionId;
                internal set => sessionId = value;
            }
        }

        /// <summary>
        /// A value type stored by value in cachedProcesses; IsExited marks ids whose exit was seen
        /// for a tracked parent.
        /// </summary>
        internal struct CachedPage
        {
            public string CommandLine;
            public DateTime Timestamp;
            public int ProcessId;
            public bool IsExited;
        }
    }
}
