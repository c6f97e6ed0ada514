/*
 * Dialog result plus flags to skip the backup or export passwords, and the chosen backup file.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class BackupLocalConnectionsResponse : DialogResultResponse
    {
        public bool ContinueWithoutBackup { get; set; }
        public bool IsExportPassword { get; set; }
        public string BackupFile { get; set; }
    }
}
