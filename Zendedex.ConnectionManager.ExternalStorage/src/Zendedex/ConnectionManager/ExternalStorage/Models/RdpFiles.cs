/*
 * Import settings for .rdp files; RdpFileStorage takes its paths from Files.
 */
namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    public class RdpFiles : StorageSettings
    {
    }
}
