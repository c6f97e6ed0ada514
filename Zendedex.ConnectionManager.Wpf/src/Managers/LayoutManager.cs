/*
 * Finds the size, in device pixels, of the area where tab content is shown. When no control is
 * passed, it looks up the main window's tab control by name and reads its DPI scale. It then
 * returns the scaled size of the first tab content that has been laid out, or 1024x768 if none
 * has.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Zendedex.ConnectionManager.Wpf.Utills;
using Zendedex.ConnectionManager.Wpf.UserControls;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    /// <summary>
    /// Layout manager that helps to manage positioning of forms
    /// </summary>
    internal sealed class LayoutManager : ILayoutManager
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public LayoutManager()
        {
        }

        /// <summary>
        /// Calculates size and position of a desktop area for application window
        /// </summary>
        /// <param name="tabCtl">Drag-supported tab control</param>
        public Rectangle GetTabContentAreaSize(DragSupportTabControl tabCtl = null)
        {
            if (tabCtl == null)
            {
                tabCtl = WpfUtils.FindChild<DragSupportTabControl>(Application.Current.MainWindow, "AppTabControl");
            }
            // If the control is not attached to a presentation source, the lookup below throws,
            // the catch swallows it, and the scale stays 1.0.
            var scale = 1.0;
            try
            {
                // Get the current scale.
                scale = PresentationSource.FromVisual(tabCtl).CompositionTarget.TransformToDevice.M11;
            }
            catch
            {
                
            }
            foreach (var item in tabCtl.Items)
            {
                TabItem item1 = item as TabItem;
                if (item1 != null)
                {
                    if ((item1.Content != null))
                    {
                        FrameworkElement content = item1.Content as FrameworkElement;
                        if (content != null)
                        {
                            // Tabs whose content has not been measured yet report a zero size and
                            // are skipped.
                            if (content.ActualHeight > 0 && content.ActualWidth > 0)
                            {
                                // The horizontal scale M11 is applied to both dimensions, and the
                                // origin is always 0,0. Example: 800x600 at scale 1.5 gives
                                // 1200x900.
                                return new Rectangle(0, 0, (int)(content.ActualWidth * scale), (int)(content.ActualHeight * scale));
                            }
                        }
                    }
                }
            }
            // Fallback used when no tab content has a size yet.
            return new Rectangle(0, 0, 1024, 768);
        }
    }
}
