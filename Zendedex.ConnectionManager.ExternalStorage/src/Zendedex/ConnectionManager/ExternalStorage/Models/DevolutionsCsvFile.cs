/*
 * Import settings type for Devolutions CSV files that adds nothing to StorageSettings.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    public class DevolutionsCsvFile : StorageSettings
    {
    }
}
