using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core
{
    /// <summary>Runs an action and gives a completed task, for overrides that have nothing to await.</summary>
    public static class FakeTask
    {
        public static Task Yield(Action action)
        {
            action();
            return Task.CompletedTask;
        }
    }

    /// <summary>Hands out ids unique in this process (window ids of the tabs).</summary>
    public sealed class IdProvider
    {
        private int _last;

        public static IdProvider Instance { get; } = new IdProvider();

        public string Next => Interlocked.Increment(ref _last).ToString();
    }

    public static class RepositoryUtilities
    {
        /// <summary>The host part of a URL (the URL itself when it is not absolute).</summary>
        public static string GetUrlDomain(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host.ToLowerInvariant() : url;
        }
    }
}
