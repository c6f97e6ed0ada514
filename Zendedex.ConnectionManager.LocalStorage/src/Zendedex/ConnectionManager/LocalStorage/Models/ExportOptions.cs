namespace Zendedex.ConnectionManager.LocalStorage.Models
{
    /// <summary>
    /// Options of an export: whether passwords are written to the file.
    /// </summary>
    public class ExportOptions
    {
        public bool ExportPassword { get; set; }
    }
}
