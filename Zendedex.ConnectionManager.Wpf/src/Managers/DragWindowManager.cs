/*
 * Tracks the tab windows that take part in tab drag-and-drop and routes each drag step to the
 * registered window under the mouse. Windows join through Register and leave through Unregister or
 * automatically when they close, and that registration list is the only state the methods share.
 * DragMoving, DragDrop and DragCancel each find a target by walking the Win32 z-order below the
 * dragged window and taking the first registered window whose rectangle contains the mouse point.
 * The finder methods search the same list by a tab view model's tag or by a group id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MvvmCross.Logging;
using MvvmCross.Platforms.Wpf.Views;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Wpf.UserControls;
using Zendedex.ConnectionManager.Wpf.Utills;
using static Zendedex.ConnectionManager.Wpf.Utills.WinapiUtils.User32;

namespace Zendedex.ConnectionManager.Wpf.Managers
{
    public class DragWindowManager : IDragWindowManager
    {
        /// <summary>
        /// Kept in registration order, which decides which window the tag and group-id searches
        /// return first; duplicates are kept out by Register.
        /// </summary>
        private List<ITabWindow> draggableWindows = new List<ITabWindow>();

        private readonly IMvxLog log;

        public DragWindowManager(IMvxLogProvider mvxLogProvider)
        {
            log = mvxLogProvider.GetLogFor<DragWindowManager>();
        }

        /// <summary>
        /// Register a window as draggable.
        /// </summary>
        /// <param name="window">The window to register</param>
        public void Register(ITabWindow window)
        {
            log.Debug(nameof(Register) + (window as Window)?.Title);
            // The Contains check stops a second Closed subscription, so a window is unregistered
            // exactly once when it closes.
            if (!draggableWindows.Contains(window))
            {
                draggableWindows.Add(window);
                (window as Window).Closed += DragWindowManager_Closed;
            }
        }

        /// <summary>
        /// Unregister a dragable window.
        /// </summary>
        /// <param name="window">The window to unregister</param>
        public void Unregister(ITabWindow window)
        {
            log.Debug(nameof(Unregister) + (window as Window)?.Title);
            if (draggableWindows.Contains(window))
            {
                draggableWindows.Remove(window);
            }
        }

        /// <summary>
        /// Runs when a registered window closes, so the list never holds closed windows that a drag
        /// could target.
        /// </summary>
        private void DragWindowManager_Closed(object sender, EventArgs e)
        {
            var window = sender as ITabWindow;
            if (window != null)
            {
                Unregister(window);
            }
        }

        /// <summary>
        /// Walks the windows below the dragged one in z-order, from the nearest downward, so the
        /// topmost registered window containing the point wins; unregistered windows covering the
        /// point do not stop the walk.
        /// </summary>
        private ITabWindow FindTargetWindow(ITabWindow window, Point mousePosition)
        {
            // Without a native handle there is no starting point in the z-order, so the search
            // cannot run.
            if (window.Source == null)
            {
                throw new Exception($"{nameof(window.Source)} is null.");
            }
            ITabWindow targetWindow = null;
            IntPtr wndFromPoint = GetWindow(window.Source.Handle, (uint)GetWindow_Cmd.GW_HWNDNEXT);
            while (wndFromPoint != IntPtr.Zero)
            {
                RECT groupWindowRect = new RECT();
                // GetWindowRect reports screen coordinates, so mousePosition must be in screen
                // pixels for the containment test to mean anything.
                if (GetWindowRect(wndFromPoint, ref groupWindowRect) != IntPtr.Zero)
                {
                    if (IsPointInsideRect(mousePosition, groupWindowRect))
                    {
                        foreach (ITabWindow wnd in draggableWindows)
                        {
                            if (wnd != null && wndFromPoint == wnd.Source.Handle)
                            {
                                // Clearing the handle ends the outer walk once a registered window
                                // matches, so lower windows are not examined.
                                targetWindow = wnd; wndFromPoint = IntPtr.Zero;
                                break;
                            }
                        }
                    }
                }
                wndFromPoint = GetWindow(wndFromPoint, (uint)GetWindow_Cmd.GW_HWNDNEXT);
            }
            return targetWindow;
        }

        /// <summary>
        /// Called when dragging is dragged.
        /// </summary>
        /// <param name="window">The window being dragged</param>
        /// <param name="mousePosition">The current mouse position</param>
        public void DragMoving(ITabWindow window, Point mousePosition)
        {
            // A group window being dragged gets no drop feedback here; only ordinary windows can
            // be merged into another.
            if (!window.IsGroupWindow)
            {
                var target = FindTargetWindow(window, mousePosition);
                if (target != null)
                {
                    if (target.IsGroupWindow)
                    {
                        // A group window accepts the dragged window only if none of its tabs hosts
                        // a view whose DataContext is an SSH session view model.
                        if (window.TabControl.Items.OfType<TabItem>().ToList().All(
                            i => !(i.Content is MvxWpfView v && v.DataContext is ISshSessionViewModel)))
                        {
                            if (target.ProcessDraggingOver(mousePosition))
                            {
                                log.Debug(nameof(Unregister) + (window as Window)?.Title + " is over group window.");
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Any ordinary window under the mouse is offered the drag, and the method
                        // returns whether or not the target accepted it.
                        if (target.ProcessDraggingOver(mousePosition))
                        {
                            log.Debug(nameof(Unregister) + (window as Window)?.Title + " is over normal window.");
                            return;
                        }
                        log.Debug(nameof(Unregister) + (window as Window)?.Title + " and others are not mactched.");
                        return;
                    }
                }
                else
                {
                    // With no registered window under the mouse, highlights left over from an
                    // earlier target are cleared.
                    ResetDragEffects();
                }
            }
        }

        public void DragDrop(ITabWindow window, Point mousePosition)
        {
            var target = FindTargetWindow(window, mousePosition);
            // A drop counts as successful only when a target exists and it accepts the window;
            // target is then known to be non-null in the later call.
            bool result = target != null && target.ProcessDroppingOn(window, mousePosition);
            log.Debug("DragDrop of {0} finished, {1}", (window as Window)?.Title ?? string.Empty, result);
            // The dragged window learns the outcome before the target runs its post-drop step, and
            // all effects are cleared last.
            window.OnDraggingEnded(result, mousePosition);
            if (result) { target.ProcessDroppingAfter(); }
            ResetDragEffects();
        }

        public void DragCancel(ITabWindow window, Point mousePosition)
        {
            var target = FindTargetWindow(window, mousePosition);
            // The target is sent one more drag-over at the cancel point before the dragged window
            // is told the drag failed and effects are reset.
            target?.ProcessDroppingOver(mousePosition);
            log.Debug("DragCancel of {0} finished, False", (window as Window)?.Title ?? string.Empty);
            window.OnDraggingEnded(false, mousePosition);
            ResetDragEffects();
        }

        /// <summary>
        /// Only tab controls of type DragSupportTabControl carry a drag effect, so other windows
        /// are left untouched.
        /// </summary>
        private void ResetDragEffects()
        {
            foreach (ITabWindow wnd in draggableWindows)
            {
                if (wnd.TabControl is DragSupportTabControl)
                {
                    (wnd.TabControl as DragSupportTabControl).DragEffect = TabHeaderEffects.None;
                }
            }
        }

        /// <summary>
        /// Determines is the given point is inside rectangle.
        /// </summary>
        private bool IsPointInsideRect(Point point, RECT rect)
        {
            // Edges are inclusive: for a rectangle with left 0 and right 100, a point at X 100
            // counts as inside.
            return point.X >= rect.left && point.X <= rect.right && point.Y >= rect.top && point.Y <= rect.bottom;
        }

        /// <summary>
        /// Returns the first registered window with a tab whose view model tag equals the given
        /// tag, or null if none matches.
        /// </summary>
        public ITabWindow FindWindowBySessionTag(string tag)
        {
            log.Debug($"{nameof(FindWindowBySessionTag)} - {tag } -> check all  {draggableWindows.Count} windows in cache...");
            foreach (var draggable in draggableWindows)
            {
                if (draggable.TabControl != null)
                {
                    foreach (TabItem item in draggable.TabControl.Items)
                    {
                        // Tabs whose content is not a FrameworkElement or whose DataContext is not
                        // a tab view model are skipped.
                        var vm = ((item.Content as FrameworkElement)?.DataContext as ITabViewModel);
                        if (vm != null)
                        {
                            if (vm.Tag == tag)
                            {
                                return draggable;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as by tag, but matches the group id of a secret group view model; items that
        /// are not TabItems are skipped by the as casts.
        /// </summary>
        public ITabWindow FindWindowByGroupId(string id)
        {
            log.Debug($"{nameof(FindWindowByGroupId)} - {id } -> check all windows in cache...");
            foreach (var draggable in draggableWindows)
            {
                if (draggable.TabControl != null)
                {
                    foreach (var item in draggable.TabControl.Items)
                    {
                        var vm = (((item as TabItem)?.Content as FrameworkElement)?.DataContext as ISecretGroupViewModel);
                        if (vm != null)
                        {
                            if (vm.Group.Id == id)
                            {
                                return draggable;
                            }
                        }
                    }
                }
            }

            return null;
        }
    }
}
