/*
 * Code-behind for a tree of secret repositories with folders and secrets. When the tree loads, it
 * links the view to the RepositoriesViewModel: the view model can ask for nodes to be selected or
 * expanded through parent stacks, and the view reports focus and load back to it. Left presses are
 * timed by hand. A press selects the item after a 300 ms delay, and a second press on the same
 * item within 200 ms counts as a double click instead. A move soon after a press starts a drag of
 * a local-storage folder. Drops move folders, secrets or multi-selections onto local-storage
 * folders or repositories. The fields startPoint, isDragging, lastClicked, lastClickTime and
 * cancellationTokenSource carry state between the mouse handlers.
 */
using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Utills;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    /// <summary>
    /// Interaction logic for RepositoriesView.xaml
    /// </summary>
    [GridPresentation(Grid = "Repositories", ShowInMainWindow = true)]
    public partial class RepositoriesView
    {
        /// <summary>
        /// All four interactions are created in ReposTree_Loaded, so
        /// ReposTree_PreviewMouseLeftButtonDown depends on focusChangedInteraction having been set
        /// there.
        /// </summary>
        private FocusChangedInteraction<RepositoriesView, RepositoriesViewModel> focusChangedInteraction;
        private ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, SelectTreeViewNodeRequest> selectTreeViewNodeInteraction;
        private ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, ExpandTreeViewNodeRequest> expandTreeViewNodeInteraction;
        private ViewToModelSimpleCommand<RepositoriesView, RepositoriesViewModel> viewLoadedInteraction;


        public RepositoriesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resolved once per type from the MvvmCross IoC container when the static field is
        /// initialized, so the singleton must be registered before the first RepositoriesView is
        /// used.
        /// </summary>
        private static readonly ISecretRepositoriesProvider repositoryProvider = MvvmCross.Mvx.IoCProvider.GetSingleton<ISecretRepositoriesProvider>();

        /// <summary>
        /// Position, relative to the root, of the first mouse move seen with the left button down.
        /// It is reset to null once the button is up or a drag is running.
        /// </summary>
        private Point? startPoint; 
        /// <summary>
        /// True only while StartDrag is inside the blocking DoDragDrop call. The delayed single
        /// click checks it so that a drag does not also select the pressed item.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Each Loaded event replaces all four interaction fields and then runs ViewLoadedCommand,
        /// so the interactions are in place before the view model is told the view has loaded.
        /// </summary>
        private void ReposTree_Loaded(object sender, RoutedEventArgs e) {
            focusChangedInteraction = new FocusChangedInteraction<RepositoriesView, RepositoriesViewModel>(this,
                vm => vm.FocusChangedCommand);

            selectTreeViewNodeInteraction = new ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, SelectTreeViewNodeRequest>(this,
                vm => vm.SelectTreeViewNodeInteraction, SelectTreeViewNodeAction);

            expandTreeViewNodeInteraction = new ModelToViewInteraction<RepositoriesView, RepositoriesViewModel, ExpandTreeViewNodeRequest>(this,
                vm => vm.ExpandTreeViewNodeInteraction, ExpandTreeViewNodeAction);

            viewLoadedInteraction = new ViewToModelSimpleCommand<RepositoriesView, RepositoriesViewModel>(this,
                vm => vm.ViewLoadedCommand);

            viewLoadedInteraction.Execute();
        }

        /// <summary>
        /// With a parent stack, each ancestor is popped in turn, expanded if needed and laid out.
        /// This makes WPF generate the child containers before the next lookup. The top of the
        /// stack must therefore be the root-level item. A null container for an ancestor gives null.
        /// </summary>
        private static TreeViewItem ContainerFromItem(ItemsControl itemsControl, object item, Stack<object> parents)
        {
            // Without a parent stack, the lookup falls back to the WpfUtils search over the
            // containers that are already generated.
            if (parents == null)
                return WpfUtils.ContainerFromItem(itemsControl, item);
            // Example: with parents [repository on top, folder], the repository container is found
            // in ReposTree and expanded, then the folder container inside it, and finally the item
            // inside the folder. Pop empties the caller's stack, so a request's ParentModels can
            // only be used once.
            while (parents.Count > 0) {
                var container = itemsControl.ItemContainerGenerator.ContainerFromItem(parents.Pop()) as TreeViewItem;
                if (container == null)
                    return null;
                if (!container.IsExpanded)
                {
                    container.IsExpanded = true;
                    // Layout is forced only for nodes that were collapsed; nodes already expanded
                    // are expected to have their child containers.
                    container.UpdateLayout();
                }
                itemsControl = container;
            }
            // The result is null when the item's container has not been generated under the
            // innermost parent.
            return itemsControl.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
        }

        /// <summary>
        /// Passes the request's parent stack to ContainerFromItem, so it expands the ancestors as
        /// well as the node itself. A node whose container cannot be found is left alone.
        /// </summary>
        private void ExpandTreeViewNodeAction(ExpandTreeViewNodeRequest request)
        {
            var container = ContainerFromItem(ReposTree, request.NodeViewModel, request.ParentModels);
            if (container != null) {
                container.IsExpanded = true;
                container.UpdateLayout();
            }
        }

        private void ImportEntityItemAction(ImportEntityItemRequest request)
        {
            var dlg = new OpenFileDialog();

            // Set filter for file extension and default file extension
            dlg.Filter = "Connection Manager (.tcm) files|*.tcm|Csv (.csv) files|*.csv";

            // Display OpenFileDialog by calling ShowDialog method
            var dialogResult = dlg.ShowDialog();

            // Pass the selected file name back to the request
            if (dialogResult == true) {
                // request.FilePath is set only when ShowDialog returns true. On cancel or close it
                // keeps its previous value.
                string filePath = dlg.FileName;
                request.FilePath = filePath;
            }
        }

        private void SelectTreeViewNodeAction(SelectTreeViewNodeRequest request)
        {
            var container = ContainerFromItem(ReposTree, request.NodeViewModel, request.ParentModels);
            if (container != null) {
                // ClearSelection true deselects the node instead of selecting it. This uses the
                // same ancestor expansion as ExpandTreeViewNodeAction.
                container.IsSelected = !request.ClearSelection;
            }
        }

        private void TreeViewItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press selects the item under the pointer, so the Expand and Collapse menu
            // handlers, which read ReposTree.SelectedItem, act on the item that was clicked.
            TreeViewItem treeViewItem =
                        WpfUtils.VisualUpwardSearch<TreeViewItem>(e.OriginalSource
                                     as DependencyObject);

            if (treeViewItem != null) {
                bool focus = treeViewItem.Focus();
                treeViewItem.IsSelected = true;
                treeViewItem.UpdateLayout();

                e.Handled = true;
            }
        }

        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Handling the request stops ancestors such as the ScrollViewer from scrolling a
            // focused or selected item into view by themselves.
            e.Handled = true;
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            //Make target ScrollViewer to handle the mouse wheel event.
            var scrollViewer = (ScrollViewer)sender;
            // Scrolls by the raw wheel delta in the viewer's offset units. Example: at offset 300,
            // a Delta of 120 (wheel turned away from the user) gives 180.
            scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        private TreeViewItem GetNearestContainer(UIElement element, out bool isExpandCollapseImage)
        {
            // Walk up the element tree to the nearest tree view item. A press on an Image or on the
            // parts of the item's expander arrow (a ToggleButton's template) expands or collapses.
            isExpandCollapseImage = element is Image || (element as FrameworkElement)?.TemplatedParent is ToggleButton;

            return GetNearestContainer(element);
        }

        private TreeViewItem GetNearestContainer(UIElement element)
        {
            // Walk up the element tree to the nearest tree view item.
            var container = element as TreeViewItem;
            // A source that is not a UIElement, such as text content, arrives here as null. The
            // walk also ends at the first parent that is not a UIElement, and then the result is
            // null.
            while (container == null && element != null) {
                element = VisualTreeHelper.GetParent(element) as UIElement;
                container = element as TreeViewItem;
            }
            return container;
        }
        
        // DragEnter & DragOver & Drop handling only for local storage / external storage provider needs different logic
        #region DragEnter & DragOver & Drop handling for local storage / external storage provider
        private void ReposTree_Drop(object sender, DragEventArgs e)
        {
            // The drop is accepted only where DragOverLocalStorageHandling allows it, that is,
            // over a local-storage folder or repository. The payload types are tried in turn: a
            // folder, then a secret, then a list of entities.
            if (DragOverLocalStorageHandling(e)) {

                // DataContext of the element under the pointer, which is the drop target's data.
                object source = (e.OriginalSource as FrameworkElement)?.DataContext;

                if (e.Data.GetData(typeof(FolderViewModel)) is FolderViewModel folderItem) {

                    if (source is FolderViewModel) {
                        // Dropping a folder onto itself, matched by an ordinal, case-sensitive
                        // FullPath comparison, is ignored. Paths that differ only in letter case
                        // are treated as different folders.
                        if (((FolderViewModel)source).FullPath.Equals(folderItem.FullPath))  { // source === target
                            e.Handled = true;

                            return;
                        }
                    }   

                    var repositoriesViewModel = DataContext as RepositoriesViewModel;

                    if (repositoriesViewModel != null) {

                        var container = GetNearestContainer(e.OriginalSource as UIElement);
                        if (container != null) {

                            if (container.DataContext is FolderViewModel || container.DataContext is RepositoryViewModel) {

                                // Select the drop target
                                bool focus = container.Focus();
                                // The target is focused, selected and laid out before the command
                                // runs, so it is the selected item when MoveToSelectedCommand
                                // executes.
                                container.IsSelected = true;
                                container.UpdateLayout();

                                // Move the dragged item to the selected target.
                                repositoriesViewModel.MoveToSelectedCommand.Execute(folderItem);

                                e.Handled = true;

                                return;
                            }
                        }
                    }
                }

                // GetData(Type) looks up the format named by the type's full name, so the payload
                // must have been stored under exactly SecretViewModel.
                if (e.Data.GetData(typeof(SecretViewModel)) is SecretViewModel secretItem) {

                    var repositoriesViewModel = DataContext as RepositoriesViewModel;

                    if (repositoriesViewModel != null) {

                        var container = GetNearestContainer(e.OriginalSource as UIElement);
                        if (container != null) {

                            if (container.DataContext is FolderViewModel || container.DataContext is RepositoryViewModel) {

                                // Select the drop target
                                bool focus = container.Focus();
                                container.IsSelected = true;
                                container.UpdateLayout();

                                // Move the dragged item to the selected target.
                                repositoriesViewModel.MoveToSelectedCommand.Execute(secretItem);

                                e.Handled = true;

                                return;
                            }
                        }
                    }
                }

                // A multi-selection has to be stored as a List<RepositoryEntityViewModel> format.
                // A list stored under any other type name is not found here.
                if (e.Data.GetData(typeof(List<RepositoryEntityViewModel>)) is List<RepositoryEntityViewModel> multiSel) {

                    var repositoriesViewModel = DataContext as RepositoriesViewModel;

                    if (repositoriesViewModel != null) {

                        var container = GetNearestContainer(e.OriginalSource as UIElement);
                        if (container != null) {

                            if (container.DataContext is FolderViewModel || container.DataContext is RepositoryViewModel) {

                                // Select the drop target
                                bool focus = container.Focus();
                                container.IsSelected = true;
                                container.UpdateLayout();

                                // Move the dragged items to the selected target.
                                repositoriesViewModel.MoveToSelectedCommand.Execute(multiSel);

                                e.Handled = true;

                                return;
                            }
                        }
                    }
                }
            }
        }

        private void ReposTree_DragEnter(object sender, DragEventArgs e)
        {
            // Both DragEnter and DragOver only set e.Effects and Handled; the returned flag is not
            // used.
            var dragOverLocalStorage = DragOverLocalStorageHandling(e);
        }

        private void ReposTree_DragOver(object sender, DragEventArgs e)
        {
            var dragOverLocalStorage = DragOverLocalStorageHandling(e);
        }

        /// <summary>
        /// Returns true, with Effects set to Move, only when the element under the pointer has a
        /// DataContext and its nearest TreeViewItem holds a folder or repository whose repository
        /// type is LocalStorage. Every other case sets None. The event is marked handled in all
        /// cases.
        /// </summary>
        private bool DragOverLocalStorageHandling(DragEventArgs e)
        {
            object source = (e.OriginalSource as FrameworkElement)?.DataContext;

            if (source != null) {
                var container = GetNearestContainer(e.OriginalSource as UIElement);
                var folder = (container?.DataContext as FolderViewModel);
                if (folder != null) {
                    // The folder's repository type comes from the provider by RepositoryId,
                    // whereas a RepositoryViewModel carries its repository directly.
                    if (repositoryProvider.GetRepository(((RepositoryEntityViewModel)folder).RepositoryId).Type ==
                        SecretRepositoryType.LocalStorage) {
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;

                        return true;
                    }
                }

                var repository = (container?.DataContext as RepositoryViewModel);
                if (repository != null) {
                    if (repository.Repository.Type == SecretRepositoryType.LocalStorage) {
                        e.Effects = DragDropEffects.Move;
                        e.Handled = true;

                        return true;
                    }
                }

                e.Effects = DragDropEffects.None;
                e.Handled = true;

            } else {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            }

            return false;
        }

        #endregion

        #region TreeView standard MouseLeftButtonUp touchscreen 'correction'

        private void ProcessClick(TreeViewItem tvi)
        {
            if (tvi != null) {
                tvi.IsSelected = true;
            }
        }

        /// <summary>
        /// Toggles expansion and, whatever the node type, runs UnlockRepositoryCommand without a
        /// parameter when it can execute.
        /// </summary>
        private void ProcessDoubleClick(TreeViewItem tvi)
        {
            if (tvi == null) {
                return;
            }

            tvi.IsSelected = true;
            tvi.IsExpanded = !tvi.IsExpanded;

            var viewModel = DataContext as RepositoriesViewModel;
            if (viewModel != null) {
                if (viewModel.UnlockRepositoryCommand.CanExecute()) {
                    viewModel.UnlockRepositoryCommand.Execute();
                } 
            }
        }

        /// <summary>
        /// lastClicked and lastClickTime record the previous press for double-click detection.
        /// lastClickTime also bounds how soon after a press a drag may start.
        /// </summary>
        private TreeViewItem lastClicked;
        private DateTime? lastClickTime;
        /// <summary>
        /// Holds the pending delayed single click, so a later press can cancel it.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        private void ReposTree_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Handling the preview press stops the TreeView's default select-on-press. Selection
            // happens later through ProcessClick or ProcessDoubleClick.
            e.Handled = true;
            focusChangedInteraction.Command.Execute(true);

            var tvi = GetNearestContainer(e.OriginalSource as UIElement, out var isExpandCollapseImage);

            // A new press cancels the delayed click of the previous press before it can select.
            if (cancellationTokenSource != null) {
                cancellationTokenSource.Cancel();
                cancellationTokenSource = null;
            }

            // A press on an Image or the expander arrow toggles expansion straight away and skips
            // click timing. tvi is assumed non-null here, so an Image outside any TreeViewItem would throw.
            if (isExpandCollapseImage) {
                tvi.IsExpanded = !tvi.IsExpanded;
                return;
            }

            // Example: a press at 0 ms schedules a click for 300 ms. A second press on the same
            // item at 150 ms cancels it and runs ProcessDoubleClick. A second press at 250 ms only
            // starts the timing again. Clearing lastClickTime stops a third press from counting as
            // another double click.
            if (lastClickTime != null && (DateTime.Now - (DateTime)lastClickTime).TotalMilliseconds <= 200 && tvi == lastClicked) {
                lastClickTime = null;
                ProcessDoubleClick(tvi);                     
            } else {
                lastClicked = tvi;
                lastClickTime = DateTime.Now;

                // When WPF reports a multi-click that failed the timing above, no click is
                // scheduled, and the pending one has already been cancelled.
                if (e.ClickCount != 1) {
                    return;
                }

                // necessary asynch execution because of the context menu visibility
                cancellationTokenSource = new CancellationTokenSource();
                var token = cancellationTokenSource.Token;

                // Cancelling the token makes Task.Delay throw OperationCanceledException, which
                // the catch below absorbs. If the delay completes, ProcessClick runs on the UI
                // thread, so isDragging is read there.
                Task.Run(async () => {
                    try {
                        await Task.Delay(300, token);
                        await Application.Current.Dispatcher.InvokeAsync(() => {
                            if (!isDragging) {
                                ProcessClick(tvi);
                            }
                        });
                    } catch (OperationCanceledException) {
                        // do nothing for the processing of a double button click
                    } 
                });
            }
        }

        #endregion

        #region TreeViewItem context menu | Expand Collapse
        private void MenuItemExpand_Click(object sender, RoutedEventArgs e)
        {
            // The lookup searches the generated containers at every level for the selected item.
            var tvi = WpfUtils.ContainerFromItem(ReposTree, ReposTree.SelectedItem);
            if (tvi != null) {
                tvi.IsExpanded = true;
            }
        }

        private void MenuItemCollapse_Click(object sender, RoutedEventArgs e)
        {
            // Same lookup as MenuItemExpand_Click, but it collapses the node.
            var tvi = WpfUtils.ContainerFromItem(ReposTree, ReposTree.SelectedItem);
            if (tvi != null) {
                tvi.IsExpanded = false;
            }
        }
        #endregion

        #region TreeView Drag & Drop | currently implemented for local storage only
        /// <summary>
        /// A drag needs the pointer to have moved beyond the system drag distances from startPoint
        /// within 800 ms of the last press. lastClickTime is null after a double click, so no drag
        /// starts then.
        /// </summary>
        private void ReposTree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !isDragging) {

                var position = e.GetPosition(null);

                // startPoint is taken at the first move with the button down, not at the press
                // itself.
                if (startPoint == null) {
                    startPoint = position;
                }

                if (Math.Abs(position.X - ((Point)startPoint).X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - ((Point)startPoint).Y) > SystemParameters.MinimumVerticalDragDistance) {
                    if (lastClickTime != null && (DateTime.Now - (DateTime)lastClickTime).TotalMilliseconds <= 800) {
                        StartDrag(e);
                    }
                }
                
            } else {
                startPoint = null;
            }
        }

        private void StartDrag(MouseEventArgs e)
        {
            // isDragging stays true for the whole blocking DoDragDrop call, so a delayed click
            // that fires meanwhile does nothing. It is cleared on both exit paths.
            isDragging = true;
            if (DataContext is RepositoriesViewModel) {
                var container = GetNearestContainer(e.OriginalSource as UIElement);
                if (container != null) {
                    if (container.DataContext is FolderViewModel folderItem) {
                        if (repositoryProvider.GetRepository(((RepositoryEntityViewModel)folderItem).RepositoryId).Type == 
                            SecretRepositoryType.LocalStorage) {
                            // Only folders in local-storage repositories are dragged from here.
                            // The folder is the payload that ReposTree_Drop reads back through
                            // GetData(typeof(FolderViewModel)).
                            DragDropEffects result = DragDrop.DoDragDrop(ReposTree, folderItem, DragDropEffects.Move);
                            isDragging = false;
                            return;
                        }
                    }
                }
            }

            isDragging = false;
        }
        #endregion
    }
}
