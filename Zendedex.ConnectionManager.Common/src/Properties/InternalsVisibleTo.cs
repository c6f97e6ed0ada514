using System.Runtime.CompilerServices;

// The other assemblies read their hidden strings through this assembly's own string-table reader (namespace A).
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.LocalStorage")]
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.ExternalStorage")]
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.SecretServer")]
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Core")]
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Wpf")]
[assembly: InternalsVisibleTo("ProcessMonitor")]
