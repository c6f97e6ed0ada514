/*
 * A TabControl that lets the user pull the selected session tab out into its own window, or drag
 * the whole window when only one tab is left. On Loaded it finds a panel named "HeaderPanel" in
 * its visual tree and hooks that panel's mouse events. Button-down records a start point.
 * Mouse-move marks the selected tab as a candidate once the pointer passes the system drag
 * distance over it. Mouse-leave with the button still down detaches the session host and queues
 * DetachTabItem, which opens a TabWindow at the cursor and removes the tab. The candidate is
 * cleared on button-up, on selection change and after queuing, so a detach needs a press, a move
 * and a leave in one gesture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.Utills;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    public class DragSupportTabControl : TabControl
    {
        #region DragEffectProperty
        /// <summary>
        /// DragEffect Dependency Property
        /// </summary>
        public static readonly DependencyProperty DragEffectProperty =
            DependencyProperty.Register("DragEffect", typeof(TabHeaderEffects), typeof(DragSupportTabControl));

        /// <summary>
        /// Gets or sets the DragEffect property.  This dependency property defines which effects to use when a tab is dragged.
        /// </summary>
        public TabHeaderEffects DragEffect
        {
            get { return (TabHeaderEffects)GetValue(DragEffectProperty); }
            set { SetValue(DragEffectProperty, value); }
        }
        #endregion
     
        /// <summary>
        /// Set when a detach is queued in HeaderPanel_MouseLeave and cleared in DetachTabItem once
        /// the new window exists; while it is true, mouse moves pick no new candidate.
        /// </summary>
        public bool IsDetachingTab { get; private set; }
        public Panel HeaderPanel { get; private set; }
        /// <summary>
        /// Press point in this control's coordinates, compared with each move to measure how far
        /// the pointer has travelled.
        /// </summary>
        private Point moveStartPosition;
        /// <summary>
        /// Tab picked for detaching; it is non-null only between crossing the drag distance and
        /// leaving the header panel, releasing the button or changing the selection.
        /// </summary>
        private TabItem tabItemToDetach = null;

        public DragSupportTabControl()
        {
            this.Focusable = false;
            this.Loaded += DragSupportTabControl_Loaded;            
        }        

        public void DragSupportTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The control's template must supply a panel named HeaderPanel, otherwise loading
            // throws.
            HeaderPanel = Utills.WpfUtils.FindChild<Panel>(this, "HeaderPanel");
            if (HeaderPanel == null)
                throw new Exception("HeaderPanel panel not found");

            // Preview (tunneling) events are used for the button so the press point and the reset
            // are seen before the tab headers handle the click themselves.
            HeaderPanel.PreviewMouseLeftButtonDown += HeaderPanel_PreviewMouseLeftButtonDown;
            HeaderPanel.PreviewMouseLeftButtonUp += HeaderPanel_PreviewMouseLeftButtonUp;
            HeaderPanel.MouseMove += HeaderPanel_MouseMove;
            HeaderPanel.MouseLeave += HeaderPanel_MouseLeave;
        }

        #region MouseMove

        public void HeaderPanel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            moveStartPosition = e.GetPosition(this);
        }

        private void HeaderPanel_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tabItemToDetach = null;
        }

        public void HeaderPanel_MouseMove(object sender, MouseEventArgs e)
        {
            // Offset from the press point; for example, a press at (10,5) and a pointer at (16,5)
            // give X = 6, which counts as a drag if it reaches MinimumHorizontalDragDistance.
            Vector diagonalAmount = e.GetPosition(this) - moveStartPosition;

            // A candidate is only chosen when no detach is pending and none is chosen yet, so
            // later moves in the same press change nothing.
            if (IsDetachingTab == false && tabItemToDetach == null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    TabItem selectedTab = this.SelectedItem as TabItem;
                    if (selectedTab != null)
                    {
                        if (selectedTab.IsMouseOver == true)
                        {
                            // Only tabs whose content element has an ISessionViewModel as
                            // DataContext can be dragged out.
                            if (selectedTab.Content is FrameworkElement model && model.DataContext is Core.ViewModels.Sessions.ISessionViewModel sessionView)
                            {
                                // Sessions that have a Group are never dragged out here.
                                if (sessionView.Group == null)
                                {
                                    // With a single tab there is nothing to detach from, so
                                    // dragging the header moves the whole window; DragMove returns
                                    // when the button is released.
                                    if (Items.Count == 1)
                                    {
                                        Window wnd = Window.GetWindow(this);
                                        if (wnd != null)
                                        {
                                            wnd.DragMove();
                                        }
                                    }
                                    else if (Math.Abs(diagonalAmount.X) >= SystemParameters.MinimumHorizontalDragDistance
                                        || Math.Abs(diagonalAmount.Y) >= SystemParameters.MinimumVerticalDragDistance)
                                    {
                                        // Only marks the tab; the actual detach waits until the
                                        // pointer leaves the header panel.
                                        tabItemToDetach = selectedTab;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void HeaderPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (tabItemToDetach != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // WinForms MousePosition is in screen device pixels, unlike the
                    // element-relative WPF positions above; DetachTabItem converts it to
                    // device-independent units.
                    System.Drawing.Point curPos = System.Windows.Forms.Control.MousePosition;

                    //Prior to detaching from the separate window, detach the host from the tabitem's content so that prevents crashing of the session
                    if (tabItemToDetach.Content is IMvxSessionView sessionWindow)
                        sessionWindow.DetachSessionControl();

                    // Set before queuing so that moves arriving before the queued call runs cannot
                    // pick a second tab.
                    IsDetachingTab = true;
                    // BeginInvoke runs the detach after the current mouse event has finished, so
                    // the tab is removed from Items outside this handler.
                    this.Dispatcher.BeginInvoke((Action<TabItem, Point>)DetachTabItem,
                                                tabItemToDetach,
                                                new Point(curPos.X, curPos.Y));
                    tabItemToDetach = null;
                    e.Handled = true;
                }
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // A candidate picked on one tab must not survive a switch to another tab.
            tabItemToDetach = null;
            base.OnSelectionChanged(e);
        }
        #endregion

        private void DetachTabItem(TabItem tabItem, Point mousePosition)
        {
            // Converts device pixels to device-independent units; at 150% scaling M11 is 1.5, so a
            // screen X of 900 becomes 600. This needs the control to be attached to a presentation
            // source.
            PresentationSource source = PresentationSource.FromVisual(this);
            mousePosition.X = mousePosition.X / source.CompositionTarget.TransformToDevice.M11;
            mousePosition.Y = mousePosition.Y / source.CompositionTarget.TransformToDevice.M22;

            // The new window takes this control's current size, with its top-left corner at the
            // cursor.
            TabWindow wnd = TabWindow.CreateTabWindow(mousePosition.X,
                                                      mousePosition.Y,
                                                      this.ActualWidth,
                                                      this.ActualHeight,
                                                      tabItem,false,false);

            // The tab is removed and the window shown only when CreateTabWindow returns a window;
            // otherwise the tab stays in place.
            if (wnd != null)
            {
                this.Items.Remove(tabItem);
                IsDetachingTab = false;
                wnd.Show(true);
            }
        }

        /// <summary>
        /// Moves source to target's index in target's parent TabControl and selects it. For
        /// example, with items A,B,C, moving A onto C removes A to give B,C and then inserts it at
        /// 2 to give B,C,A. Null or identical tabs return false.
        /// </summary>
        private bool SwapTabItems(TabItem source, TabItem target)
        {
            if (source == null || target == null)
                return false;

            if (target.Equals(source) == false)
            {
                TabControl tabControl = target.Parent as TabControl;
                int sourceIndex = tabControl.Items.IndexOf(source);
                int targetIndex = tabControl.Items.IndexOf(target);
                tabControl.Items.Remove(source);
                tabControl.Items.Insert(targetIndex, source);
                tabControl.SelectedIndex = targetIndex;
                return true;
            }
            return false;
        }
    }
}
