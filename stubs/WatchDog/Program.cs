// Stand-in for the watchdog program (Zendedex.Wpf.WatchDog.exe), a plain stand-in, not the real one: it does what
// the WPF program's WatchDogManager expects of it and nothing more. Started by the program, it starts one child of
// its own name (the program watches that child and shuts down when it ends) and hands it the program's process id;
// the child runs while the program runs, and the first instance waits for it.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;

namespace Zendedex.Wpf.WatchDog
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                var programId = ParentProcessId(Process.GetCurrentProcess().Id);
                var child = Process.Start(new ProcessStartInfo(Assembly.GetEntryAssembly().Location, programId.ToString())
                {
                    UseShellExecute = false
                });
                child.WaitForExit();
                return 0;
            }

            try
            {
                // Polled: not every runtime waits for a process that isn't its own child.
                var program = Process.GetProcessById(int.Parse(args[0]));
                while (!program.HasExited)
                {
                    Thread.Sleep(500);
                }
            }
            catch (ArgumentException)
            {
                // The program has already ended.
            }
            return 0;
        }

        /// <summary>The id of the process that started the given one (Windows: WMI, as WatchDogManager asks; elsewhere /proc).</summary>
        private static int ParentProcessId(int processId)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // /proc/<id>/stat: "<id> (<name>) <state> <parent id> ..."
                var stat = File.ReadAllText($"/proc/{processId}/stat");
                return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }

            using (var searcher = new ManagementObjectSearcher($"Select ParentProcessId From Win32_Process Where ProcessId={processId}"))
            {
                return Convert.ToInt32(searcher.Get().OfType<ManagementObject>().First()["ParentProcessId"]);
            }
        }
    }
}
