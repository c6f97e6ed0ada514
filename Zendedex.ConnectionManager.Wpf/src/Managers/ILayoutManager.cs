namespace Zendedex.ConnectionManager.Wpf.Managers
{
    using System.Drawing;
    using UserControls;

    /// <summary>
    /// ILayoutManager
    /// </summary>
    public interface ILayoutManager
    {
        /// <summary>
        /// The get tab content area size.
        /// </summary>
        /// <param name="tabControl">The tab control.</param>
        Rectangle GetTabContentAreaSize(DragSupportTabControl tabControl = null);
    }
}
