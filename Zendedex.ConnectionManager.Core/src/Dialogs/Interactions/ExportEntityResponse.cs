/*
 * Dialog result plus whether to export passwords and the target path.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public class ExportEntityResponse : DialogResultResponse
    {       
        public bool IsExportPassword { get; set; }
        public string Path { get; set; }
    }
}
