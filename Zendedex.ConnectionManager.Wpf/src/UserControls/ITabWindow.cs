/*
 * Contract for a window that hosts a TabControl and takes part in dragging tabs, with a tab-zone
 * hit test and callbacks for dragging over and dropping.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    public interface ITabWindow
    {
        HwndSource Source { get; }
        TabControl TabControl { get; }
        bool IsGroupWindow   { get; set; }

        bool IsDraggingOverTabZone(Point mousePosition);
        bool ProcessDraggingOver(Point mousePosition);
        bool ProcessDroppingOn(ITabWindow window, Point mousePosition);
        void ProcessDroppingOver(Point mousePosition);
        void ProcessDroppingAfter();

        /// <summary>
        /// Receives whether the drag finished with a drop, and the final mouse position.
        /// </summary>
        void OnDraggingEnded(bool dropped, Point mousePosition);
    }
}
