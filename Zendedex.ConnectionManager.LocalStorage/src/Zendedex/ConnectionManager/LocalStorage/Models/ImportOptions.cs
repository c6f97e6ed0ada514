namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// Options of an import from an export file (none are read by the import yet).
    /// </summary>
    public class ImportOptions
    {
    }
}
