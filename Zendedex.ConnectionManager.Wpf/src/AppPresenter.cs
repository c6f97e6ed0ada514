/*
 * Presents MvvmCross views in a WPF application and extends the standard presenter with two custom
 * placements: views marked with GridPresentationAttribute replace the contents of a named Grid,
 * and views marked with TabPresentationAttribute become TabItems. Tab requests are routed by their
 * data context: secret groups open a new TabWindow, grouped non-general sessions go into the
 * window found for their group, and everything else goes into a tab control in the main or target
 * window. Each shown tab view is recorded against its view model in the views map, and
 * CloseContentView uses that map to find, close and remove the tab. While a tab is being placed,
 * the app wait state is deactivated and then restored with the scope it returned.
 */
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.UserControls;
using Zendedex.ConnectionManager.Wpf.Utills;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models.Groups;

namespace Zendedex.ConnectionManager.Wpf
{
    public class AppPresenter : MvxWpfViewPresenter
    {
        /// <summary>
        /// Kept so that attributes with ShowInMainWindow can target the control the presenter was
        /// built with.
        /// </summary>
        private readonly ContentControl mainWindowControl;
        /// <summary>
        /// Maps each tab view model to the view shown for it; filled by both tab show paths and
        /// read by CloseContentView to find the view to close.
        /// </summary>
        private readonly Dictionary<IMvxViewModel, FrameworkElement> views = new Dictionary<IMvxViewModel, FrameworkElement>();

        public AppPresenter(ContentControl contentControl) : base(contentControl)
        {
            mainWindowControl = contentControl;            
        }
        
        /// <summary>
        /// Resolved from the IoC container on every access rather than cached.
        /// </summary>
        public ISessionManager SessionManager
        {
            get { return Mvx.IoCProvider.GetSingleton<ISessionManager>(); }
        }

        public ISecretGroupManager SecretGroupManager
        {
            get { return Mvx.IoCProvider.GetSingleton<ISecretGroupManager>(); }
        }

        protected override Task<bool> ShowContentView(FrameworkElement element, MvxContentPresentationAttribute attribute,
            MvxViewModelRequest request)
        {
            return base.ShowContentView(element, attribute, request);
        }

        public override void RegisterAttributeTypes()
        {
            // Custom attribute actions are added before the base registration; Dictionary.Add
            // throws if this method runs twice and the same attribute type is already present.
            this.AttributeTypesToActionsDictionary.Add(typeof(GridPresentationAttribute),
                new MvxPresentationAttributeAction()
                {
                    ShowAction = (viewType, attribute, request) =>
                    {
                        // The view is created from the request here, so the view model is bound as
                        // its DataContext before the grid placement runs.
                        var frameworkElement = base.WpfViewLoader.CreateView(request);
                        return this.ShowContentViewInGrid(frameworkElement,
                            (GridPresentationAttribute)attribute, request);
                    },
                    CloseAction = (viewModel, attribute) => { return this.CloseContentView(viewModel); },                    
                });

            this.AttributeTypesToActionsDictionary.Add(typeof(TabPresentationAttribute),
                new MvxPresentationAttributeAction()
                {
                    ShowAction = (viewType, attribute, request) =>
                    {
                        var frameworkElement = base.WpfViewLoader.CreateView(request);
                        // ShowContentViewInApp decides from the view's DataContext which window
                        // and tab control receive the view.
                        return this.ShowContentViewInApp(frameworkElement,
                            (TabPresentationAttribute)attribute, request);
                    },
                    CloseAction = (viewModel, attribute) => { return this.CloseContentView(viewModel); },
                });

            base.RegisterAttributeTypes();
        }

        protected override async Task<bool> ShowWindow(FrameworkElement element,
            MvxWindowPresentationAttribute attribute, MvxViewModelRequest request)
        {
            if (await base.ShowWindow(element, attribute, request))
            {
                var window = element is Window ? element as Window : Application.Current.MainWindow;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries three places in turn: a window whose view model is toClose, then content held in a
        /// window's element stack, and finally the tabs tracked in the views map.
        /// </summary>
        public override async Task<bool> Close(IMvxViewModel toClose)
        {
            if (this.FrameworkElementsDictionary.Any(item => (item.Key as IMvxWpfView)?.ViewModel == toClose))
            {
                if (await CloseWindow(toClose))
                {
                    return true;
                }
            }

            // Content hosted inside a window's element stack is closed by the base presenter, not
            // by the tab logic below.
            if (this.FrameworkElementsDictionary.Any(item => item.Value.Any(element => (element as IMvxWpfView)?.ViewModel == toClose)))
            {
                if (await base.CloseContentView(toClose))
                {
                    return true;
                }
            }

            // Falls through to the tab-aware override, which returns false when the view model is
            // not tracked.
            return await CloseContentView(toClose);
        }

        /// <summary>
        /// Closes a tracked tab view model and removes its TabItem. It returns false for untracked
        /// view models and for those that are not ITabViewModel, and throws when the view type
        /// lacks TabPresentationAttribute.
        /// </summary>
        protected override Task<bool> CloseContentView(IMvxViewModel toClose)
        {
            if (!views.ContainsKey(toClose))
            {
                return Task.FromResult(false);
            }

            var tabModel = toClose as ITabViewModel;
            if (tabModel != null)
            {
                var view = views[toClose];
           

                var attribute = view.GetType().GetCustomAttributes()
                    .Where(a => a is TabPresentationAttribute).Select(a => a as TabPresentationAttribute)
                    .FirstOrDefault();
                if (attribute == null)
                {
                    throw new InvalidOperationException($"TabPresenterAttribute missing from view {view.GetType().Name}");
                }

                // The view model is closed before its TabItem leaves the tab control.
                tabModel.Close();

                // A context tab is shared by many view models, so it stays in the tab control;
                // only its view model is closed.
                if (!attribute.ContextTab)
                {
                    // Only windows implementing ITabWindow are handled; the tab is matched by
                    // comparing its Tag with the view model's Tag.
                    var tabWindow = Window.GetWindow(view) as ITabWindow;
                    if (tabWindow != null)
                    {
                        var tabItem = tabWindow.TabControl.Items.OfType<TabItem>().FirstOrDefault(t => t.Tag?.ToString() == tabModel.Tag);
                        if (tabItem != null)
                        {
                            var oldItems = new List<TabItem>();
                            // An empty SelectionChanged event is prepared only when the closed tab
                            // was not selected. In that case the selected item stays the same, so
                            // this event is raised by hand afterwards to let selection handlers
                            // run.
                            var selectionChangedEventArgs = !tabItem.IsSelected ? new SelectionChangedEventArgs(Selector.SelectionChangedEvent, oldItems, oldItems) : null;
                            var beforeIndex = tabWindow.TabControl.SelectedIndex;
                            // TabItems are their own containers, so this is the tab's position in
                            // Items, captured before removal so the selection can be adjusted.
                            var tabIndex = tabWindow.TabControl.ItemContainerGenerator.IndexFromContainer(tabItem);
                            tabWindow.TabControl.Items.Remove(tabItem);
                            // If the closed tab was the selected one, the selection falls to the
                            // first tab. Otherwise the selected tab stays selected: its index moves
                            // down by one when a tab before it is closed. For example, with four
                            // tabs, the second selected and the fourth closed, the index stays at 1.
                            tabWindow.TabControl.SelectedIndex = beforeIndex == tabIndex ? 0 : beforeIndex > tabIndex ? beforeIndex - 1 : beforeIndex;
                            if (selectionChangedEventArgs != null)
                            {
                                tabWindow.TabControl.RaiseEvent(selectionChangedEventArgs);
                            }                         
                        }
                    }
                }                          
                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        /// <summary>
        /// Routing order matters: a secret group always gets a new window, a session goes to its
        /// group window only when its group Id is non-blank and its secret type is not General, and
        /// every other view goes into an ordinary tab.
        /// </summary>
        private async Task<bool> ShowContentViewInApp(FrameworkElement view, TabPresentationAttribute attribute, MvxViewModelRequest request)
        {
            if (view.DataContext is ISecretGroupViewModel)
            {
                return await CreateGroupWindow(view);
            }

            else if (view.DataContext is ISessionViewModel && !string.IsNullOrWhiteSpace((view.DataContext as ISessionViewModel)?.Group?.Id) && (view.DataContext as ISessionViewModel).Secret.Type != SecretType.General)
            {
                return await ShowContentViewInGroupWindow(view, attribute, request);
            }

            return await ShowContentViewInAppTab(view, attribute, request);
        }

        /// <summary>
        /// Wraps the view in a new TabItem and opens it in a new TabWindow at the origin, sized to
        /// the first MvxWpfView found in the main window.
        /// </summary>
        private Task<bool> CreateGroupWindow(FrameworkElement view)
        {
            var tabModel = view.DataContext as ITabViewModel;
            var newTab = CreateTabItem(tabModel);
            newTab.Content = view;

            var origWindow = WpfUtils.FindChild<MvxWpfView>(Application.Current.MainWindow);
            TabWindow.CreateTabWindow(0d, 0d, origWindow.ActualWidth, origWindow.ActualHeight, newTab, true, true).Show();

            return Task.FromResult(true);
        }

        private async Task<bool> ShowContentViewInGroupWindow(FrameworkElement view, TabPresentationAttribute attribute, MvxViewModelRequest request)
        {
             // The attribute's target and tab control are only validated here; once a group window
             // is found its own TabControl replaces them.
             ContentControl targetContentControl = GetTargetContentControl(attribute);
             if (targetContentControl == null)
             {
                 throw new InvalidOperationException();
             }

             TabControl tabControl = FindChild<TabControl>(targetContentControl, attribute.TabControl);
             if (tabControl == null)
             {
                 throw new InvalidOperationException();
             }

            var tabModel = view.DataContext as ITabViewModel;
            // The group Id is used to find the window; the caller already checked it is not blank.
            var sessionTag = (view.DataContext as ISessionViewModel).Group.Id;
            if (tabModel == null)
            {
                throw new InvalidOperationException();
            }

            var appWaitManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            // Every return after this point restores the wait state with the same scope; an
            // exception thrown before the restore skips it.
            var scopre =  await appWaitManager.DeactivateAppWaitState();


            TabItem item = null;
            Window window = null;

            var tabWindow = Mvx.IoCProvider.GetSingleton<IDragWindowManager>().FindWindowByGroupId(sessionTag);
            // With no window open for the group, the session is marked as removed from the view
            // and the request reports failure.
            if (tabWindow == null) {
                (view.DataContext as ISessionViewModel).RemovedFromView = true;
                await appWaitManager.RestoreAppState(scopre);
                return false;
            }
            tabControl = tabWindow?.TabControl ?? tabControl;
            window = tabWindow as Window;
            // For a context tab the first tab is reused whatever its Tag; otherwise the tab must
            // carry the same Tag as the view model.
            item = tabControl.Items.OfType<TabItem>().FirstOrDefault(t => attribute.ContextTab || t.Tag?.ToString() == tabModel.Tag);

            if (item == null)
            {
                // An active session is never given a new tab here: if no matching tab exists the
                // request fails instead.
                if (view.DataContext is ActiveSessionViewModel)
                {
                    await appWaitManager.RestoreAppState(scopre);
                    return false;
                }

                item = CreateTabItem(tabModel);
                item.Content = view;
                tabControl.Items.Add(item);            
            }
            else
            {
                var navService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>();

                // The existing tab is taken over when it belongs to another tag (context tab case)
                // or the new view model is not an active session. Otherwise the same active
                // session is already shown, so the new view model is closed and the existing tab
                // is left as it is.
                if (item.Tag?.ToString() != tabModel.Tag || !(view.DataContext is ActiveSessionViewModel))
                {
                    UpdateTabItem(item, tabModel);
                    
                    if (item.Content != null)
                    {
                        var main = (item.Content as FrameworkElement).DataContext as MvxViewModel;
                        // The previous content's view model is closed and navigated away, except a
                        // StartSessionViewModel, which is left open.
                        if (!(main is StartSessionViewModel ))
                        {
                            (main as ITabViewModel).Close();
                            await navService.Close(main);
                        }
                    }

                    item.Content = view;
                 }
                else
                {
                    tabModel.Close();
                    await navService.Close(tabModel as MvxViewModel);
                }
            }

            if (window != null)
            {
                if (window.WindowState == WindowState.Minimized)
                {
                    // A minimized target window is restored so the newly placed tab can be seen.
                    SystemCommands.RestoreWindow(window);
                }
            }          
            // Recorded even when the new view model was closed in the branch above, so the last
            // request for this view model wins.
            views[tabModel as IMvxViewModel] = view;
            await appWaitManager.RestoreAppState(scopre);
            return true;
        }

        /// <summary>
        /// Places the view in a tab of the target window's tab control, or of the window that
        /// already holds the session's tab. Unlike the group path, it also focuses and selects the
        /// resulting tab.
        /// </summary>
        private async Task<bool> ShowContentViewInAppTab(FrameworkElement view, TabPresentationAttribute attribute, MvxViewModelRequest request)
        {
            ContentControl targetContentControl = GetTargetContentControl(attribute);
            if (targetContentControl == null)
            {
                throw new InvalidOperationException();
            }

            TabControl tabControl = FindChild<TabControl>(targetContentControl, attribute.TabControl);
            if (tabControl == null)
            {
                throw new InvalidOperationException();
            }

            var tabModel = view.DataContext as ITabViewModel;
            if (tabModel == null)
            {
                throw new InvalidOperationException();
            }

            var appWaitManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            var scopre =  await appWaitManager.DeactivateAppWaitState();


            TabItem item = null;           
            Window window = null;

            // With OpenNewTab no existing tab is searched, so item stays null and a new tab is
            // always added.
            if (!attribute.OpenNewTab)
            {
                var tabWindow = Mvx.IoCProvider.GetSingleton<IDragWindowManager>().FindWindowBySessionTag(tabModel.Tag);
                // When no window holds the session tag, the tab control from the attribute's
                // target window is used.
                tabControl = tabWindow?.TabControl ?? tabControl;
                window = tabWindow as Window;
                var tabItems = tabControl.Items.OfType<TabItem>();
                item = tabItems.FirstOrDefault(t => attribute.ContextTab || t.Tag?.ToString() == tabModel.Tag);
            }

            if (item == null)
            {
                if (view.DataContext is ActiveSessionViewModel)
                {
                    await appWaitManager.RestoreAppState(scopre);
                    return false;
                }

                item = CreateTabItem(tabModel);
                item.Content = view;
                tabControl.Items.Add(item);            
            }
            else
            {
                var navService = Mvx.IoCProvider.GetSingleton<IMvxNavigationService>();

                if (item.Tag?.ToString() != tabModel.Tag || !(view.DataContext is ActiveSessionViewModel))
                {
                    UpdateTabItem(item, tabModel);
                    
                    if (item.Content != null)
                    {
                        var main = (item.Content as FrameworkElement).DataContext as MvxViewModel;
                        if (!(main is StartSessionViewModel))
                        {
                            (main as ITabViewModel).Close();
                            await navService.Close(main);
                        }
                    }

                    // Replacing content keeps the TabItem selected, so the new view model is
                    // flagged as selected here directly.
                    if (item.IsSelected)
                    {
                        tabModel.Selected = true;
                    }

                    item.Content = view;
               }
               else
               {
                    tabModel.Close();
                    await navService.Close(tabModel as MvxViewModel);
               }
          }

          if (window != null)
          {
              if (window.WindowState == WindowState.Minimized)
              {
                  SystemCommands.RestoreWindow(window);
              }
          }          

         // Runs for new, reused and kept tabs alike, bringing the resulting tab to the front.
         item.Focus();
         item.IsSelected = true;

         views[tabModel as IMvxViewModel] = view;
         await appWaitManager.RestoreAppState(scopre);
         return true;
        }

        /// <summary>
        /// Rebuilds the header with a fresh TabHeaderControl bound to the new view model and retags
        /// the tab so later tag lookups find it.
        /// </summary>
        private void UpdateTabItem(TabItem tabItem, ITabViewModel tabModel)
        {
            var headerControl = new TabHeaderControl {DataContext = tabModel};
            tabItem.Tag = tabModel.Tag;
            tabItem.Header = headerControl;
        }

        /// <summary>
        /// The Tag set here is what CloseContentView and the show paths compare against the view
        /// model's Tag.
        /// </summary>
        private TabItem CreateTabItem(ITabViewModel tabModel)
        {
            var headerControl = new TabHeaderControl { DataContext = tabModel };
            var tabItem = new TabItem { Tag = tabModel.Tag, Header = headerControl };
            return tabItem;
        }

        private Task<bool> ShowContentViewInGrid(FrameworkElement element, GridPresentationAttribute attribute,
            MvxViewModelRequest request)
        {
            ContentControl targetContentControl = GetTargetContentControl(attribute);
            if (targetContentControl == null)
            {
                throw new InvalidOperationException();
            }

            Grid grid = FindChild<Grid>(targetContentControl, attribute.Grid);
            if (grid == null)
            {
                throw new InvalidOperationException();
            }

            // Clearing first means the grid holds only the newly shown element afterwards.
            grid.Children.Clear();
            var index = grid.Children.Add(element);
            return Task.FromResult(true);
        }
        
        /// <summary>
        /// Returns the main window control for ShowInMainWindow; otherwise the registered window
        /// whose Identifier matches the attribute's WindowIdentifier.
        /// </summary>
        private ContentControl GetTargetContentControl(ContentPresentationAttribute attribute)
        {
            if (attribute.ShowInMainWindow)
            {
                return this.mainWindowControl;
            }

            var targetControl = this.FrameworkElementsDictionary.Keys.FirstOrDefault(
                w => (((w as MvxWindow)?.Identifier) == attribute.WindowIdentifier));
            if (targetControl == null)
            {
                //No instance of target window was found so default to last created one
                targetControl = this.FrameworkElementsDictionary.Keys.Last();
            }

            return targetControl;
        }

        /// <summary>
        /// Searches the visual tree depth-first below parent. With a null or empty childName any
        /// element of type T matches; otherwise it must also be a FrameworkElement whose Name
        /// equals childName. Returns null when nothing matches.
        /// </summary>
        private static T FindChild<T>(DependencyObject parent, string childName) where T : DependencyObject
        {
            // Confirm parent is valid. 
            if (parent == null)
            {
                return null;
            }
                
            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // An element of type T whose name does not match is still searched below, through
                // the recursive call further down.
                if (child is T)
                {
                    if (string.IsNullOrEmpty(childName))
                    {
                        foundChild = child as T;
                        break;
                    }
                   
                    if (child is FrameworkElement frameworkElement)
                    {
                        if (frameworkElement.Name == childName)
                        {
                            foundChild = child as T;
                            break;
                        }
                    }
                }
                    
                if (foundChild != null)
                {
                    break;
                }
                    
                // Recursively drill down the tree
                foundChild = FindChild<T>(child, childName);                                 
            }
        
            return foundChild;
        }
    }
}
