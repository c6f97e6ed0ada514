/*
 * Code-behind for a modal dialog that shows repositories in a tree and a list that loads more
 * items as it scrolls. When the tree loads, it creates command and interaction wrappers that tie
 * the view to its view model. It then tells the model that the view is ready. Model requests to
 * expand or select a node arrive as a target item plus a stack of its ancestors. The view walks
 * down the generated containers to find the matching TreeViewItem. User events such as scrolling
 * to the bottom, pressing Return in the filter box and double-clicking a repository are sent back
 * to the model as commands.
 */
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Utills;
using System.Windows.Input;
using Zendedex.ConnectionManager.Core.Interactions;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvvmCross.Platforms.Wpf.Presenters.Attributes.MvxWindowPresentation(Identifier = nameof(SelectSecretServerSecretDialogView), Modal = true)]
    public partial class SelectSecretServerSecretDialogView : DialogViewBase
    {
        //InteractionRequest fields
        private ModelToDialogInteraction<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel, ExpandTreeViewNodeRequest> expandTreeViewNodeInteraction;
        /// <summary>
        /// Like the other wrappers, this stays null until ReposTree_Loaded assigns it, so handlers
        /// that use these fields expect the tree to have loaded.
        /// </summary>
        private ModelToDialogInteraction<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel, SelectTreeViewNodeRequest> selectTreeViewNodeInteraction;
        private DialogToModelSimpleCommand<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel> viewLoadedSimpleCommand;
        private DialogToModelSimpleCommand<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel> loadMoreCommand;
        private DialogToModelCommand<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel, string> filterChangedCommand;

        public SelectSecretServerSecretDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// If any container on the path has not been generated, the lookup returns null and nothing
        /// is expanded. UpdateLayout forces layout right away, so the expanded node's child
        /// containers exist for a later request that goes one level deeper.
        /// </summary>
        private void ExpandTreeViewNodeAction(ExpandTreeViewNodeRequest request)
        {
            TreeViewItem nodeToExpand = ContainerFromItem(ReposTree, request.NodeViewModel, request.ParentModels);

            if (nodeToExpand != null)
            {
                nodeToExpand.IsExpanded = true;
                nodeToExpand.UpdateLayout();
            }
        }

        /// <summary>
        /// The node is deselected rather than selected when the request sets ClearSelection; an
        /// unresolved container is ignored.
        /// </summary>
        private void SelectTreeViewNodeAction(SelectTreeViewNodeRequest request)
        {
            TreeViewItem nodeToSelect = ContainerFromItem(ReposTree, request.NodeViewModel, request.ParentModels);

            if (nodeToSelect != null)
            {
                nodeToSelect.IsSelected = !request.ClearSelection;
            }
        }

        /// <summary>
        /// The Stack must have the outermost ancestor on top, because each Pop goes down one level
        /// from the current ItemsControl. For example, with root R and child C pushed as C then R,
        /// the loop descends through R, then C, and then looks up the item inside C. Popping
        /// empties the caller's stack. Any missing level makes itemsControl null, and the ?. chain
        /// then returns null.
        /// </summary>
        private static TreeViewItem ContainerFromItem(ItemsControl itemsControl, object item, Stack<object> parents)
        {
            //if item is a direct child of last parent, get it from itemsControl
            if (parents == null) { return WpfUtils.ContainerFromItem(itemsControl, item); }

            //traverse up the parent node stack building the tree to the item
            while (parents.Count > 0)
            {
                object parent = parents.Pop();

                itemsControl = itemsControl?.ItemContainerGenerator.ContainerFromItem(parent) as TreeViewItem;
            }

            return itemsControl?.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
        }

        /// <summary>
        /// The wrappers are built only once the tree exists, so expand and select requests have
        /// real containers to work on. ViewLoadedCommand runs last, after all the wrappers are in
        /// place, so the model can reply right away. Each Loaded event replaces the wrappers with
        /// new ones.
        /// </summary>
        private void ReposTree_Loaded(object sender, RoutedEventArgs e)
        {
            expandTreeViewNodeInteraction = new ModelToDialogInteraction<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel, ExpandTreeViewNodeRequest>(this, model => model.ExpandTreeViewNodeInteraction, ExpandTreeViewNodeAction);
            viewLoadedSimpleCommand = new DialogToModelSimpleCommand<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel>(this, model => model.ViewLoadedCommand);
            selectTreeViewNodeInteraction = new ModelToDialogInteraction<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel, SelectTreeViewNodeRequest>(this, model => model.SelectTreeViewNodeInteraction, SelectTreeViewNodeAction);
            loadMoreCommand = new DialogToModelSimpleCommand<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel>(this, model => model.LoadMoreCommand);
            filterChangedCommand = new DialogToModelCommand<SelectSecretServerSecretDialogView, SelectSecretServerSecretDialogViewModel, string>(this, model => model.FilterChangedCommand);
            viewLoadedSimpleCommand.Execute();
        }

        private void ListBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = e.OriginalSource as ScrollViewer;
            if (scrollViewer != null)
            {
                // The content is at the bottom when the offset equals the extent minus the
                // viewport. For example, with an extent of 500 and a viewport of 200, this happens
                // at an offset of 300.
                if (scrollViewer.VerticalOffset == (scrollViewer.ExtentHeight - scrollViewer.ViewportHeight))
                {
                    // This excludes an offset of 0, which is also the result when the content fits
                    // without scrolling (extent equals viewport). Without the check, a list too
                    // short to scroll would keep asking for more.
                    if (scrollViewer.VerticalOffset > 0)
                    {
                        loadMoreCommand.Execute();
                    }
                }
            }
        }

        private void ReposTree_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var repositoriesTreeView = sender as TreeView;

            if (repositoriesTreeView != null)
            {
                RepositoryViewModel repositoryViewModel = repositoriesTreeView.SelectedItem as RepositoryViewModel;

                if (repositoryViewModel != null)
                {
                    if (repositoryViewModel.IsSecretServerRepository)
                    {
                        // The unlock only runs for Secret Server repositories, and only when the
                        // command allows it; other items do nothing.
                        if ((DataContext as SelectSecretServerSecretDialogViewModel).UnlockRepositoryCommand.CanExecute())
                        {
                            (DataContext as SelectSecretServerSecretDialogViewModel).UnlockRepositoryCommand.Execute();
                        }
                    }
                }
            }
            // The event is marked handled in every case, even when no unlock ran, so the
            // double-click goes no further along its route.
            e.Handled = true;
        }

        /// <summary>
        /// The filter is applied only on Return, not on each keystroke. The null check covers key
        /// presses made before ReposTree_Loaded has created the command.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (filterChangedCommand != null)
                {
                    filterChangedCommand.Execute((e.OriginalSource as TextBox).Text);
                }
            }
        }

        /// <summary>
        /// This stops the tree from auto-scrolling when an item is selected or expanded from code.
        /// </summary>
        private void TreeViewItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            //disable scrolling
            e.Handled = true;
        }
    }
}
