/*
 * Puts the WPF main window into a wait state and takes it out again for the platform-neutral base
 * manager. Activation shows the wait cursor and disables the window. Deactivation undoes both and
 * gives keyboard focus back to the element that had it. Both calls run on the UI dispatcher
 * thread, directly when already on it and through InvokeAsync otherwise. focusedControl carries
 * the focused element from DisableInput to EnableInput, and it is only recorded when a Grid named
 * MainGrid exists in the main window.
 */
namespace Zendedex.ConnectionManager.Wpf
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Zendedex.ConnectionManager.Core.Managers;

    public class AppWaitStateManager : AppWaitStateManagerBase
    {
        /// <summary>
        /// Set by DisableInput and never cleared, so a later EnableInput can restore an element
        /// remembered from an earlier wait state.
        /// </summary>
        private IInputElement focusedControl;

        public AppWaitStateManager() { }

        /// <summary>
        /// Activates the wait state on target platform.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        protected override async Task ActivateAppWaitStateOnTargetPlatform()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                DisableInput();
            }
            else
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    DisableInput();
                });
            }
        }

        /// <summary>
        /// Deactivates the wait state on target platform.
        /// </summary>
        /// <returns>The <see cref="Task"/>.</returns>
        protected override async Task DeactivateAppWaitStateOnTargetPlatform()
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                EnableInput();
            }
            else
            {
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    EnableInput();
                });
            }
        }

        private void DisableInput()
        {
            // OverrideCursor applies the wait cursor to the whole application. UpdateCursor makes
            // it show at once instead of on the next mouse move.
            Mouse.OverrideCursor = Cursors.Wait;
            Mouse.UpdateCursor();
            Application.Current.MainWindow.IsEnabled = false;
            if (FindChild<Grid>(Application.Current.MainWindow, "MainGrid") != null)
            {
                // Focus is recorded only when MainGrid exists, because EnableInput restores focus
                // within that grid.
                focusedControl = Keyboard.FocusedElement;
            }
        }

        private void EnableInput()
        {
            Mouse.OverrideCursor = null;
            Mouse.UpdateCursor();
            Application.Current.MainWindow.IsEnabled = true;
            Grid mainGrid = FindChild<Grid>(Application.Current.MainWindow, "MainGrid");
            if (mainGrid != null && focusedControl != null)
            {
                FocusManager.SetFocusedElement(mainGrid, focusedControl);
                // Focus is set both logically within MainGrid's focus scope and as keyboard focus.
                // The result of Keyboard.Focus is not checked.
                var isfocused = Keyboard.Focus(focusedControl);
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element of type T with the
        /// given Name, or null. An empty name matches the first element of type T. Each child's
        /// subtree is searched before its later siblings.
        /// </summary>
        static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            T foundChild = null;
            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typedChild)
                {
                    if (string.IsNullOrEmpty(childName))
                    {
                        foundChild = child as T;
                        break;
                    }

                    if (child is FrameworkElement frameworkElement && frameworkElement.Name == childName)
                    {
                        foundChild = child as T;
                        break;
                    }
                }
                
                if (foundChild != null)
                {
                    break;
                }

                foundChild = FindChild<T>(child, childName);
            }
            return foundChild;
        }
    }
}
