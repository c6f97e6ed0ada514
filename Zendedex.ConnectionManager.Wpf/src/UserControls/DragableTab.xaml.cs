/*
 * A window holding one DragSupportTabControl, which is created in code and placed in dragGrid.
 * CreateTabWindow sizes and positions a new instance, adds the given control as its only tab
 * content, shows it and returns it.
 */
using System.Windows;
using System.Windows.Controls;
using Zendedex.ConnectionManager.Wpf.Views.Sessions;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for DragableTab.xaml
    /// </summary>
    public partial class DragableTab : Window
    {
        private DragSupportTabControl tabCtrl;

        public DragableTab()
        {
            InitializeComponent();
            tabCtrl = new DragSupportTabControl();
            dragGrid.Children.Add(tabCtrl);            
        }

        public void AddTabItem(Control content)
        {
            Control tt = new Control();
            tt = content;
            tabCtrl.Items.Add(tt);
        }

        public static DragableTab CreateTabWindow(double left, double top, double width, double height, Control tabItem)
        {
            DragableTab wnd = new DragableTab();
            wnd.Width = width;
            wnd.Height = height;
            wnd.Left = left;
            wnd.Top = top;
            // Manual placement makes the window use the Left and Top set above instead of choosing
            // its own position.
            wnd.WindowStartupLocation = WindowStartupLocation.Manual;
            wnd.AddTabItem(tabItem as UserControl);
            wnd.Show();
            return wnd; 
        }
    }
}
