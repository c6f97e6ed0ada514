/*
 * Launches the watchdog executable found beside this assembly and keeps an asynchronous loop
 * running until that watchdog exits. Start returns at once, while StartMonitoring locates the
 * child process, checks its name and polls it every 100 ms. However the loop ends (watchdog exit,
 * lookup failure or cancellation from Stop), the finally block either shuts the WPF application
 * down or, if anything subscribes, publishes AppExitInSilentModeMessage.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    internal sealed class WatchDogManager : IWatchDogManager
    {
        private readonly IMvxMessenger messenger;
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private Task monitorTask;
        private Process process;

        public WatchDogManager(IMvxMessenger messenger)
        {
            this.messenger = messenger;
        }

        public Task Start()
        {
            var exePath = Path.GetDirectoryName(Assembly.GetAssembly((typeof(WatchDogManager))).Location);
            var psi = new ProcessStartInfo { FileName = Path.Combine(exePath, "Zendedex.Wpf.WatchDog.exe") };
            // This first reference is used only to find its child's id; the field is then replaced
            // by the child process.
            process = Process.Start(psi);
            monitorTask = StartMonitoring();
            return Task.FromResult(0);
        }

        private async Task StartMonitoring()
        {
            await Task.Delay(500);//give it a head start
            try
            {
                //find the child/watchdog exe and lock onto it
                using (var searcher = new ManagementObjectSearcher($"Select * From Win32_Process Where ParentProcessID={process.Id}"))
                {
                    // Takes the first process whose parent is the launched one. If none exists,
                    // this throws and control goes straight to the finally block.
                    var pid = Convert.ToInt32(searcher.Get().OfType<ManagementObject>().FirstOrDefault()["ProcessId"]);
                    process = Process.GetProcessById(pid); // will throw if not found
                }
                if (process.ProcessName != "Zendedex.Wpf.WatchDog")
                {
                    throw new Exception("could not find watchdog");
                }

                while (!process.HasExited)
                {
                    process.Refresh();
                    // The delay takes the cancellation token, so Stop ends the loop within about
                    // 100 ms through a cancellation exception.
                    await Task.Delay(100, cancelTokenSource.Token);
                }
            }
            catch
            {
            }
            finally
            {
                //The watchdog process has had a problem waiting on us writing to console.
                //Firing the message is easier than hooking into monitor and child sending messages to each other
                if (!messenger.HasSubscriptionsFor<AppExitInSilentModeMessage>())
                {
                    System.Windows.Application.Current.Shutdown();
                }
                else
                {
                    messenger.Publish(new AppExitInSilentModeMessage(this));
                }
            }
        }

        public async Task Stop()
        {
            // Cancelling still reaches the finally block in StartMonitoring, so stopping also
            // triggers the shutdown or silent-exit message. Awaiting the monitor task waits for
            // that to finish.
            cancelTokenSource.Cancel();
            try
            {
                await monitorTask;
            }
            catch
            {
            }
        }
    }
}
