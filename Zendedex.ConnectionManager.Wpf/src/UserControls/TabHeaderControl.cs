/*
 * A tab header control that exposes a DropEffect dependency property for its drop hover styling
 * and toggles a tab's full screen mode on a double left click. The click handler reads the tab
 * view model from the DataContext of the Grid or Border that raised the event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zendedex.ConnectionManager.Core.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    public partial class TabHeaderControl : UserControl
    {
        //DP for the drop effects
        public static readonly DependencyProperty DropEffectProperty = DependencyProperty.Register(
            @"DropEffect", typeof(TabHeaderDropEffects), typeof(TabHeaderControl)
        );

        public TabHeaderControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The tab scrollviewer drop hover effect
        /// </summary>
        public TabHeaderDropEffects DropEffect
        {
            // No metadata is registered, so before any set this returns the enum's default value.
            get { return (TabHeaderDropEffects)GetValue(DropEffectProperty); }
            set { SetValue(DropEffectProperty, value); }
        }

        /// <summary>
        /// Event handler for double click (enter/exit full screen)
        /// </summary>
        private void Main_border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Fullscreen mode
            if (e.ClickCount == 2)
            {
                //Check which tab has been pressed
                var tab = (sender as Grid)?.DataContext as ITabViewModel
                    ?? (sender as Border)?.DataContext as ITabViewModel;

                // The tab is null when the sender is neither a Grid nor a Border, or when its
                // DataContext is not an ITabViewModel; then nothing is executed.
                if (tab != null)
                {
                    // IsInFullScreen chooses the command, so repeated double clicks alternate; a
                    // null command is skipped.
                    if (tab.IsInFullScreen)
                    {
                        tab.ExitFullScreenModeCommand?.Execute();
                    }
                    else
                    {
                        tab.EnterFullScreenModeCommand?.Execute();
                    }
                }

                // Every double click is marked handled, even one with no tab, while single clicks
                // keep routing.
                e.Handled = true;
            }
        }
    }
}
