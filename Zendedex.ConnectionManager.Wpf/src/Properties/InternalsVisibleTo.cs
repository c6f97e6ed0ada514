using System.Runtime.CompilerServices;

// The tests reach the classes AppSetup registers that are internal (EncryptionAlgorythm) and the user settings;
// the console front end registers the same non-WPF services.
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Tests")]
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Console")]
