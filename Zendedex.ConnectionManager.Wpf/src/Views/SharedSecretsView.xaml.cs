/*
 * Code-behind for a WPF MvvmCross view that lists shared secrets in a data grid. It passes user
 * actions to a SharedSecretsViewModel and manages column layout, a resizable properties panel and
 * its own multi-selection. On load it builds view-to-model command wrappers and a model-to-view
 * interaction, hooks the grid's scroll paging to the load-more command, and finds the grid's inner
 * ScrollViewer. Column setup waits until the grid first reports a nonzero width, then loads the
 * saved column settings for viewName and applies widths, order and visibility; later resizes,
 * reorders and filter changes write those settings back through the column definition manager.
 * Ctrl and Shift clicks and row checkboxes keep multiSelectItems in step with each item's
 * IsMultiSelected flag, separately from the grid's single SelectedItem, which decides whether the
 * properties column is shown.
 */
#pragma warning disable IDE0019
#pragma warning disable CS4014
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.Properties;
using Zendedex.ConnectionManager.Wpf.UserControls;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    [TabPresentation(TabControl = "AppTabs", ContextTab = true, ShowInMainWindow = true, OpenNewTab = false)]
    public partial class SharedSecretsView : MvxWpfView, IColumnFilter
    {
        /// <summary>
        /// Subtracted from the properties panel width to get the search box width, and used as a
        /// tolerance when deciding whether a properties panel width is large enough to save.
        /// </summary>
        private const double PROPERTIES_PANEL_MARGIN = 15;
        /// <summary>
        /// Resolved from the MvvmCross IoC singleton if not already set; it loads and saves the
        /// column settings stored under viewName.
        /// </summary>
        private IColumnDefinitionManager columnDefinitionManager;
        /// <summary>
        /// Built in MvxWpfView_Loaded over the view model's LoadMoreCommand and run by LoadPage
        /// when the grid pages on scroll.
        /// </summary>
        private ViewToModelSimpleCommand<SharedSecretsView, SharedSecretsViewModel> loadMoreCommand;
        private ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, string> filterChangedCommand;
        /// <summary>
        /// Lets the view model's SelectItemInteraction call SelectItem on this view so that a row
        /// is selected and scrolled to from code.
        /// </summary>
        private ModelToViewInteraction<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel> selectItemInteraction;
        private ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, UpdateModelSortingRequest> setSortingCommand;
        private ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel> selectCommand;
        private ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, List<RepositoryEntityViewModel>> setSelectedItemsCommand;
        private ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel> addFavoriteCommand;
        private ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel> removeFavoriteCommand;
        /// <summary>
        /// Completed by ExplorerGrid_SizeChanged the first time the grid has a nonzero width.
        /// InitializeColumns waits on it so column widths are worked out against a laid-out grid,
        /// and MvxWpfView_SizeChanged reads its status so that window resizes are only tracked
        /// after that point.
        /// </summary>
        readonly TaskCompletionSource<bool> dataGridSizeSetted = new TaskCompletionSource<bool>();
        readonly TaskCompletionSource<bool> layoutUpdatedTask = new TaskCompletionSource<bool>();
        /// <summary>
        /// The item last selected in the grid while the properties panel was shown, or null.
        /// ResetGridSettings and grd_properties_SizeChanged use it to tell whether a single item is
        /// selected.
        /// </summary>
        private object selectedItem;
        /// <summary>
        /// Stays false until MvxWpfView_Loaded is called with a DataGrid sender that has no current
        /// item while selectedItem is null; until then ExplorerGrid_SelectionChanged hides the
        /// properties panel instead of showing it.
        /// </summary>
        private bool canSelect = false;
        /// <summary>
        /// Screen position where the current left-button drag started, or null when the left button
        /// is not held down.
        /// </summary>
        private Point? startPoint;
        private bool isDragging;
        private ScrollViewer scroll;
        /// <summary>
        /// Created in MvxWpfView_Loaded, so the multi-select handlers depend on Loaded having run
        /// first. Entries are expected to match the items whose IsMultiSelected flag is set.
        /// </summary>
        private List<RepositoryEntityViewModel> multiSelectItems;
        /// <summary>
        /// Anchor row index for Shift range selection. It is set by the first Ctrl or Shift click
        /// and reset to 0 by UnselectAllMultiselect.
        /// </summary>
        private int initialShiftIndexSelection;
        /// <summary>
        /// Row index of the last Shift click, or -1 when no range has been extended from the anchor
        /// yet.
        /// </summary>
        private int prevIndex = -1;
        /// <summary>
        /// True until a Ctrl, Shift or checkbox click sets an anchor. While it is true, the next
        /// Shift click only anchors and selects its own row.
        /// </summary>
        private bool isFirstShift = true;
        /// <summary>
        /// Key under which the column settings for this view are loaded and saved.
        /// </summary>
        private string viewName = "SecretsView";
        /// <summary>
        /// Together with prevLastColumn, recorded at the end of UpdateColumnsSize. On a later call
        /// for the same view, a star-width column that was last before gets its minimum width
        /// instead of its default width.
        /// </summary>
        private string prevViewName;
        private string prevLastColumn;
        /// <summary>
        /// Set by MvxWpfView_SizeChanged after the columns are initialised and cleared by
        /// ExplorerGrid_SizeChanged once it has readjusted and saved the columns.
        /// </summary>
        private bool mainWindowSizeChanged;

        /// <summary>
        /// Width for the filter text box, taken from the properties panel width.
        /// </summary>
        public double SearchBoxWidth
        {
            // When the saved panel width is below the margin, for example 0, the getter falls back
            // to the minimum properties width resource. Otherwise it returns the stored value
            // minus 15; a stored 300 gives 285.
            get => Settings.Default.PropertiesPanelWidth < PROPERTIES_PANEL_MARGIN ? (double)Application.Current.FindResource("ExplorerGridMinimumPropertiesWidthKey") : this.searchBoxWidth - PROPERTIES_PANEL_MARGIN;
            set => this.searchBoxWidth = value;
        }

        /// <summary>
        /// Raw width stored by the setter; the getter subtracts PROPERTIES_PANEL_MARGIN from it.
        /// </summary>
        private double searchBoxWidth;
        /// <summary>
        /// True only while HideProperties runs, so that grd_properties_SizeChanged does not save
        /// the collapsing panel width as the preferred width.
        /// </summary>
        private bool isHidingProperties;
        /// <summary>
        /// Grid width at the last adjustment made after a window resize, so that a SizeChanged with
        /// the same width does not adjust and save again.
        /// </summary>
        private double prevWidth;

        public SharedSecretsView()
        {
            this.InitializeComponent();

            // ContentCollection is bound one way from the view model's Content, so changes on the
            // view model side reach this property.
            var set = this.CreateBindingSet<SharedSecretsView, SharedSecretsViewModel>();
            set.Bind<SharedSecretsView>(this).For(v => v.ContentCollection).To(vm => vm.Content).OneWay();
            set.Apply();

            ColumnDefinitionsFilterList = new MvxObservableCollection<ColumnDefinitionFilter>();

            if (columnDefinitionManager == null)
            {
                columnDefinitionManager = Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();
            }

            // The task is not awaited. It finishes only after the grid's first nonzero
            // SizeChanged, so the constructor returns straight away and the columns are built
            // later.
            Task columnsTask = this.InitializeColumns();

            // Assigning and then reading the property goes through the getter, so the filter box
            // gets the saved width minus the margin (300 becomes 285) or the resource minimum when
            // the saved width is below the margin.
            SearchBoxWidth = Settings.Default.PropertiesPanelWidth;
            tbFilter.Width = SearchBoxWidth;
        }

        private async Task InitializeColumns()
        {
            // The continuation is created with ContinueWith and no scheduler, so it is not tied to
            // the UI thread; InitColumns therefore sends its grid work through the dispatcher.
            await Task.WhenAll(this.dataGridSizeSetted.Task).ContinueWith((x) => this.InitColumns());
        }

        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any default selection and allows later selections to open the properties
            // panel, but only when the sender is a DataGrid with nothing current and no item was
            // tracked before.
            if (sender is DataGrid dataGrid)
            {
                if(dataGrid.CurrentItem == null && selectedItem == null)
                {
                    this.ExplorerGrid.UnselectAll();
                    this.canSelect = true;
                }
            }

            selectItemInteraction = new ModelToViewInteraction<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel>(
                this, vm => vm.SelectItemInteraction, this.SelectItem);
            // Each wrapper is built from this view and a lambda that picks the matching command on
            // the view model; the handlers below call these wrappers rather than the commands
            // themselves.
            loadMoreCommand = new ViewToModelSimpleCommand<SharedSecretsView, SharedSecretsViewModel>(this, vm => vm.LoadMoreCommand);
            setSortingCommand = new ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, UpdateModelSortingRequest>(this, vm => vm.SetSortingCommand);
            selectCommand = new
                ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel>(this, vm => vm.ItemSelectedCommand);
            setSelectedItemsCommand = new
                ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, List<RepositoryEntityViewModel>>(this, vm => vm.SetSelectedItemsCommand);
            filterChangedCommand = new ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, string>(this, vm => vm.FilterChangedCommand);
            addFavoriteCommand = new ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel>(this, vm => vm.AddFavoriteCommand);
            removeFavoriteCommand = new ViewToModelCommand<SharedSecretsView, SharedSecretsViewModel, RepositoryEntityViewModel>(this, vm => vm.RemoveFavoriteCommand);

            // The grid calls this action when scrolling reaches a point where it pages; SelectItem
            // clears it for a while so that a scroll started from code does not load more pages.
            ExplorerGrid.ScrollPagingAction = LoadPage;

            // The grid's first visual child is expected to be a Decorator whose Child is the
            // ScrollViewer; any other template structure throws here. SelectItem scrolls through
            // the viewer found here.
            if (this.VisualChildrenCount != 0)
            {
                Decorator child = VisualTreeHelper.GetChild(ExplorerGrid, 0) as Decorator;

                if (child == null)
                {
                    throw new Exception("VisualTreeHelper.GetChild(ExplorerGrid, 0)");
                }

                scroll = child.Child as ScrollViewer;

                if (scroll == null)
                {
                    throw new Exception("VisualTreeHelper.GetChild(ExplorerGrid, 0)");
                }
            }

            this.multiSelectItems = new List<RepositoryEntityViewModel>();
        }

        /// <summary>
        /// Runs after the grid has a width. It replaces ColumnDefinitionsFilterList with the
        /// settings loaded for viewName and then applies them to the grid columns on the UI thread.
        /// </summary>
        private async void InitColumns()
        {
            if(this.ColumnDefinitionsFilterList == null)
            {
                this.ColumnDefinitionsFilterList = new MvxObservableCollection<ColumnDefinitionFilter>();
            }

            if(this.columnDefinitionManager == null)
            {
                this.columnDefinitionManager = Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();
            }

            // The loaded collection replaces the one created in the constructor, so anything
            // holding the old collection does not see these settings.
            this.ColumnDefinitionsFilterList = this.columnDefinitionManager.LoadColumnSettings(this.viewName);

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                this.UpdateColumnsSize();
            });
        }

        /// <summary>
        /// Rebuilds the visible columns from the selected filter entries. Columns that were already
        /// visible keep their order, newly selected columns are added at the end, and the result is
        /// saved.
        /// </summary>
        public void UpdateColumns()
        {
            // Snapshot of the visible columns in display order, taken before everything is
            // collapsed, used to tell kept columns from new ones.
            var existingOrder = this.ExplorerGrid.Columns.ToList().Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).Select(c => c).ToList();

            var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();
            // The current last visible column is made star width before the loop, so the IsStar
            // branch below picks it out and gives it a fixed minimum width. This call needs at
            // least one visible column.
            lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            var visibleColumsCount = this.ExplorerGrid.Columns.ToList().Where(c => c.Visibility == Visibility.Visible).ToList().Count;

            var selectedFilterColumns = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();

            // Newly selected columns are numbered from the previous last display index. If visible
            // columns were at 0 to 2 and the user turns on a fourth, it gets 3.
            var displayIndex = existingOrder.LastOrDefault().DisplayIndex;
            this.ExplorerGrid.Columns.ToList().ForEach(c => c.Visibility = Visibility.Collapsed);

            // Each selected filter entry must have a grid column whose SortMemberPath equals its
            // UnequalName; entries are matched only through that pair.
            this.ColumnDefinitionsFilterList.Where(c => c.IsSelected).ToList().ForEach(f =>
            {
                var grdColumn = this.ExplorerGrid.Columns.Where(c => c.SortMemberPath == f.ColumnDefinition.UnequalName).FirstOrDefault();
                grdColumn.Visibility = Visibility.Collapsed;
                if (existingOrder.Exists(c => c.SortMemberPath == f.ColumnDefinition.UnequalName))
                {
                    grdColumn.DisplayIndex = existingOrder.Where(c => c.SortMemberPath == f.ColumnDefinition.UnequalName).FirstOrDefault().DisplayIndex;
                    grdColumn.Visibility = Visibility.Visible;
                    // The previous last column, which is star width, gets MinColumnWidth, or 1.5
                    // times it when it cannot be hidden; 80 becomes 120. Other kept columns go
                    // back to their stored DefaultColumnWidth.
                    if (grdColumn.Width.IsStar)
                    {
                        grdColumn.Width = f.ColumnDefinition.CanBeHidden ? f.ColumnDefinition.MinColumnWidth : f.ColumnDefinition.MinColumnWidth * 1.5;
                    }
                    else
                    {
                        grdColumn.Width = f.ColumnDefinition.DefaultColumnWidth;
                    }
                }
                else
                {
                    grdColumn.Visibility = Visibility.Visible;
                    grdColumn.DisplayIndex = ++displayIndex;
                    grdColumn.Width = f.ColumnDefinition.MinColumnWidth;
                }

                automationExplorerHeaders.ItemsSource = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
            });

            // Display indexes are made consecutive again from 0 in the current order, so a
            // deselected column leaves no gap: 0, 2, 3 becomes 0, 1, 2.
            displayIndex = 0;
            this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList().ForEach(c => c.DisplayIndex = displayIndex++);

            // The last column is made to fill or stretch as the width allows, the filter popup is
            // closed and the new layout is saved under viewName.
            AdjustLastColumn();
            ColumnFilterMenuPopup.IsOpen = false;
            this.SaveExistingColumnsSize();

        }

        public MvxObservableCollection<RepositoryEntityViewModel> ContentCollection { get; set; }

        /// <summary>
        /// Pairs each ColumnDefinition with an IsSelected flag. Entries are matched to grid columns
        /// by UnequalName equal to SortMemberPath, and the entry at index 0 is kept as the first
        /// displayed column by ExplorerGrid_ColumnReordered.
        /// </summary>
        public MvxObservableCollection<ColumnDefinitionFilter> ColumnDefinitionsFilterList { get; set; }

        /// <summary>
        /// Marking RequestBringIntoView as handled stops the grid from scrolling on its own to a
        /// focused element.
        /// </summary>
        private void BlockScrolling(object sender, RequestBringIntoViewEventArgs e) => e.Handled = true;

        /// <summary>
        /// Selects the model in the grid, scrolls it into view and tells the view model. A null
        /// model clears the selection and passes null on.
        /// </summary>
        private void SelectItem(RepositoryEntityViewModel model)
        {
            if (model != null)
            {
                ExplorerGrid.SelectedItem = model;
                // Paging is turned off so that the scroll below does not trigger loading more
                // items; RestorePaging turns it back on after 1.5 seconds.
                this.ExplorerGrid.ScrollPagingAction = null;
                int index = ExplorerGrid.Items.IndexOf(model);

                // The scroll viewer is looked up again, but any failure is ignored, so scroll
                // keeps the value set in MvxWpfView_Loaded; the scroll below depends on one of the
                // two lookups having set it.
                if (this.VisualChildrenCount != 0)
                {
                    try
                    {
                        Decorator child = VisualTreeHelper.GetChild(ExplorerGrid, 0) as Decorator;

                        if (child == null)
                        {
                            throw new Exception("VisualTreeHelper.GetChild(ExplorerGrid, 0)");
                        }

                        scroll = child.Child as ScrollViewer;

                        if (scroll == null)
                        {
                            throw new Exception("VisualTreeHelper.GetChild(ExplorerGrid, 0)");
                        }
                    }
                    catch
                    { }
                }

                // The offset is the row index; this addresses rows only when the grid scrolls by
                // item. For example, an index of 5 asks for the sixth row at the top.
                scroll.ScrollToVerticalOffset(index);

                selectCommand.Execute(model);
                // Not awaited, so selection returns at once while the timer runs in the
                // background.
                Task restore = RestorePaging();
            }
            else
            {
                selectCommand.Execute(null);
                ExplorerGrid.SelectedItem = null;
            }
        }

        /// <summary>
        /// Waits 1500 ms without staying on the UI thread because of ConfigureAwait(false), then
        /// goes back through the dispatcher to restore the grid's paging action.
        /// </summary>
        private async Task RestorePaging()
        {
            await Task.Delay(1500).ConfigureAwait(false);

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                this.ExplorerGrid.ScrollPagingAction = LoadPage;
            });
        }

        /// <summary>
        /// Guarded because the paging action could fire before MvxWpfView_Loaded has created the
        /// command wrapper.
        /// </summary>
        private void LoadPage()
        {
            if (loadMoreCommand != null)
            {
                loadMoreCommand.Execute();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree below element. Each child is checked by type and
        /// Name before its own children are searched, so the first match in pre-order wins. Returns
        /// null when nothing matches.
        /// </summary>
        public T FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
        {
            T childElement = null;

            int nChildCount = VisualTreeHelper.GetChildrenCount(element);

            for (int i = 0; i < nChildCount; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                if (child != null)
                {
                    if (child is T && child.Name.Equals(sChildName))
                    {
                        childElement = (T)child;
                        break;
                    }

                    childElement = FindElementByName<T>(child, sChildName);
                    if (childElement != null)
                        break;
                }
            }

            return childElement;
        }

        /// <summary>
        /// Clears the grid selection only when a single item was being tracked, then puts the sort
        /// glyphs back to the default state. The request argument is optional so the method can
        /// also be called directly.
        /// </summary>
        private void ResetGridSettings(ResetGridSortAndSelectionSettingsRequest obj = null)
        {
            if (selectedItem != null)
            {
                ExplorerGrid.SelectedItem = null;
            }

            SetDefaultSorting();
        }

        private void ExplorerGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var obj = (DependencyObject)e.OriginalSource;

            // Double clicks with any button other than left are swallowed and do nothing.
            if (e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            // When SelectedIndex is 1 or more and the selected row is not under the mouse, the
            // double click landed elsewhere and is ignored rather than acting on the selected
            // item.
            if (ExplorerGrid.SelectedIndex > 0)
            {
                if (ExplorerGrid.ItemContainerGenerator.ContainerFromIndex(ExplorerGrid.SelectedIndex) is DataGridRow active && !active.IsMouseOver)
                {
                    e.Handled = true;
                    return;
                }
            }

            while (!(obj is DataGridCell || obj is DataGridColumnHeader) && obj != null) obj = VisualTreeHelper.GetParent(obj);

            // Clicks that are on neither a cell nor a header, such as on blank space, stop here.
            if (obj == null)
            {
                return;
            }

            // A header double click is marked handled but still falls through to the checks below,
            // which require a cell except in the repository branch.
            if (obj is DataGridColumnHeader)
            {
                e.Handled = true;
            }

            // Repository rows are handled through an ExplorerViewModel data context; a secret
            // server repository is unlocked when its command allows it.
            if (ExplorerGrid.SelectedItem is RepositoryViewModel repository)
            {
                if (ExplorerGrid.DataContext is ExplorerViewModel explorerViewModel)
                {
                    if (repository.IsSecretServerRepository)
                    {
                        if (explorerViewModel.UnlockRepositoryCommand.CanExecute())
                        {
                            explorerViewModel.UnlockRepositoryCommand.Execute();
                        }
                    }
                }
            }
            else if (obj is DataGridCell && ExplorerGrid.SelectedItem is SecretViewModel
                     && ExplorerGrid.DataContext is SharedSecretsViewModel model && model.ConnectCommand.CanExecute())
            {
                // A connection row opens its session, as the Connect button does.
                model.ConnectCommand.Execute();
            }
            else if (obj is DataGridCell && ExplorerGrid.SelectedItem is FolderViewModel
                     && ExplorerGrid.DataContext is SharedSecretsViewModel folderModel)
            {
                // A folder row goes to that folder in the explorer.
                folderModel.FolderDoubleClickCommand.Execute();
            }
        }

        /// <summary>
        /// Repository rows hide the properties panel. Other items show it and clear the
        /// multi-selection, so single and multi selection are not active at once. The view model is
        /// told about every change, with null for no selection or a non-entity item.
        /// </summary>
        private void ExplorerGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ExplorerGrid.SelectedItem != null && canSelect)
            {
                if (ExplorerGrid.SelectedItem is RepositoryViewModel)
                {
                    selectedItem = null;
                    this.HideProperties();
                }
                else
                {
                    selectedItem = ExplorerGrid.SelectedItem;
                    ShowProperties();
                    UnselectAllMultiselect();
                }
            }
            else
            {
                selectedItem = null;
                this.HideProperties();
            }

            selectCommand.Execute(ExplorerGrid.SelectedItem as RepositoryEntityViewModel);
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.HideProperties();
        }

        /// <summary>
        /// Keeps the properties panel in step with the grid's current selection whenever the grid
        /// is pressed.
        /// </summary>
        private void ExplorerGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (this.ExplorerGrid.SelectedItem != null)
            {
                ShowProperties();
                this.selectedItem = ExplorerGrid.SelectedItem;
            }
            else
            {
                this.selectedItem = null;
                this.HideProperties();
            }
        }

        /// <summary>
        /// Walks up from source until it finds a T. Visual and Visual3D nodes use the visual
        /// parent; other nodes, such as a text run, use the logical parent. Returns source itself
        /// if it is already a T, or null at the top of the tree.
        /// </summary>
        private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            while (source != null && !(source is T))
            {
                DependencyObject parent = null;
                if (source is Visual || source is System.Windows.Media.Media3D.Visual3D)
                {
                    parent = VisualTreeHelper.GetParent(source);
                }

                if (parent == null)
                {
                    source = LogicalTreeHelper.GetParent(source);
                }
                else
                {
                    source = parent;
                }
            }
            return source as T;
        }

        /// <summary>
        /// Handling the right press keeps the grid from changing its selection. Selection and the
        /// context menu are dealt with on release in ExplorerGrid_PreviewMouseRightButtonUp.
        /// </summary>
        private void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Toggles the clicked column: Ascending becomes Descending, and Descending or null becomes
        /// Ascending. The order is sent to the view model, and the event is marked handled so the
        /// grid does not also sort its view itself.
        /// </summary>
        private void ExplorerGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if (e.Column.SortDirection == ListSortDirection.Ascending)
            {
                e.Column.SortDirection = ListSortDirection.Descending;
            }
            else
            {
                e.Column.SortDirection = ListSortDirection.Ascending;
            }

            // Value is safe to read because the direction was set just above.
            var sortDirection = e.Column.SortDirection;
            var sortColumn = e.Column.SortMemberPath;

            setSortingCommand.Execute(new UpdateModelSortingRequest { SortDirection = sortDirection.Value, SortColumn = sortColumn });
            this.UnselectAllMultiselect();
            e.Handled = true;
        }

        /// <summary>
        /// Changes only the sort glyphs: the name column shows ascending and every other column
        /// shows none. No sorting request is sent to the view model.
        /// </summary>
        private void SetDefaultSorting()
        {
            foreach (DataGridColumn column in ExplorerGrid.Columns)
            {
                if (column.SortMemberPath == Constants.NameColumn)
                {
                    column.SortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    column.SortDirection = null;
                }
            }
        }

        /// <summary>
        /// The first move with the left button down records the start point. Once the pointer has
        /// moved past the system drag distance horizontally or vertically, StartDrag is called.
        /// Releasing the button clears the start point.
        /// </summary>
        private void ExplorerGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !isDragging)
            {
                Point position = e.GetPosition(null);
                if (!startPoint.HasValue)
                {
                    startPoint = position;
                }

                if (Math.Abs(position.X - startPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(position.Y - startPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance)
                {

                    StartDrag(e);
                }
            }
            else
            {
                startPoint = null;
            }
        }

        private void StartDrag(MouseEventArgs e)
        {
        }

        /// <summary>
        /// Makes the button's context menu visible, gives it the shared menu template and opens it
        /// to the right of the button.
        /// </summary>
        private void Bt_AddConnection_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.ContextMenu.Visibility = Visibility.Visible;
            (button).ContextMenu.Template = (ControlTemplate)Application.Current.TryFindResource("ContextMenuTemplate");
            (button).ContextMenu.PlacementTarget = button;
            (button).ContextMenu.Placement = PlacementMode.Right;
            (button).ContextMenu.IsOpen = true;
            (button).ContextMenu.StaysOpen = true;
        }

        /// <summary>
        /// The filter is sent to the view model only when Return is pressed, not on each keystroke;
        /// each keystroke still clears the multi-selection through TbFilter_TextChanged.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.filterChangedCommand?.Execute((e.OriginalSource as TextBox).Text);
                this.UnselectAllMultiselect();
            }

        }

        private void BlockAutoScrolling(object sender, System.Windows.RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A right press hides the button's context menu and is swallowed, so it does not open on
        /// right click; Bt_AddConnection_Click makes it visible again.
        /// </summary>
        private void Bt_AddConnection_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            var button = sender as Button;
            (sender as Button).ContextMenu.Visibility = Visibility.Hidden;
            var popup = button.ContextMenu;
        }

        private void BtnAddFavorite_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Handled so that the click does not also select the row. The target item comes from the
        /// button's Tag.
        /// </summary>
        private void ButtonAddFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var point = e.GetPosition(null);
            var hitTest = ExplorerGrid.InputHitTest(point);
            var button = (sender as Button);
            var obj = button.Tag;
            addFavoriteCommand.Execute(obj as RepositoryEntityViewModel);
        }

        private void ButtonRemoveFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var point = e.GetPosition(null);
            var hitTest = ExplorerGrid.InputHitTest(point);
            var button = (sender as Button);
            var obj = button.Tag;
            removeFavoriteCommand.Execute(obj as RepositoryEntityViewModel);
        }


        /// <summary>
        /// The payload is checked in order: folder, then secret, then a non-empty list; the first
        /// one found decides that a move is in progress. What is selected afterwards is the drop
        /// target, not the payload.
        /// </summary>
        private void ExplorerGrid_Drop(object sender, DragEventArgs e)
        {
            var folder = e.Data.GetData(typeof(FolderViewModel));
            var secret = e.Data.GetData(typeof(SecretViewModel));
            var model = e.Data.GetData(typeof(List<RepositoryEntityViewModel>));

            object objectToMove = null;
            if (folder is FolderViewModel)
            {
                objectToMove = folder;
            }
            else if (secret is SecretViewModel)
            {
                objectToMove = secret;
            }
            else if (model is List<RepositoryEntityViewModel> repe)
            {
                if (repe.Count > 0)
                {
                    objectToMove = repe;
                }
            }

            FrameworkElement feOrigin = e.OriginalSource as FrameworkElement;
            var dataContext = feOrigin?.DataContext;
            var currentFolderViewModel = dataContext;
            // Dropping on a folder row selects that folder; dropping on a secret row selects the
            // explorer view model's current folder.
            if (objectToMove != null)
            {
                if (currentFolderViewModel is FolderViewModel folder1)
                {
                    this.selectCommand.Execute(folder1);
                }
                else if (currentFolderViewModel is SecretViewModel)
                {
                    var obj = (ExplorerGrid?.DataContext as ExplorerViewModel).Folder;
                    if (obj != null)
                    {
                        this.selectCommand.Execute(obj);
                    }
                }
            }
        }

        /// <summary>
        /// A drop on the blank background selects the explorer view model's current folder,
        /// provided a supported payload and a current folder are both present.
        /// </summary>
        private void BackgroundBorder_Drop(object sender, DragEventArgs e)
        {
            var folder = e.Data.GetData(typeof(FolderViewModel));
            var secret = e.Data.GetData(typeof(SecretViewModel));
            var model = e.Data.GetData(typeof(List<RepositoryEntityViewModel>));

            object objectToMove = null;
            if (folder is FolderViewModel)
            {
                objectToMove = folder;
            }
            else if (secret is SecretViewModel)
            {
                objectToMove = secret;
            }
            else if (model is List<RepositoryEntityViewModel> repe)
            {
                if (repe.Count > 0)
                {
                    objectToMove = repe;
                }
            }

            var obj = (ExplorerGrid?.DataContext as ExplorerViewModel).Folder;
            
            if (objectToMove != null && obj != null)
            {
                this.selectCommand.Execute(obj);
            }
        }

        /// <summary>
        /// Ctrl and Shift clicks maintain the custom multi-selection and are marked handled so the
        /// grid does not run its own extended selection; plain clicks pass through unchanged.
        /// </summary>
        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isDragging = false;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                var dataGridRow = sender as CustomDataGridRow;
                if (dataGridRow != null)
                {
                    var item = dataGridRow.DataContext as RepositoryEntityViewModel;

                    if (item != null)
                    {
                        // The grid's single selection is cleared so it is not active together with
                        // the multi-selection.
                        if (this.ExplorerGrid.SelectedItem != null)
                        {
                            this.ExplorerGrid.SelectedItem = null;
                        }

                        // Ctrl toggles the row. Adding it makes it the new anchor and the last
                        // Shift position; removing it keeps it as the anchor but sets prevIndex to
                        // -1, so the next Shift click selects from that row to the anchor.
                        if (!multiSelectItems.Contains(item))
                        {
                            this.multiSelectItems.Add(item);
                            setSelectedItemsCommand.Execute(multiSelectItems);
                            item.IsMultiSelected = true;
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = dataGridRow.GetIndex();
                            this.prevIndex = this.initialShiftIndexSelection;
                        }
                        else
                        {
                            this.multiSelectItems.Remove(item);
                            setSelectedItemsCommand.Execute(multiSelectItems);
                            item.IsMultiSelected = false;
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = dataGridRow.GetIndex();
                            this.prevIndex = -1;
                        }
                    }
                }

                e.Handled = true;
                return;
            }

      
            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                var dataGridRow = sender as CustomDataGridRow;

                if (dataGridRow != null)
                {
                    var index = dataGridRow.GetIndex();
                    var item = dataGridRow.DataContext as RepositoryEntityViewModel;

                    if (item != null)
                    {
                        if (this.ExplorerGrid.SelectedItem != null)
                        {
                            this.ExplorerGrid.SelectedItem = null;
                        }

                        // For example, Ctrl-click row 3 gives anchor 3 and prev 3. Shift-clicking
                        // row 6 selects 3 to 6. Shift-clicking row 4 then removes 5 to 6.
                        // Shift-clicking row 1 removes 3 to 4 and selects 1 to 3. Shift-clicking
                        // row 2 removes row 1, leaving 2 to 3.
                        if (isFirstShift)
                        {
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = dataGridRow.GetIndex();

                            if (!multiSelectItems.Contains(item))
                            {
                                this.multiSelectItems.Add(item);
                                item.IsMultiSelected = true;
                                setSelectedItemsCommand.Execute(multiSelectItems);
                            }

                        }
                        else if (index > initialShiftIndexSelection)
                        {
                            if (index > prevIndex)
                            {
                                if (prevIndex < initialShiftIndexSelection && prevIndex >= 0)
                                {
                                    UnselectRangeDataGridRow(prevIndex, initialShiftIndexSelection);
                                }

                                SelectRangeDataGridRow(initialShiftIndexSelection, index);
                            }
                            else
                            {
                                UnselectRangeDataGridRow(index + 1, prevIndex);
                            }
                        }
                        else if (index < prevIndex && prevIndex >= 0)
                        {
                            UnselectRangeDataGridRow(initialShiftIndexSelection, prevIndex);
                            SelectRangeDataGridRow(index, initialShiftIndexSelection);
                        }
                        else if (index > prevIndex && prevIndex >= 0)
                        {
                            if (prevIndex <= initialShiftIndexSelection)
                            {
                                UnselectRangeDataGridRow(prevIndex, index - 1);
                            }
                            else
                            {
                                SelectRangeDataGridRow(index, prevIndex);
                            }
                        }
                        else
                        {
                            SelectRangeDataGridRow(index, initialShiftIndexSelection);
                        }

                        prevIndex = index;
                    }
                }

                e.Handled = true;
                return;
            }

            e.Handled = false;

        }

        /// <summary>
        /// Adds rows startIndex to stopIndex inclusive, skipping rows already present, then sends
        /// the list once. Nothing is added when startIndex is greater than stopIndex, and both
        /// indexes must lie within Items.
        /// </summary>
        private void SelectRangeDataGridRow(int startIndex, int stopIndex)
        {
            for (int i = startIndex; i <= stopIndex; i++)
            {
                var item = this.ExplorerGrid.Items[i] as RepositoryEntityViewModel;
                if (!multiSelectItems.Contains(item))
                {
                    this.multiSelectItems.Add(item);
                    item.IsMultiSelected = true;
                }
            }

            setSelectedItemsCommand.Execute(multiSelectItems);
        }

        /// <summary>
        /// Removes rows startIndex to stopIndex inclusive that are in the list and clears their
        /// flags, then sends the list once; it does nothing when startIndex is greater than
        /// stopIndex.
        /// </summary>
        private void UnselectRangeDataGridRow(int startIndex, int stopIndex)
        {
            for (int i = startIndex; i <= stopIndex; i++)
            {
                var item = this.ExplorerGrid.Items[i] as RepositoryEntityViewModel;
                if (multiSelectItems.Contains(item))
                {
                    this.multiSelectItems.Remove(item);
                    item.IsMultiSelected = false;
                }
            }

            setSelectedItemsCommand.Execute(multiSelectItems);
        }

        /// <summary>
        /// Clears the flag on every grid item, empties the list, resets the Shift anchor state and
        /// sends a new empty list to the view model. This runs even when nothing was selected.
        /// </summary>
        private void UnselectAllMultiselect()
        {
            if (multiSelectItems.Count > 0)
            {
                foreach (var item in this.ExplorerGrid.Items)
                {
                    if (item is RepositoryEntityViewModel repositoryEntityViewModel)
                    {
                        repositoryEntityViewModel.IsMultiSelected = false;
                    }
                }
                multiSelectItems.Clear();
            }

            this.isFirstShift = true;
            this.initialShiftIndexSelection = 0;
            this.prevIndex = -1;
            setSelectedItemsCommand.Execute(new List<RepositoryEntityViewModel>());

        }

        private void ExplorerGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.UnselectAllMultiselect();
            }
        }

        /// <summary>
        /// Preview handling on the whole view catches Escape even when a child control handles
        /// KeyDown first.
        /// </summary>
        private void MvxWpfView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.UnselectAllMultiselect();
            }
        }

        private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.UnselectAllMultiselect();
        }

        /// <summary>
        /// Handled so that the checkbox click does not select the row. The clicked item's flag is
        /// toggled, and the list is then rebuilt from every grid item whose flag is set, in grid
        /// order.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var point = e.GetPosition(null);
            var hitTest = ExplorerGrid.InputHitTest(point);
            var checkbox = (sender as CheckBox);
            var entityVM = checkbox.Tag as RepositoryEntityViewModel;

            // The item is about to become multi-selected, so the single selection and its
            // properties panel are cleared first.
            if (!entityVM.IsMultiSelected)
            {
                selectedItem = null;
                HideProperties();
            }
            
            if (this.ExplorerGrid.SelectedItem != null)
            {
                this.ExplorerGrid.SelectedItem = null;
            }

            entityVM.IsMultiSelected = !entityVM.IsMultiSelected;
    
            var tempMultiSelectItems = new List<RepositoryEntityViewModel>();
            foreach (var item in ExplorerGrid.Items)
            {
                if (item is RepositoryEntityViewModel)
                {
                    var model = (RepositoryEntityViewModel)item;
                    if (model.IsMultiSelected)
                    {
                        // Get the DataGridRow object from the index
                        var dataGridRow = this.ExplorerGrid.ItemContainerGenerator.ContainerFromItem(model) as CustomDataGridRow;

                        // ContainerFromItem returns null for rows that are not realized; the
                        // anchor ends up on the last realized flagged row. For example, with rows
                        // 2 and 5 flagged and row 7 checked, the anchor is 7 when that row is
                        // realized.
                        if (dataGridRow != null)
                        {
                            this.isFirstShift = false;
                            this.initialShiftIndexSelection = dataGridRow.GetIndex();
                        }

                        tempMultiSelectItems.Add((RepositoryEntityViewModel)model);

                        if (!multiSelectItems.Contains(model))
                        {
                            this.multiSelectItems.Add(model);
                        }
                    }
                }
            }

            // The rebuilt list replaces multiSelectItems and is sent to the view model, so the
            // list matches exactly the flagged items.
            multiSelectItems = tempMultiSelectItems;
            setSelectedItemsCommand.Execute(tempMultiSelectItems);
        }

        /// <summary>
        /// Three-state select-all. Indeterminate stops selecting items that load later and clears
        /// the list. Checked turns that on, hides the panel and adds every current grid item to the
        /// list. Unchecked only turns it off.
        /// </summary>
        private void Selection3StateButton_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = (sender as ToggleButton);

            var viewModel = ExplorerGrid.DataContext as SharedSecretsViewModel;

            if (viewModel != null)
            {
                this.isFirstShift = true;

                if (toggleButton.IsChecked == null)
                {
                    viewModel.NeedToSelectLoadingItems = false;
                    multiSelectItems.Clear();
                }
                else if (toggleButton.IsChecked.Value)
                {
                    viewModel.NeedToSelectLoadingItems = true;
                    HideProperties();

                    foreach (var item in ExplorerGrid.Items)
                    {
                        if (item is RepositoryEntityViewModel)
                        {
                            var model = (RepositoryEntityViewModel)item;
                            if (!multiSelectItems.Contains(model))
                            {
                                multiSelectItems.Add(model);
                            }
                        }
                    }
                }
                else
                {
                    viewModel.NeedToSelectLoadingItems = false;
                }
            }
        }

        /// <summary>
        /// Covers available space (blank area) clicked when right clicking in ExplorerGrid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BorderCell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the border's own context menu at the mouse with the shared template. The event
            // is always handled; a border without a ContextMenu just swallows the click.
            var border = (sender as Border);
            var context = border.ContextMenu;
            if (context != null)
            {
                context.Template = (ControlTemplate)Application.Current.TryFindResource("ContextMenuTemplate");
                context.PlacementTarget = border;
                context.Placement = PlacementMode.MousePoint;
                context.IsOpen = true;
                context.StaysOpen = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Selects the row under the mouse if needed and shows the context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ExplorerGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            // The border comes from the element directly under the mouse, while the row comes from
            // the event's original source; ShowContextMenu needs that border to have a
            // ContextMenu.
            var mouseOverElement = Mouse.DirectlyOver as DependencyObject;

            Border border = VisualUpwardSearch<Border>(mouseOverElement);

            // When tbSelected is visible, right-clicking a row that is multi-selected opens the
            // menu for that selection; otherwise the multi-selection is cleared and the clicked
            // row becomes the single selection before the menu opens.
            if (this.tbSelected.Visibility == Visibility.Visible)
            {
                var item = VisualUpwardSearch<CustomDataGridRow>(e.OriginalSource as DependencyObject);
                
                if (item != null)
                {
                    if (item.IsMultiSelected)
                    {
                        ShowContextMenu(border);
                    }
                    else
                    {
                        this.UnselectAllMultiselect();
                        item.IsSelected = true;
                        this.ExplorerGrid.SelectedItem = item.DataContext as RepositoryEntityViewModel;
                        // Waits 100 ms after changing the selection before opening the menu,
                        // yielding the UI thread in between.
                        await Task.Delay(100);
                        ShowContextMenu(border);
                    }
                }
            }
            else
            {
                // Right clicks that are not on a row do nothing here. Rows are compared with the
                // current selection by Id rather than by reference, so the same entity in a
                // different instance counts as already selected.
                var item = VisualUpwardSearch<CustomDataGridRow>(e.OriginalSource as DependencyObject);

                if (item != null)
                {
                    if (this.ExplorerGrid.SelectedItem == null)
                    {
                        item.IsSelected = true;
                        this.ExplorerGrid.SelectedItem = item.DataContext as RepositoryEntityViewModel;
                        await Task.Delay(100);
                        ShowContextMenu(border);
                    }
                    else
                    {
                        var selectedItem = this.ExplorerGrid.SelectedItem as RepositoryEntityViewModel;
                        if (selectedItem != null)
                        {
                            var actualItem = item.DataContext as RepositoryEntityViewModel;
                            if (actualItem != null)
                            {
                                if (actualItem.Id == selectedItem.Id)
                                {
                                    ShowContextMenu(border);
                                }
                                else
                                {
                                    item.IsSelected = true;
                                    this.ExplorerGrid.SelectedItem = item.DataContext as RepositoryEntityViewModel;
                                    await Task.Delay(200);
                                    ShowContextMenu(border);
                                }
                            }
                        }
                    }
                }
            }

            
        }

        /// <summary>
        /// Needs border and its ContextMenu to be non-null. The menu opens at the mouse with the
        /// shared template and stays open until it is dismissed.
        /// </summary>
        private void ShowContextMenu(Border border)
        {
            var context = border.ContextMenu;
            context.Template = (ControlTemplate)Application.Current.TryFindResource("ContextMenuTemplate");
            context.PlacementTarget = border;
            context.Placement = PlacementMode.MousePoint;
            context.IsOpen = true;
            context.StaysOpen = true;
        }

        /// <summary>
        /// While the pointer is over the config button, the column filter popup stays open through
        /// outside clicks; after the pointer leaves, a click outside closes it.
        /// </summary>
        private void BtnConfig_MouseEnter(object sender, MouseEventArgs e)
        {
            ColumnFilterMenuPopup.StaysOpen = true;
        }

        private void BtnConfig_MouseLeave(object sender, MouseEventArgs e)
        {
            ColumnFilterMenuPopup.StaysOpen = false;
        }

        private void BtnColumnFilter_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void PART_LeftHeaderGripper_DragStarted(object sender, DragStartedEventArgs e)
        {
         if (e.HorizontalOffset > 0)
            {
                var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();
            }
        }

        private void PART_LeftHeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // changing a column width because of dragging; lastcolumn = resizable. expand if can and doesn't exceed space and shrink if there's space
            var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();

            // The last visible column needs a filter entry with a matching UnequalName for its
            // minimum width to be found.
            var minColumnWidth = this.ColumnDefinitionsFilterList.Where(c => c.ColumnDefinition.UnequalName == lastColumn.SortMemberPath).FirstOrDefault().ColumnDefinition.MinColumnWidth;

            // display columns width as sum
            double totalColumnsWidth = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            // Widening only grows the last column, by 20 pixels, when the columns still fit in the
            // grid and that column is at or below its minimum; with a minimum of 100 and a width
            // of 95 it becomes 115.
            if (e.HorizontalChange > 0)
            {
                if (this.ExplorerGrid.ActualWidth >= totalColumnsWidth)
                {
                    if (lastColumn.ActualWidth <= minColumnWidth)
                    {
                        lastColumn.Width = lastColumn.ActualWidth + 20;
                    }
                }
            }
            else
            {
                // When narrowing while the columns overflow, the last column changes by a
                // hundredth of the drag if it is above its minimum (a drag of -50 takes off 0.5);
                // otherwise it stays as it is. When the columns fit, it becomes star width and
                // fills the remaining space.
                if (this.ExplorerGrid.ActualWidth < totalColumnsWidth)
                {
                    lastColumn.Width = lastColumn.ActualWidth > minColumnWidth ? lastColumn.ActualWidth + (e.HorizontalChange / 100) : lastColumn.ActualWidth;
                }
                else
                {
                    lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
            }
        }

        /// <summary>
        /// After a column resize, the last column is made to fill or stretch as the width allows,
        /// and all widths and positions are saved.
        /// </summary>
        private void PART_LeftHeaderGripper_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();

            // display columns width as sum
            double totalColumnsWidth = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            AdjustLastColumn();
            this.SaveExistingColumnsSize();

        }

        private void ExplorerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ExplorerGrid.ActualWidth > 0)
            {
                // The status check avoids completing the task twice;
                // TaskCompletionSource.SetResult throws if the task has already completed.
                if (this.dataGridSizeSetted.Task.Status != TaskStatus.RanToCompletion)
                {
                    this.dataGridSizeSetted.SetResult(true);
                }

                // Columns are readjusted and saved only after a window resize has been flagged and
                // the grid width has really changed.
                if (ExplorerGrid.ActualWidth != prevWidth && mainWindowSizeChanged)
                {
                    mainWindowSizeChanged = false;
                    prevWidth = ExplorerGrid.ActualWidth;
                    AdjustLastColumn();
                    this.SaveExistingColumnsSize();
                }
            }

          
        }

        /// <summary>
        /// Applies the loaded settings to the grid columns, visiting the columns in display order.
        /// It needs at least one selected entry, since the first and last selected entries are
        /// dereferenced. An empty list changes nothing.
        /// </summary>
        private void UpdateColumnsSize()
        {
            if (this.ColumnDefinitionsFilterList.Count > 0)
            {
                // First and last here follow the order of the filter list, not the grid's display
                // order.
                var firstColumn = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected == true).FirstOrDefault();

                var displayColumns = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected == true).Count();

                var lastColumn = this.ColumnDefinitionsFilterList.Where(c => c.IsSelected == true).LastOrDefault();

                var displayIndexes = this.ExplorerGrid.Columns.ToList().Where(c => c.Visibility == Visibility.Visible).Select(c => c.DisplayIndex).ToList();

                var visibleColumn = this.ExplorerGrid.Columns.ToList().Where(c => c.Visibility == Visibility.Visible).ToList().Count();

                foreach (var column in this.ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex))
                {
                    foreach (var columnDef in this.ColumnDefinitionsFilterList)
                    {
                        if (column.SortMemberPath == columnDef.ColumnDefinition.UnequalName)
                        {
                            if (columnDef.IsSelected)
                            {
                                // Star-width columns other than the first and last selected ones
                                // get their default width, or their minimum width when they were
                                // the last column the previous time this view was laid out.
                                if (column.Width.IsStar && !column.SortMemberPath.Equals(lastColumn.ColumnDefinition.UnequalName) && !column.SortMemberPath.Equals(firstColumn.ColumnDefinition.UnequalName))
                                {
                                    column.Width = columnDef.ColumnDefinition.DefaultColumnWidth;

                                    if (prevViewName == viewName && prevLastColumn == column.SortMemberPath)
                                    {
                                        column.Width = columnDef.ColumnDefinition.MinColumnWidth;
                                    }
                                }
                                else
                                {
                                    // Other selected columns get their default width and a minimum
                                    // width, which is 1.5 times the stored minimum for columns
                                    // that cannot be hidden; 80 becomes 120.
                                    if (columnDef.ColumnDefinition.CanBeHidden)
                                    {
                                        column.Width = columnDef.ColumnDefinition.DefaultColumnWidth;
                                        column.MinWidth = columnDef.ColumnDefinition.MinColumnWidth;
                                    }
                                    else
                                    {
                                        column.Width = columnDef.ColumnDefinition.DefaultColumnWidth;
                                        column.MinWidth = (columnDef.ColumnDefinition.MinColumnWidth * 1.5);
                                    }
                                }
                                // A stored DisplayIndex of 0 or more restores the saved position;
                                // a negative value leaves the column where it is.
                                if (columnDef.ColumnDefinition.DisplayIndex >= 0)
                                {
                                    column.DisplayIndex = columnDef.ColumnDefinition.DisplayIndex;
                                }
                            }

                            // Every matched column takes its visibility, sortability and
                            // upper-cased header from its filter entry, whether or not it is
                            // selected.
                            column.Visibility = columnDef.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                            column.CanUserSort = columnDef.ColumnDefinition.CanBeSorted;
                            column.Header = columnDef.ColumnDefinition.DisplayName.ToUpperInvariant();
                        }
                    }
                }

                int displayIndex = 0;

                this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList().ForEach(c => c.DisplayIndex = displayIndex++);

                // display columns width as sum
                double totalColumnsWidth = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

                // The last visible column fills the remaining space only when the grid has a width
                // and main_grid is at least as wide as the columns together.
                if (this.ExplorerGrid.ActualWidth > 0 && this.main_grid.ActualWidth >= totalColumnsWidth)
                {
                    this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }

                // Recorded so that the next call for the same view can tell which column was last
                // before.
                this.prevLastColumn = lastColumn.ColumnDefinition.UnequalName;
                this.prevViewName = this.viewName;

                this.automationExplorerHeaders.ItemsSource = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
            }
        }

        /// <summary>
        /// ToList gives the filter UI a new list that holds the same entry objects as
        /// ColumnDefinitionsFilterList.
        /// </summary>
        private void ColumnFilterMenuPopup_Opened(object sender, EventArgs e)
        {
            //columnfilter class has customized binding, avoid databinding to avoid conflicts
            ColumnFilter.DataContext = this;

            //column filter ui to submit settings from ui
            ColumnFilter.SetColumnsList(ColumnDefinitionsFilterList.ToList());
        }

        /// <summary>
        /// Keeps the column of the first filter entry fixed at display index 0. If another column
        /// is dragged in front of it, every other visible column moves one place later and the
        /// fixed column goes back to 0. The layout is then adjusted and saved.
        /// </summary>
        private void ExplorerGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault().SortMemberPath != ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName)
            {
                foreach (DataGridColumn column in this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible))
                {
                    if (!column.SortMemberPath.Equals(ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName))
                    {
                        column.DisplayIndex = column.DisplayIndex + 1;
                    }
                    else
                    {
                        column.DisplayIndex = 0;
                    }
                }
            }

            this.AdjustLastColumn();
            this.SaveExistingColumnsSize();
        }

        /// <summary>
        /// Needs at least one visible column. When the visible columns fit in the grid, the last
        /// one becomes star width and takes the leftover space; in an 800-pixel grid with 200 and
        /// 150 before it, it gets 450. Otherwise it is held at its current pixel width, so the grid
        /// scrolls horizontally.
        /// </summary>
        private void AdjustLastColumn()
        {
            double totalColumnsWidth = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);


            var lastColumn = this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();

            // display columns width as sum
            if (ExplorerGrid.ActualWidth >= totalColumnsWidth)
            {
                lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            else
            {
                lastColumn.Width = lastColumn.ActualWidth;
            }

            // A single visible column is always star width, whatever its current width.
            if (this.ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Count() == 1)
            {
                lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        /// <summary>
        /// Copies each selected column's actual width, cut to an integer (123.7 becomes 123), and
        /// its display index into its filter entry, then saves the whole list under viewName.
        /// Unselected entries keep their earlier values.
        /// </summary>
        private void SaveExistingColumnsSize()
        {
            foreach (DataGridColumn column in this.ExplorerGrid.Columns)
            {
                foreach (ColumnDefinitionFilter columnDef in this.ColumnDefinitionsFilterList)
                {
                    if (columnDef.ColumnDefinition.UnequalName == column.SortMemberPath)
                    {
                        if (columnDef.IsSelected)
                        {
                            columnDef.ColumnDefinition.DefaultColumnWidth = (int)column.ActualWidth;
                            columnDef.ColumnDefinition.DisplayIndex = column.DisplayIndex;
                        }
                    }
                }
            }

            this.columnDefinitionManager.SaveColumnDefinitionSettings(this.viewName, this.ColumnDefinitionsFilterList);
        }

        private void ExplorerGrid_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        private void MvxWpfView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.ActualWidth > 0)
            {
                // Window resizes are flagged only after the grid has first been sized, so the
                // layout passes before the columns are built do not adjust or save them.
                if (this.dataGridSizeSetted.Task.Status == TaskStatus.RanToCompletion)
                {
                    mainWindowSizeChanged = true;
                }
            }
        }

        private void grd_properties_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The width is saved only when the panel is at least the minimum width resource minus
            // the margin (a minimum of 250 gives 235), a single item is selected, and the panel is
            // not being hidden.
            if (this.brd_properties.ActualWidth >= (double)Application.Current.FindResource("ExplorerGridMinimumPropertiesWidthKey") - PROPERTIES_PANEL_MARGIN)
            {
                if (this.selectedItem != null && !this.isHidingProperties)
                {
                    Settings.Default.PropertiesPanelWidth = this.brd_properties.ActualWidth;
                    Settings.Default.Save();
                    // Stores the raw width of the properties column; the getter then subtracts the
                    // margin when the filter box width is set.
                    SearchBoxWidth = this.main_grid.ColumnDefinitions[2].ActualWidth;
                }
            }

            tbFilter.Width = SearchBoxWidth;
        }

        /// <summary>
        /// Collapses the properties column to 0 and hides its splitter. MinWidth is cleared because
        /// the column's minimum would otherwise stop it shrinking to 0.
        /// </summary>
        private void HideProperties()
        {
            this.isHidingProperties = true;

            this.main_grid.ColumnDefinitions[2].MinWidth = 0;
            this.main_grid.ColumnDefinitions[2].Width = new GridLength(0);

            this.PropertiesSplitter.Visibility = Visibility.Collapsed;

            // Forces a layout pass so that AdjustLastColumn reads the grid's widened ActualWidth
            // rather than the old value.
            this.ExplorerGrid.UpdateLayout();
            this.AdjustLastColumn();
            this.isHidingProperties = false;
        }        

        /// <summary>
        /// Restores the saved properties width and the minimum from the resource, and shows the
        /// splitter.
        /// </summary>
        private void ShowProperties()
        {
            this.main_grid.ColumnDefinitions[2].Width = new GridLength(Settings.Default.PropertiesPanelWidth);
            this.main_grid.ColumnDefinitions[2].MinWidth = (double)Application.Current.FindResource("ExplorerGridMinimumPropertiesWidthKey");

            this.PropertiesSplitter.Visibility = Visibility.Visible;
        }

        private void MvxWpfView_Loaded_1(object sender, RoutedEventArgs e)
        {
            // The properties panel starts hidden once the view has a real size.
            if(this.ActualWidth > 0 && this.ActualHeight > 0)
            {
                HideProperties();
            }
        }

    }
}
