using System.Runtime.CompilerServices;

// The tests build the console's container through its own registrations.
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Tests")]
