/*
 * Tracks an expiry point as a wall-clock start time plus stopwatch-measured elapsed time, and
 * restarts both on each RefreshExpiry call.
 */
using System;
using System.Diagnostics;
using Task = System.Threading.Tasks.Task;

namespace Mappings
{
    internal class ElapsedTimer : ISecretExpiryTracker
    {
        private Int64 startTicks;

        private readonly Stopwatch stopwatch = new Stopwatch();

        public Task RefreshExpiry()
        {
            startTicks = DateTime.UtcNow.Ticks;
            stopwatch.Reset();
            stopwatch.Start();
            return Task.FromResult(0);
        }

        /// <summary>
        /// Before any refresh this is 0; a refresh at T read five seconds later gives T plus
        /// 50,000,000 ticks.
        /// </summary>
        public Int64 ExpiryTicks => startTicks + stopwatch.Elapsed.Ticks;
    }
}
