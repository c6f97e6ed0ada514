/*
 * Two enums that name a tab header's drag role and its drop position.
 */
namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    public enum TabHeaderEffects
    {
        None,
        DragArea,
        DropArea
    }

    public enum TabHeaderDropEffects
    {
        None,
        DropBefore,
        DropAfter
    }
}
