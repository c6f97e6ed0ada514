using System.Runtime.CompilerServices;

// The tests reach the client and the classes the module registers (internal, in namespace Mappings).
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Tests")]
