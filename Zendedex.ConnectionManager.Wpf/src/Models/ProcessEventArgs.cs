/*
 * Holds the values that describe one process event. It is a struct, so it is copied whenever it is
 * passed.
 */
namespace Zendedex.ConnectionManager.Wpf.Models
{
    public struct ProcessEventArgs
    {
        public int ProcessId;

        public int ParentProcessId;

        /// <summary>
        /// Only code in this assembly can set the path and the session id. The other members are
        /// public fields.
        /// </summary>
        public string ExecutablePath { get; internal set; }

        public string ProcessName;

        public int SessionId { get; internal set; }
    }
}
