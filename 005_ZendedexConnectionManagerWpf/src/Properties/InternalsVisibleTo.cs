using System.Runtime.CompilerServices;

// The tests reach the classes AppSetup registers that are internal (EncryptionAlgorythm) and the user settings.
[assembly: InternalsVisibleTo("Zendedex.ConnectionManager.Tests")]
