/*
 * Bit flags for toolbar commands, with each single command on its own power of two, so groups
 * combine and test with bitwise OR and AND.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public enum ToolbarCommandsVisibility
    {
        Connect = 1,
        LaunchGroup = 2,
        Edit = 4,
        Cut = 8,
        Copy = 16,
        Export = 32,
        Delete = 64,
        // Groups the core (009) names.
        None = 0,
        /// <summary>
        /// Equals 3, Connect (1) plus LaunchGroup (2).
        /// </summary>
        OpenCommands = Connect | LaunchGroup,
        EditCommand = Edit,
        CopyCutPasteCommands = Cut | Copy,
        CreateSshGroupCommand = 128
    }
}
