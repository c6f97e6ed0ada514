using System.Runtime.CompilerServices;

// The tests drive the internal storages, readers and reports directly.
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Tests")]
