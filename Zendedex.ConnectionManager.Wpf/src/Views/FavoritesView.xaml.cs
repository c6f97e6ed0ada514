/*
 * Shows a paged, sortable grid of repository entities (ExplorerGrid) bound one-way to
 * FavoritesViewModel.Content, with a resizable properties side panel, Ctrl, Shift and checkbox
 * multi-selection, and per-view column layouts that are loaded and saved through
 * IColumnDefinitionManager. Column setup waits on three TaskCompletionSource gates, completed by
 * the grid-size, content-change and layout handlers; InitColumns then loads the settings and
 * UpdateColumnsSize applies them on the dispatcher. ExplorerGrid_Loaded creates the command
 * wrappers that forward sorting, filtering, paging, selection and favorite changes to the view
 * model, so handlers that use them rely on the grid having loaded first. The multi-selection
 * fields multiSelectItems, isFirstShift, initialShiftIndexSelection and prevIndex are shared by
 * the row-click, checkbox, range and clear-all methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using MvvmCross.Binding.BindingContext;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;
using MvvmCross;
using MvvmCross.Core;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Wpf.Properties;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.UserControls;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    [TabPresentationAttribute(TabControl = "AppTabs", ContextTab = true, ShowInMainWindow = true, OpenNewTab = false)]
    public partial class FavoritesView : IColumnFilter
    {
        /// <summary>
        /// Resolved from the MvvmCross IoC container as a singleton. It loads and saves the column
        /// settings for this view, keyed by viewName.
        /// </summary>
        private IColumnDefinitionManager columnDefinitionManager;

        /// <summary>
        /// Created in ExplorerGrid_Loaded and run by LoadPage, which the grid holds as its paging
        /// callback.
        /// </summary>
        private ViewToModelSimpleCommand<FavoritesView, FavoritesViewModel> loadMoreCommand;


        /// <summary>
        /// Carries the column and direction that ExplorerGrid_Sorting works out, because the grid's
        /// own sorting is suppressed.
        /// </summary>
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, UpdateModelSortingRequest> setSortingCommand;


        /// <summary>
        /// Lets the view model ask the view to select and scroll to a row. SelectItem handles the
        /// request.
        /// </summary>
        private ModelToViewInteraction<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>
            selectItemInteraction;


        /// <summary>
        /// Reports the current single selection to the view model, or null when nothing is
        /// selected.
        /// </summary>
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>
            selectCommand;

        /// <summary>
        /// Receives the filter box text, but only when Return is pressed in TextBox_KeyDown.
        /// </summary>
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, string> filterChangedCommand;

        /// <summary>
        /// Receives the multi-selection after each change. Most callers pass multiSelectItems
        /// itself; UnselectAllMultiselect passes a new empty list.
        /// </summary>
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, List<RepositoryEntityViewModel>>
            setSelectedItemsCommand;


        /// <summary>
        /// Both favorite commands get the entity from the Tag of the clicked button.
        /// </summary>
        private ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>
            addFavoriteCommand;


        private ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>
            removeFavoriteCommand;

        /// <summary>
        /// The three gates are each completed once: by the first positive grid width, by the first
        /// non-empty content, and by the first layout pass on a visible grid with a size.
        /// InitializeColumns waits for all three.
        /// </summary>
        private readonly TaskCompletionSource<bool> dataGridSizeSetted;
        private readonly TaskCompletionSource<bool> contentTypeSetted;
        private readonly TaskCompletionSource<bool> gridLayoutUpdated;

        /// <summary>
        /// Target of the one-way binding from vm.Content, set up in the constructor.
        /// </summary>
        private MvxObservableCollection<RepositoryEntityViewModel> contentCollection;
        /// <summary>
        /// The row whose properties panel is showing, or null when the panel is hidden.
        /// grd_properties_SizeChanged persists the panel width only while this is non-null.
        /// </summary>
        private object selectedItem;
        /// <summary>
        /// Starts false. ExplorerGrid_Loaded sets it to true only when the grid has no current item
        /// and nothing was selected before. While it is false, ExplorerGrid_SelectionChanged hides
        /// the properties panel instead of showing it.
        /// </summary>
        private bool canSelect;
        /// <summary>
        /// When true, the next Shift+click sets the anchor row instead of extending a range. It is
        /// reset to true by UnselectAllMultiselect and by the three-state button.
        /// </summary>
        private bool isFirstShift = true;
        /// <summary>
        /// Created in ExplorerGrid_Loaded. Its entries are the rows whose IsMultiSelected flag this
        /// view has set.
        /// </summary>
        private List<RepositoryEntityViewModel> multiSelectItems;
        /// <summary>
        /// Anchor row index for Shift ranges. It is set by a Ctrl+click, by the first Shift+click
        /// and by a checkbox click.
        /// </summary>
        private int initialShiftIndexSelection;
        /// <summary>
        /// Index of the previous Shift or Ctrl click. A value of -1 means there is none, which
        /// turns off the range branches that require prevIndex &gt;= 0.
        /// </summary>
        private int prevIndex = -1;
        private string viewName = Constants.TransitionNames.MyFavoritesListName;
        /// <summary>
        /// prevViewName and prevLastColumn are recorded at the end of UpdateColumnsSize. On the
        /// next run for the same view, a star-width column that was then the last selected one gets
        /// its minimum width instead of its default width.
        /// </summary>
        private string prevViewName;
        private string prevLastColumn;
        /// <summary>
        /// Set by MvxWpfView_SizeChanged once the grid has had its first size.
        /// ExplorerGrid_SizeChanged reads it and clears it, so the last column is refitted and the
        /// sizes saved once per window resize.
        /// </summary>
        private bool mainWindowSizeChanged;
        /// <summary>
        /// Holds the panel width. The SearchBoxWidth getter subtracts the margin from it.
        /// </summary>
        private double searchBoxWidth;
        /// <summary>
        /// True only while HideProperties runs. This stops the size change it causes from being
        /// saved as the preferred panel width.
        /// </summary>
        private bool isHidingProperties;
        /// <summary>
        /// The ScrollViewer inside the grid's template, taken from the grid's first visual child
        /// when that child is a Decorator.
        /// </summary>
        private ScrollViewer scroll;
        private double prevWidth;

        /// <summary>
        /// Subtracted from the panel width to size the filter box. It also lowers the width
        /// threshold used in grd_properties_SizeChanged.
        /// </summary>
        private static double propertiesPanelMargin = 15;

        public FavoritesView()
        {
            // The gates are created before InitializeComponent, so they already exist whenever the
            // handlers wired in XAML run.
            contentTypeSetted = new TaskCompletionSource<bool>();
            dataGridSizeSetted = new TaskCompletionSource<bool>();
            gridLayoutUpdated = new TaskCompletionSource<bool>();

            InitializeComponent();

            var set = this.CreateBindingSet<FavoritesView, FavoritesViewModel>();
            // The binding set is activated by Apply below. Until then ContentCollection stays
            // null.
            set.Bind(this).For(v => v.ContentCollection)
                .To(vm => vm.Content).OneWay();

            // An empty placeholder. InitColumns replaces it with the settings loaded for viewName.
            ColumnDefinitionsFilterList = new MvxObservableCollection<ColumnDefinitionFilter>();

            columnDefinitionManager = Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();

            set.Apply();

            // The filter box starts at the getter's value. For example, a saved panel width of 300
            // gives 300 - 15 = 285. A saved width below 15 gives the PropertiesPanel_MinWidth
            // resource instead.
            SearchBoxWidth = Settings.Default.PropertiesPanelWidth;
            tbFilter.Width = SearchBoxWidth;
        }


        /// <summary>
        /// The continuation runs InitColumns once all three gates complete. It is not tied to the
        /// UI thread, which is why InitColumns sends UpdateColumnsSize through the dispatcher. When
        /// the gates are already complete, as on a later Loaded, it runs almost at once.
        /// </summary>
        private async Task InitializeColumns()
        {
            await Task.WhenAll(dataGridSizeSetted.Task, contentTypeSetted.Task, gridLayoutUpdated.Task)
                .ContinueWith(x => InitColumns());
        }

        public double SearchBoxWidth
        {
            // The getter reads the saved setting for the threshold test but uses the backing field
            // for the result. Setting the property therefore does not change which branch is
            // taken.
            get
            {
                if (Settings.Default.PropertiesPanelWidth < propertiesPanelMargin)
                {
                    return (double) Application.Current.FindResource("PropertiesPanel_MinWidth");
                }

                return searchBoxWidth - propertiesPanelMargin;
            }
            set
            {
                searchBoxWidth = value;
            }
        }

        /// <summary>
        /// Creates every command wrapper and interaction, installs the paging callback, finds the
        /// scroll viewer, creates the multi-selection list, starts the column setup and subscribes
        /// to content changes. Each Loaded event repeats all of this.
        /// </summary>
        private void ExplorerGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Selection is enabled only when the grid starts with no current item and no earlier
            // selection. Otherwise canSelect keeps its previous value.
            if (sender is DataGrid grid && grid.CurrentItem == null && selectedItem == null)
            {
                ExplorerGrid.UnselectAll();
                canSelect = true;
            }

            selectItemInteraction =
                new ModelToViewInteraction<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(this,
                    vm => vm.SelectItemInteraction, SelectItem);

            loadMoreCommand =
                new ViewToModelSimpleCommand<FavoritesView, FavoritesViewModel>(this,
                    vm => vm.LoadMoreCommand);

            setSortingCommand =
                new ViewToModelCommand<FavoritesView, FavoritesViewModel, UpdateModelSortingRequest>(this,
                    vm => vm.SetSortingCommand);

            selectCommand =
                new ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(this,
                    vm => vm.ItemSelectedCommand);

            filterChangedCommand =
                new ViewToModelCommand<FavoritesView, FavoritesViewModel, string>(this,
                    vm => vm.FilterChangedCommand);

            setSelectedItemsCommand =
                new ViewToModelCommand<FavoritesView, FavoritesViewModel, List<RepositoryEntityViewModel>>(this,
                    vm => vm.SetSelectedItemsCommand);

            addFavoriteCommand =
                new ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(this,
                    vm => vm.AddFavoriteCommand);

            removeFavoriteCommand =
                new ViewToModelCommand<FavoritesView, FavoritesViewModel, RepositoryEntityViewModel>(this,
                    vm => vm.RemoveFavoriteCommand);

            // Hands LoadPage to the grid as its paging callback. SelectItem removes it for a while
            // and RestorePaging puts it back.
            ExplorerGrid.ScrollPagingAction = LoadPage;


            // VisualChildrenCount is checked on the view, but the child is read from ExplorerGrid.
            // An exception is thrown when no ScrollViewer has been found, either earlier or now.
            if (VisualChildrenCount > 0)
            {
                if (VisualTreeHelper.GetChild(ExplorerGrid, 0) is Decorator border)
                    scroll = border.Child as ScrollViewer;

                if (scroll == null)
                    throw new Exception("One of the children from Datagrid visual tree is not a Decorator");
            }

            multiSelectItems = new List<RepositoryEntityViewModel>();

            // Started without being awaited. The columns are set up whenever the three gates
            // complete.
            var _ = InitializeColumns();

            ((ObservableCollection<RepositoryEntityViewModel>) ContentCollection).CollectionChanged +=
                ContentCollection_CollectionChanged;
        }

        /// <summary>
        /// Completes contentTypeSetted the first time the collection holds items. The status check
        /// matters because SetResult on an already completed source throws
        /// InvalidOperationException.
        /// </summary>
        private void ContentCollection_CollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ContentCollection.Count > 0)
            {
                if (contentTypeSetted.Task.Status != TaskStatus.RanToCompletion)
                {
                    contentTypeSetted.SetResult(true);
                }
            }
        }

        /// <summary>
        /// Replaces the filter list with the stored settings for viewName. It then applies them on
        /// the UI dispatcher, since it may be called from the non-UI continuation in
        /// InitializeColumns.
        /// </summary>
        private async void InitColumns()
        {
            if (ColumnDefinitionsFilterList == null) ColumnDefinitionsFilterList = new MvxObservableCollection<ColumnDefinitionFilter>();

            if (columnDefinitionManager == null) columnDefinitionManager = Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();
            ColumnDefinitionsFilterList = columnDefinitionManager.LoadColumnSettings(viewName);

            await Application.Current.Dispatcher.InvokeAsync(UpdateColumnsSize);
        }

        /// <summary>
        /// Applies a new column selection from ColumnDefinitionsFilterList. Columns already shown
        /// keep their place, newly selected ones are appended at the end, indexes are renumbered
        /// from 0, the last column is refitted, the filter popup closes and the layout is saved. At
        /// least one column must be visible on entry.
        /// </summary>
        public void UpdateColumns()
        {
            // The current visible order is captured before every column is collapsed further down.
            // After that, visibility can no longer tell which columns were shown.
            var existingOrder = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
                .OrderBy(c => c.DisplayIndex).Select(c => c).ToList();

            // The current last column is made star-width, so the IsStar test in the loop below
            // gives it its minimum width instead of its saved default width.
            ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
                .OrderBy(c => c.DisplayIndex).LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            var availableWidth = ExplorerGrid.Columns.ToList().Where(c => c.Visibility == Visibility.Visible).Count();
            var multiselectedColumnsCount = ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();

            // The highest display index among visible columns. Newly selected columns are numbered
            // after it.
            var displayIndex = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
                .OrderBy(c => c.DisplayIndex).LastOrDefault().DisplayIndex;

            // Everything is collapsed, so only the selected entries reappear below.
            ExplorerGrid.Columns.ToList().ForEach(c => { c.Visibility = Visibility.Collapsed; });
            ColumnDefinitionsFilterList.Where(c => c.IsSelected).ToList().ForEach(f =>
            {
                // A filter entry is paired with a grid column by UnequalName against
                // SortMemberPath. Each selected entry needs a matching column.
                var col = ExplorerGrid.Columns.Where(c => c.SortMemberPath == f.ColumnDefinition.UnequalName)
                    .FirstOrDefault();

                col.Visibility = Visibility.Collapsed;

                if (existingOrder.Exists(c => c.SortMemberPath == f.ColumnDefinition.UnequalName))
                {
                    col.DisplayIndex = existingOrder.FirstOrDefault(c => c.SortMemberPath == f.ColumnDefinition.UnequalName)
                        .DisplayIndex;
                    // Columns that cannot be hidden get 1.5 times the minimum width. For example,
                    // a minimum of 80 gives 120.
                    col.MinWidth = f.ColumnDefinition.CanBeHidden
                        ? f.ColumnDefinition.MinColumnWidth
                        : f.ColumnDefinition.MinColumnWidth * 1.5;
                    col.Visibility = Visibility.Visible;
                    // A column still at star width, such as the one made star above, shrinks to
                    // its minimum. Any other column returns to its saved default width.
                    if (col.Width.IsStar)
                    {
                        col.Width = f.ColumnDefinition.CanBeHidden
                            ? f.ColumnDefinition.MinColumnWidth
                            : f.ColumnDefinition.MinColumnWidth * 1.5;
                    }
                    else
                    {
                        col.Width = f.ColumnDefinition.DefaultColumnWidth;
                    }
                }
                else
                {
                    // A newly selected column goes after the previous last index, at its minimum
                    // width.
                    col.Visibility = Visibility.Visible;
                    col.DisplayIndex = ++displayIndex;
                    col.Width = f.ColumnDefinition.MinColumnWidth;
                }

                // ItemsSource gets a deferred LINQ query, so the header list reflects the visible
                // columns at the time it is enumerated.
                automationExplorerHeaders.ItemsSource = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
            });

            // Visible columns are renumbered contiguously. For example, display indexes 0, 2 and 5
            // become 0, 1 and 2.
            displayIndex = 0;
            ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList()
                .ForEach(c => { c.DisplayIndex = displayIndex++; });

            AdjustLastColumn();

            ColumnFilterMenuPopup.IsOpen = false;
            SaveExistingColumnsSize();
        }

        /// <summary>
        /// The Loaded and Unloaded handlers cast this to ObservableCollection to add and remove
        /// their CollectionChanged handler; MvxObservableCollection derives from that type.
        /// </summary>
        public MvxObservableCollection<RepositoryEntityViewModel> ContentCollection
        {
            get => contentCollection;
            set => contentCollection = value;
        }

        /// <summary>
        /// Entry 0 is the column that ExplorerGrid_ColumnReordered keeps in the first position.
        /// </summary>
        public MvxObservableCollection<ColumnDefinitionFilter> ColumnDefinitionsFilterList { get; set; }

        private void LoadPage()
        {
            // The null-conditional call covers the case where the grid asks for a page before
            // ExplorerGrid_Loaded has created the command.
            loadMoreCommand?.Execute();
        }

        private void BlockScrolling(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking RequestBringIntoView as handled stops the event from bubbling to the
            // enclosing ScrollViewer, so the element wired to this handler does not scroll itself
            // into view.
            e.Handled = true;
        }

        /// <summary>
        /// Handles selection requests from the view model. A non-null model is selected and
        /// scrolled to while paging is switched off, then reported, and paging comes back after a
        /// delay. A null model clears the view model's selection first and then the grid's.
        /// </summary>
        private void SelectItem(RepositoryEntityViewModel model)
        {
            if (model != null)
            {
                ExplorerGrid.SelectedItem = model;
                // While the callback is removed, the programmatic scroll below cannot call
                // LoadPage.
                ExplorerGrid.ScrollPagingAction = null;
                var index = ExplorerGrid.Items.IndexOf(model);

                if (VisualChildrenCount > 0)
                {
                    // A failed lookup here is swallowed, so scroll keeps the viewer found in
                    // ExplorerGrid_Loaded.
                    try
                    {
                        if (VisualTreeHelper.GetChild(ExplorerGrid, 0) is Decorator border)
                            scroll = border.Child as ScrollViewer;

                        if (scroll == null)
                            throw new Exception("One of the children from Datagrid visual tree is not a Decorator");
                    }
                    catch
                    {
                    }
                }

                // The row index is used as the vertical offset. With item-based scrolling the
                // offset counts rows, so row 12 becomes the top row.
                scroll.ScrollToVerticalOffset(index);

                selectCommand.Execute(model);
                _ = RestorePaging();
            }
            else
            {
                selectCommand.Execute(null);
                ExplorerGrid.SelectedItem = null;
            }
        }

        /// <summary>
        /// Waits 1500 ms. Because of ConfigureAwait(false) the wait resumes off the UI thread, so
        /// the callback is put back through the dispatcher. Each call to SelectItem schedules its
        /// own restore.
        /// </summary>
        private async Task RestorePaging()
        {
            await Task.Delay(1500).ConfigureAwait(false);

            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ExplorerGrid.ScrollPagingAction = LoadPage;
            });
        }

        /// <summary>
        /// A depth-first search. Each child is tested before its descendants, and the first element
        /// of type T whose Name matches exactly (case-sensitive) is returned. Children that are not
        /// FrameworkElements are skipped together with their subtrees. It returns null when nothing
        /// matches.
        /// </summary>
        public T FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
        {
            T childElement = null;
            var nChildCount = VisualTreeHelper.GetChildrenCount(element);

            for (var i = 0; i < nChildCount; i++)
            {
                if (!(VisualTreeHelper.GetChild(element, i) is FrameworkElement child)) continue;

                if (child is T && child.Name.Equals(sChildName))
                {
                    childElement = (T) child;
                    break;
                }

                childElement = FindElementByName<T>(child, sChildName);

                if (childElement != null)
                    break;
            }
            return childElement;
        }

        /// <summary>
        /// Clears the grid selection only when a properties item is shown, then resets the sort
        /// glyphs to Name ascending. No sorting request is sent to the view model.
        /// </summary>
        private void ResetGridSettings(ResetGridSortAndSelectionSettingsRequest obj = null)
        {
            if (selectedItem != null)
            {
                ExplorerGrid.SelectedItem = null;
            }

            SetDefaultSorting();
        }

        /// <summary>
        /// Double-clicks with any button other than the left are swallowed. Otherwise the clicked
        /// cell or header is found and the action depends on the selected row's type: repository
        /// rows may unlock, connection rows connect, folder rows navigate.
        /// </summary>
        private void ExplorerGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var originalSource = (DependencyObject)e.OriginalSource;

            if (e.ChangedButton != MouseButton.Left)
            {
                e.Handled = true;
                return;
            }

            // Index 0 is left out of this check because of the > 0 test. When the selected row is
            // not realized, ContainerFromIndex returns null and the double-click goes on.
            if (ExplorerGrid.SelectedIndex > 0
                && ExplorerGrid.ItemContainerGenerator.ContainerFromIndex(ExplorerGrid.SelectedIndex) is DataGridRow
                    datarow && !datarow.IsMouseOver)
            {
                e.Handled = true;
                return;
            }

            // Walk up the element tree the find the row/cell that was double clicked.
            while ((originalSource != null)
                   && !(originalSource is DataGridCell)
                   && !(originalSource is DataGridColumnHeader))
            {
                originalSource = VisualTreeHelper.GetParent(originalSource);
            }

            if (originalSource == null)
            {
                return;
            }

            //A double click on the header is marked as handled.
            if (originalSource is DataGridColumnHeader)
            {
                e.Handled = true;
            }

            // A header double-click still reaches this branch. Unlike the two branches below, the
            // repository branch does not require the source to be a cell.
            if (ExplorerGrid.SelectedItem is RepositoryViewModel item)
            {
                if (ExplorerGrid.DataContext is FavoritesViewModel data)
                {
                    if (item.IsSecretServerRepository)
                    {
                        if (data.UnlockRepositoryCommand.CanExecute())
                        {
                            data.UnlockRepositoryCommand.Execute();
                        }
                    }
                }
            }
            else if (originalSource is DataGridCell && ExplorerGrid.SelectedItem is SecretViewModel
                     && ExplorerGrid.DataContext is FavoritesViewModel model && model.ConnectCommand.CanExecute())
            {
                // A connection row opens its session, as the Connect button does.
                model.ConnectCommand.Execute();
            }
            else if (originalSource is DataGridCell && ExplorerGrid.SelectedItem is FolderViewModel
                     && ExplorerGrid.DataContext is FavoritesViewModel folderModel)
            {
                // A folder row goes to that folder in the explorer.
                folderModel.FolderDoubleClickCommand.Execute();
            }
        }

        /// <summary>
        /// A non-repository selection shows the properties panel only when canSelect is true, and
        /// it clears any multi-selection so that single and multi selection do not coexist. Every
        /// other case hides the panel. The view model is told about the selection in every case;
        /// non-entity items are reported as null.
        /// </summary>
        private void ExplorerGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ExplorerGrid.SelectedItem != null)
            {
                if (canSelect)
                {
                    if (!(ExplorerGrid.SelectedItem is RepositoryViewModel))
                    {
                        selectedItem = ExplorerGrid.SelectedItem;

                        ShowProperties();
                        UnselectAllMultiselect();
                    }
                    else
                    {
                        selectedItem = null;
                        HideProperties();
                    }
                }
                else
                {
                    selectedItem = null;
                    HideProperties();
                }
            }
            else
            {
                selectedItem = null;
                HideProperties();
            }

            selectCommand.Execute(ExplorerGrid.SelectedItem as RepositoryEntityViewModel);
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            HideProperties();
        }

        /// <summary>
        /// Unlike ExplorerGrid_SelectionChanged, this shows the panel for any selected item,
        /// whatever canSelect is and whatever the item's type.
        /// </summary>
        private void ExplorerGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ExplorerGrid.SelectedItem != null)
            {
                ShowProperties();
                selectedItem = ExplorerGrid.SelectedItem;
            }
            else
            {
                selectedItem = null;
                HideProperties();
            }
        }

        /// <summary>
        /// Walks up the tree from source. Visual and Visual3D nodes use their visual parent; other
        /// nodes, or nodes with no visual parent, fall back to the logical parent. It returns
        /// source itself when it is already a T, and null when the walk reaches the top.
        /// </summary>
        private static T VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            while (source != null && !(source is T))
            {
                DependencyObject tempObject = null;

                if (source is Visual || source is Visual3D)
                {
                    tempObject = VisualTreeHelper.GetParent(source);
                }

                if (tempObject == null)
                {
                    source = LogicalTreeHelper.GetParent(source);
                }
                else
                {
                    source = tempObject;
                }
            }

            return source as T;
        }

        /// <summary>
        /// The right-button press is handled here, so the grid's own right-press processing does
        /// not run. ExplorerGrid_PreviewMouseRightButtonUp decides the selection instead.
        /// </summary>
        private void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The direction is toggled here: Ascending becomes Descending, and unsorted or Descending
        /// becomes Ascending. Setting Handled stops the DataGrid from sorting its items itself, so
        /// the order comes from the view model through setSortingCommand.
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

            var sortDirection = e.Column.SortDirection;
            var sortColumn = e.Column.SortMemberPath;

            // Value is safe to read because the direction was just set to a non-null value.
            setSortingCommand.Execute(new UpdateModelSortingRequest()
            {
                SortDirection = sortDirection.Value,
                SortColumn = sortColumn
            });

            UnselectAllMultiselect();

            e.Handled = true;
        }

        /// <summary>
        /// Only updates the sort glyphs. The Name column shows ascending and every other column
        /// shows none.
        /// </summary>
        private void SetDefaultSorting()
        {
            foreach (var column in ExplorerGrid.Columns)
            {
                var c = column;
                if (c.SortMemberPath == "Name")
                {
                    c.SortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    c.SortDirection = null;
                }
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The filter is sent only on Return. Typing itself only clears the
                // multi-selection, through TbFilter_TextChanged.
                filterChangedCommand?.Execute((e.OriginalSource as TextBox).Text);
            }
        }

        private void BlockAutoScrolling(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Swallows the right press and hides the button's context menu.
        /// </summary>
        private void Bt_AddConnection_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            var button = sender as System.Windows.Controls.Button;

            button.ContextMenu.Visibility = Visibility.Hidden;

            var menu = button.ContextMenu;
        }

        /// <summary>
        /// The press is marked as handled so it does not also reach the row or grid selection. The
        /// entity to remove comes from the button's Tag.
        /// </summary>
        private void ButtonRemoveFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            System.Windows.IInputElement uiElement = ExplorerGrid.InputHitTest(e.GetPosition(null));

            var button = sender as Button;
            var connection = button.Tag;
            removeFavoriteCommand.Execute(connection as RepositoryEntityViewModel);
        }

        /// <summary>
        /// Same pattern as the remove button, running the add command with the Tag entity.
        /// </summary>
        private void ButtonAddFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            System.Windows.IInputElement uiElement = ExplorerGrid.InputHitTest(e.GetPosition(null));

            var button = sender as Button;
            var connection = button.Tag;
            addFavoriteCommand.Execute(connection as RepositoryEntityViewModel);
        }

        /// <summary>
        /// Ctrl toggles a single row, Shift extends a range from the anchor, and a plain single
        /// click on a row checkbox only clears the single selection. Ctrl and Shift clicks are
        /// handled, so the grid's own selection does not change. Plain clicks are left unhandled so
        /// that normal selection goes on.
        /// </summary>
        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {          
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (sender is CustomDataGridRow row)
                {
                    if (row.DataContext is RepositoryEntityViewModel context)
                    {
                        if (ExplorerGrid.SelectedItem != null)
                        {
                            // Clearing the single selection keeps the properties selection and the
                            // multi-selection apart.
                            ExplorerGrid.SelectedItem = null;
                        }

                        if (!multiSelectItems.Contains(context))
                        {
                            multiSelectItems.Add(context);
                            setSelectedItemsCommand.Execute(multiSelectItems);
                            context.IsMultiSelected = true;

                            isFirstShift = false;
                            // A Ctrl+click always moves the anchor to the clicked row. prevIndex
                            // follows it when the row was added and becomes -1 when it was
                            // removed.
                            initialShiftIndexSelection = row.GetIndex();

                            prevIndex = initialShiftIndexSelection;
                        }
                        else
                        {
                            var remove = multiSelectItems.Remove(context);
                            setSelectedItemsCommand.Execute(multiSelectItems);
                            context.IsMultiSelected = false;

                            isFirstShift = false;
                            initialShiftIndexSelection = row.GetIndex();

                            prevIndex = -1;
                        }
                    }
                }

                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (sender is CustomDataGridRow currentRow)
                {
                    var currentIndex = currentRow.GetIndex();

                    if (currentRow.DataContext is RepositoryEntityViewModel context)
                    {
                        if (ExplorerGrid.SelectedItem != null)
                        {
                            ExplorerGrid.SelectedItem = null;
                        }

                        // The first Shift+click after a reset only sets the anchor and adds that
                        // row.
                        if (isFirstShift)
                        {
                            isFirstShift = false;
                            initialShiftIndexSelection = currentRow.GetIndex();

                            if (!multiSelectItems.Contains(context))
                            {
                                multiSelectItems.Add(context);
                                context.IsMultiSelected = true;
                                setSelectedItemsCommand.Execute(multiSelectItems);
                            }
                        }
                        else
                        {
                            // Range selection is worked out from the anchor, the previous
                            // Shift+click index and the current index. When the range shrinks or
                            // crosses the anchor, the rows no longer covered are unselected before
                            // the new range is selected. For example, with anchor 2, previous 6
                            // and current 4, rows 5..6 are unselected.
                            if (currentIndex > initialShiftIndexSelection)
                            {
                                // The range extends past the anchor. For example, with anchor 2,
                                // previous 0 and current 5, rows 0..2 are unselected, then 2..5
                                // are selected, which adds the anchor back.
                                if (currentIndex > prevIndex)
                                {
                                    if (prevIndex < initialShiftIndexSelection && prevIndex >= 0)
                                    {
                                        UnselectRangeDataGridRow(prevIndex, initialShiftIndexSelection);
                                    }

                                    SelectRangeDataGridRow(initialShiftIndexSelection, currentIndex);
                                }
                                else
                                {
                                    UnselectRangeDataGridRow(currentIndex + 1, prevIndex);
                                }
                            }
                            else
                            {
                                // For example, with anchor 5, previous 8 and current 1, rows 5..8
                                // are unselected and rows 1..5 selected. With previous 3 the
                                // unselect range 5..3 is empty, so only rows 1..5 are selected.
                                if (currentIndex < prevIndex && prevIndex >= 0)
                                {
                                    UnselectRangeDataGridRow(initialShiftIndexSelection, prevIndex);
                                    SelectRangeDataGridRow(currentIndex, initialShiftIndexSelection);
                                }
                                else
                                {
                                    if (currentIndex > prevIndex && prevIndex >= 0)
                                    {
                                        // For example, with anchor 5, previous 1 and current 3,
                                        // rows 1..2 are unselected and 3..5 stay.
                                        if (prevIndex <= initialShiftIndexSelection)
                                        {
                                            UnselectRangeDataGridRow(prevIndex, currentIndex - 1);
                                        }
                                        else
                                        {
                                            SelectRangeDataGridRow(currentIndex, prevIndex);
                                        }
                                    }
                                    else
                                    {
                                        // This branch is reached when previous equals current or
                                        // prevIndex is -1. For example, after a Ctrl removal, with
                                        // anchor 5 and current 2, rows 2..5 are selected.
                                        SelectRangeDataGridRow(currentIndex, initialShiftIndexSelection);
                                    }
                                }
                            }
                        }

                        // prevIndex is updated after every Shift+click, including the one that set
                        // the anchor.
                        prevIndex = currentIndex;
                    }
                }

                e.Handled = true;
            }
            else
            {
                if (sender is CustomDataGridRow row && e.ClickCount == 1)
                {
                    if (row.DataContext is RepositoryEntityViewModel context)
                    {
                        if (VisualUpwardSearch<CheckBox>(Mouse.DirectlyOver as DependencyObject) != null)
                        {
                            if (!context.IsMultiSelected)
                            {
                                selectedItem = null;
                                HideProperties();
                            }

                            if (ExplorerGrid.SelectedItem != null)
                            {
                                ExplorerGrid.SelectedItem = null;
                            }
                        }
                    }
                }

                e.Handled = false;
            }
        }

        /// <summary>
        /// Both bounds are inclusive, and the range is empty when startIndex &gt; stopIndex.
        /// Indexes refer to ExplorerGrid.Items. Rows already in the list are skipped, and the view
        /// model is told once after the loop.
        /// </summary>
        private void SelectRangeDataGridRow(int startIndex, int stopIndex)
        {
            for (int i = startIndex; i <= stopIndex; i++)
            {
                var context = ExplorerGrid.Items[i] as RepositoryEntityViewModel;

                if (!multiSelectItems.Contains(context))
                {
                    multiSelectItems.Add(context);
                    context.IsMultiSelected = true;
                }
            }

            setSelectedItemsCommand.Execute(multiSelectItems);
        }

        /// <summary>
        /// Mirror of SelectRangeDataGridRow: an inclusive range, empty when start &gt; stop, and
        /// one notification at the end.
        /// </summary>
        private void UnselectRangeDataGridRow(int startIndex, int stopIndex)
        {
            for (int i = startIndex; i <= stopIndex; i++)
            {
                var context = ExplorerGrid.Items[i] as RepositoryEntityViewModel;

                if (multiSelectItems.Contains(context))
                {
                    var remove = multiSelectItems.Remove(context);
                    context.IsMultiSelected = false;
                }
            }

            setSelectedItemsCommand.Execute(multiSelectItems);
        }

        /// <summary>
        /// Clears every multi-select flag on the grid's items when the three-state button is
        /// checked or unchecked (not indeterminate) or the list has entries. It then resets the
        /// Shift state in every case and sends an empty list to the view model.
        /// </summary>
        private void UnselectAllMultiselect()
        {
            if (Selection3StateButton.IsChecked.HasValue || multiSelectItems.Count > 0)
            {
                foreach (var item in ExplorerGrid.Items)
                {
                    if (item is RepositoryEntityViewModel rep)
                    {
                        rep.IsMultiSelected = false;
                    }
                }

                multiSelectItems.Clear();
            }

            isFirstShift = true;
            initialShiftIndexSelection = 0;
            prevIndex = -1;

            setSelectedItemsCommand.Execute(new List<RepositoryEntityViewModel>());

            // The loading-selection flag is cleared only when the grid's DataContext is an
            // ExplorerViewModel.
            if (ExplorerGrid.DataContext is ExplorerViewModel data)
            {
                data.NeedToSelectLoadingItems = false;
            }
        }

        /// <summary>
        /// Handled so the row does not see the press. The row's flag is toggled, then the list is
        /// rebuilt in grid order from every flagged item. The anchor becomes the last flagged row
        /// that has a realized container, because ContainerFromItem returns null for virtualized
        /// rows.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            System.Windows.IInputElement uiElement = ExplorerGrid.InputHitTest(e.GetPosition(null));

            var checkBox = sender as System.Windows.Controls.CheckBox;
            var rep = checkBox.Tag as RepositoryEntityViewModel;

            if (!rep.IsMultiSelected)
            {
                selectedItem = null;
                HideProperties();
            }

            if (ExplorerGrid.SelectedItem != null)
            {
                ExplorerGrid.SelectedItem = null;
            }

            rep.IsMultiSelected = !rep.IsMultiSelected;

            var selectItemsHelper = new List<RepositoryEntityViewModel>();
            foreach (var item in ExplorerGrid.Items)
            {
                if (item is RepositoryEntityViewModel rep1)
                {
                    if (rep1.IsMultiSelected)
                    {
                        if (ExplorerGrid.ItemContainerGenerator.ContainerFromItem(rep1) is CustomDataGridRow row)
                        {
                            isFirstShift = false;
                            initialShiftIndexSelection = row.GetIndex();
                        }

                        selectItemsHelper.Add(rep1);

                        if (!multiSelectItems.Contains(rep1))
                        {
                            multiSelectItems.Add(rep1);
                        }
                    }
                }
            }

            // The rebuilt list replaces multiSelectItems and is also the one sent to the view
            // model.
            multiSelectItems = selectItemsHelper;
            setSelectedItemsCommand.Execute(selectItemsHelper);
        }

        /// <summary>
        /// Indeterminate (null) empties the list and turns off the view model's loading selection.
        /// Checked turns it on, hides the panel and adds every current grid item. Unchecked only
        /// turns it off. This handler changes neither IsMultiSelected flags nor sends
        /// setSelectedItemsCommand.
        /// </summary>
        private void Selection3StateButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as ToggleButton;

            if (ExplorerGrid.DataContext is FavoritesViewModel favoritesData)
            {
                isFirstShift = true;

                if (!button.IsChecked.HasValue)
                {
                    favoritesData.NeedToSelectLoadingItems = false;
                    multiSelectItems.Clear();
                }
                else if (button.IsChecked.Value)
                {
                    favoritesData.NeedToSelectLoadingItems = true;
                    HideProperties();

                    foreach (var item in ExplorerGrid.Items)
                    {
                        if (item is RepositoryEntityViewModel rep)
                        {
                            if (!multiSelectItems.Contains(rep))
                            {
                                multiSelectItems.Add(rep);
                            }
                        }
                    }
                }
                else
                {
                    favoritesData.NeedToSelectLoadingItems = false;
                }
            }
        }

        private void MvxWpfView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape clears the whole multi-selection.
            if (e.Key == Key.Escape)
            {
                UnselectAllMultiselect();
            }
        }

        private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit of the filter text clears the multi-selection, before the new filter is
            // sent on Return.
            UnselectAllMultiselect();
        }

        /// <summary>
        /// A right press on a cell border opens that border's menu at once and is marked as
        /// handled.
        /// </summary>
        private void BorderCell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border)
                ShowContextMenu(border);

            e.Handled = true;
        }

        /// <summary>
        /// Opens the context menu of the nearest Border under the mouse. The selection is first
        /// adjusted according to the HighlightGridOption setting, and the short awaits yield the UI
        /// thread before the menu opens.
        /// </summary>
        private async void ExplorerGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            DependencyObject objInSenderSpace = VisualUpwardSearch<Border>(Mouse.DirectlyOver as DependencyObject);

            if (!(objInSenderSpace is Border border))
                return;

            switch (Settings.Default.HighlightGridOption)
            {
                // In checkbox mode, a multi-selected row opens the menu for the current
                // multi-selection. Any other row clears the multi-selection and becomes the single
                // selection first.
                case "CheckBox":
                    {
                        // select the customRow when is selected checkbox
                        if (VisualUpwardSearch<CustomDataGridRow>(e.OriginalSource as DependencyObject) is CustomDataGridRow rowCheckbox)
                        {
                            if (rowCheckbox.IsMultiSelected)
                            {
                                ShowContextMenu(border);
                                return;
                            }

                            UnselectAllMultiselect();
                            rowCheckbox.IsSelected = true;
                            ExplorerGrid.SelectedItem = rowCheckbox.DataContext as RepositoryEntityViewModel;

                            await Task.Delay(100);
                            ShowContextMenu(border);
                        }

                        return;
                    }
                // Right-click mode, also used for any unknown setting value. With nothing selected
                // the clicked row is selected; when the clicked row is already selected the menu
                // opens at once; otherwise selection moves to the clicked row.
                case "RightClick":
                default:
                    {
                        // select the customRow when is right click
                        var customRow = VisualUpwardSearch<CustomDataGridRow>(e.OriginalSource as DependencyObject);

                        if (customRow == null)
                            return;

                        // check if there is any element select
                        if (ExplorerGrid.SelectedItem == null)
                        {
                            customRow.IsSelected = true;
                            ExplorerGrid.SelectedItem = customRow.DataContext as RepositoryEntityViewModel;

                            await Task.Delay(100);
                            ShowContextMenu(border);
                            return;
                        }

                        // check actual selected item
                        if (!(ExplorerGrid.SelectedItem is RepositoryEntityViewModel selectedItem))
                            return;

                        // check clicked item
                        if (!(customRow.DataContext is RepositoryEntityViewModel clickedItem))
                            return;

                        // Rows are compared by Id, not by reference.
                        if (clickedItem.Id == selectedItem.Id)
                        {
                            ShowContextMenu(border);
                            return;
                        }

                        customRow.IsSelected = true;
                        ExplorerGrid.SelectedItem = customRow.DataContext as RepositoryEntityViewModel;

                        await Task.Delay(200);
                        ShowContextMenu(border);

                        return;
                    }
            }
        }

        /// <summary>
        /// Does nothing when the border has no menu. Otherwise it applies the shared menu template,
        /// looked up with TryFindResource, and opens the menu at the mouse point. StaysOpen is set
        /// after IsOpen.
        /// </summary>
        private void ShowContextMenu(Border border)
        {
            var menu = border.ContextMenu;

            if (menu != null)
            {
                menu.Template = (ControlTemplate)Application.Current.TryFindResource("DataGridContextMenu_CustomTemplate");
                menu.PlacementTarget = border;
                menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                menu.IsOpen = true;
                menu.StaysOpen = true;
            }
        }

        private void BtnConfig_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the pointer is over the config button the popup stays open. On leaving,
            // StaysOpen goes back to false, so a click outside closes the popup.
            ColumnFilterMenuPopup.StaysOpen = true;
        }

        private void BtnConfig_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ColumnFilterMenuPopup.StaysOpen = false;
        }

        private void BtnColumnFilter_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

        }


        private void PART_LeftHeaderGripper_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            if (e.HorizontalOffset > 0)
            {
                var lastColumn = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();
            }
        }

        /// <summary>
        /// While a header gripper is dragged, the last visible column is kept from being squeezed.
        /// Dragging right widens it by 20 when all columns fit and it is at or below its minimum.
        /// Dragging left makes it star when the columns fit, and otherwise moves it by one
        /// hundredth of the change. For example, at 150 wide with a minimum of 100, a change of -50
        /// gives 149.5.
        /// </summary>
        private void PART_LeftHeaderGripper_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            var lastColumn = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();

            // The last visible column needs a matching entry in the filter list to supply its
            // minimum width.
            var minColumnWidth = ColumnDefinitionsFilterList.Where(c => c.ColumnDefinition.UnequalName == lastColumn.SortMemberPath).FirstOrDefault().ColumnDefinition.MinColumnWidth;
            var necessaryWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            if (e.HorizontalChange > 0)
            {
                if (ExplorerGrid.ActualWidth >= necessaryWidth)
                {
                    if (lastColumn.ActualWidth <= minColumnWidth)
                    {
                        lastColumn.Width = lastColumn.ActualWidth + 20;
                    }
                }
            }
            else
            {
                if (ExplorerGrid.ActualWidth < necessaryWidth)
                {
                    lastColumn.Width = lastColumn.ActualWidth > minColumnWidth ? lastColumn.ActualWidth + e.HorizontalChange / 100 : lastColumn.ActualWidth;
                }
                else
                {
                    lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
            }
        }

        /// <summary>
        /// When the drag ends, the last column is refitted and the layout is saved.
        /// </summary>
        private void PART_LeftHeaderGripper_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            var lastColumn = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).LastOrDefault();
            var remainingWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            AdjustLastColumn();

            SaveExistingColumnsSize();
        }

        /// <summary>
        /// The first positive grid width completes its gate. After that, a width change that
        /// follows a window resize refits the last column and saves once. prevWidth stops repeated
        /// work when the width is unchanged.
        /// </summary>
        private void ExplorerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ExplorerGrid.ActualWidth > 0)
            {
                if (dataGridSizeSetted.Task.Status != TaskStatus.RanToCompletion)
                {
                    dataGridSizeSetted.SetResult(true);
                }

                if (ExplorerGrid.ActualWidth != prevWidth && mainWindowSizeChanged)
                {
                    mainWindowSizeChanged = false;
                    prevWidth = ExplorerGrid.ActualWidth;

                    AdjustLastColumn();

                    SaveExistingColumnsSize();
                }
            }
        }

        /// <summary>
        /// Applies the loaded settings to the grid columns: widths, minimum widths, saved order,
        /// visibility, sortability and upper-case headers. It then renumbers the visible columns,
        /// stretches the last one when they fit and records the last column for the next run. It
        /// does nothing when the list is empty and expects at least one selected entry.
        /// </summary>
        private void UpdateColumnsSize()
        {
            if (ColumnDefinitionsFilterList.Count > 0)
            {
                int displayIndex;

                // First and last are taken in list order, not display order.
                var firstFilteredColumn = ColumnDefinitionsFilterList.Where(c => c.IsSelected).FirstOrDefault();
                var filteredColumnCount = ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();
                var lastFilteredColumn = ColumnDefinitionsFilterList.Where(c => c.IsSelected).LastOrDefault();

                // OrderBy buffers and sorts the columns before the first iteration, so changing
                // DisplayIndex inside the loop does not reorder this loop.
                foreach (var existingColumn in ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex))
                {
                    foreach (var searchedColumn in ColumnDefinitionsFilterList)
                    {
                            if (existingColumn.SortMemberPath == searchedColumn.ColumnDefinition.UnequalName)
                            {
                                if (searchedColumn.IsSelected)
                                {
                                    // A star-width column other than the first or last selected
                                    // one returns to its default width. Star-width first or last
                                    // columns, and any non-star column, go to the else branch,
                                    // which also sets the minimum width.
                                    if (existingColumn.Width.IsStar
                                        && !existingColumn.SortMemberPath.Equals(lastFilteredColumn.ColumnDefinition
                                            .UnequalName)
                                        && !existingColumn.SortMemberPath.Equals(firstFilteredColumn.ColumnDefinition
                                            .UnequalName))
                                    {
                                        existingColumn.Width = searchedColumn.ColumnDefinition.DefaultColumnWidth;

                                        if (prevViewName == viewName && prevLastColumn == existingColumn.SortMemberPath)
                                        {
                                            existingColumn.Width = searchedColumn.ColumnDefinition.MinColumnWidth;
                                        }
                                    }
                                    else
                                    {
                                        // Columns that cannot be hidden get 1.5 times the minimum
                                        // width, as in UpdateColumns.
                                        if (searchedColumn.ColumnDefinition.CanBeHidden)
                                        {
                                            existingColumn.Width = searchedColumn.ColumnDefinition.DefaultColumnWidth;
                                            existingColumn.MinWidth = searchedColumn.ColumnDefinition.MinColumnWidth;
                                        }
                                        else
                                        {
                                            existingColumn.Width = searchedColumn.ColumnDefinition.DefaultColumnWidth;
                                            existingColumn.MinWidth = searchedColumn.ColumnDefinition.MinColumnWidth * 1.5;
                                        }
                                    }

                                    // A negative saved index leaves the column's current position
                                    // unchanged.
                                    if (searchedColumn.ColumnDefinition.DisplayIndex >= 0)
                                    {
                                        existingColumn.DisplayIndex = searchedColumn.ColumnDefinition.DisplayIndex;
                                    }
                                }

                                // Unselected entries only get visibility, sortability and a
                                // header. Their widths are left as they are.
                                existingColumn.Visibility = searchedColumn.IsSelected
                                    ? Visibility.Visible
                                    : Visibility.Collapsed;

                                existingColumn.CanUserSort = searchedColumn.ColumnDefinition.CanBeSorted;
                                existingColumn.Header = searchedColumn.ColumnDefinition.DisplayName.ToUpperInvariant();
                            }
                    }
                }

                displayIndex = 0;
                ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList()
                    .ForEach(c =>
                    {
                        c.DisplayIndex = displayIndex;
                        displayIndex++;
                    });

                // The total is compared with main_grid's width, not ExplorerGrid's, to decide
                // whether the last column may stretch.
                var necessaryWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
                    .Sum(c => c.ActualWidth);

                if (ExplorerGrid.ActualWidth > 0)
                {
                    if (main_grid.ActualWidth >= necessaryWidth)
                    {
                        ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex)
                            .LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                    }
                }

                // Recorded for the prevLastColumn check in the next run.
                prevLastColumn = lastFilteredColumn.ColumnDefinition.UnequalName;
                prevViewName = viewName;

                // Set headers
                automationExplorerHeaders.ItemsSource = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex);
            }
        }

        private void ColumnFilterMenuPopup_Opened(object sender, EventArgs e)
        {
            // The popup's control uses this view as its DataContext. ToList gives it a new list
            // holding the same entries.
            ColumnFilter.DataContext = this;
            ColumnFilter.SetColumnsList(ColumnDefinitionsFilterList.ToList());
        }

        private void ExplorerGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // The column at ColumnDefinitionsFilterList[0] is forced back to display index 0 after
            // any reorder. Every other visible column is shifted up by one. The comparison uses
            // UnequalName against SortMemberPath, matching how columns are paired elsewhere.
            if (ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault().SortMemberPath != ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName)
            {
                foreach (var column in ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible))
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

            // Whether or not the first column was put back, the last column is refitted and the
            // new order is saved.
            AdjustLastColumn();

            SaveExistingColumnsSize();
        }

        /// <summary>
        /// If the visible columns' total width fits the grid, the last one becomes star and fills
        /// the rest. Otherwise it is fixed at its current width. For example, a grid of 800 with
        /// columns 200, 300 and 150 (650) stretches the last column; a grid of 600 pins it at 150.
        /// A single visible column is always star. At least one column must be visible.
        /// </summary>
        private void AdjustLastColumn()
        {
            var remainingWidth = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            var lastColumn =
                ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex)
                    .LastOrDefault();

            if (ExplorerGrid.ActualWidth >= remainingWidth)
            {
                lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            else
            {
                lastColumn.Width = lastColumn.ActualWidth;
            }

            if (ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Count() == 1)
            {
                lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        /// <summary>
        /// Copies the current width and position of each selected column into its definition and
        /// persists the whole list for viewName. Widths are cast to int, so 149.7 is stored as 149.
        /// Unselected entries keep their earlier values.
        /// </summary>
        private void SaveExistingColumnsSize()
        {
            foreach (var column in ExplorerGrid.Columns)
            {
                foreach (var foundColumn in ColumnDefinitionsFilterList)
                {
                    if (foundColumn.ColumnDefinition.UnequalName == column.SortMemberPath)
                    {
                        if (foundColumn.IsSelected)
                        {
                            foundColumn.ColumnDefinition.DefaultColumnWidth = (int)column.ActualWidth;
                            foundColumn.ColumnDefinition.DisplayIndex = column.DisplayIndex;
                        }
                    }
                }
            }

            columnDefinitionManager.SaveColumnDefinitionSettings(viewName, ColumnDefinitionsFilterList);
        }

        /// <summary>
        /// Removes the handler that ExplorerGrid_Loaded added, so a later Loaded does not leave two
        /// handlers subscribed.
        /// </summary>
        private void ExplorerGrid_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ObservableCollection<RepositoryEntityViewModel>)ContentCollection).CollectionChanged -= ContentCollection_CollectionChanged;
        }

        /// <summary>
        /// LayoutUpdated fires often. The status check means the gate is completed only once, on
        /// the first pass where the grid is visible and has a size.
        /// </summary>
        private void ExplorerGrid_LayoutUpdated(object sender, EventArgs e)
        {
            if (ExplorerGrid.ActualHeight > 0 && ExplorerGrid.ActualWidth > 0 && ExplorerGrid.Visibility == Visibility.Visible)
            {
                if (gridLayoutUpdated.Task.Status != TaskStatus.RanToCompletion)
                {
                    gridLayoutUpdated.SetResult(true);
                }
            }
        }

        /// <summary>
        /// The flag is set only after the grid's first size is known, so the initial sizing does
        /// not trigger a save in ExplorerGrid_SizeChanged.
        /// </summary>
        private void MvxWpfView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ActualWidth > 0)
            {
                if (dataGridSizeSetted.Task.Status == TaskStatus.RanToCompletion)
                {
                    mainWindowSizeChanged = true;
                }
            }
        }

        /// <summary>
        /// When the panel is at least its minimum width less the margin, a properties item is shown
        /// and the panel is not being hidden, its width is stored in the settings. The filter box
        /// always follows: column 2 at 320 gives a box of 305.
        /// </summary>
        private void grd_properties_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (brd_properties.ActualWidth >= (double)Application.Current.FindResource("PropertiesPanel_MinWidth") - propertiesPanelMargin)
            {
                if (selectedItem != null && !isHidingProperties)
                {
                    Settings.Default.PropertiesPanelWidth = brd_properties.ActualWidth;
                    Settings.Default.Save();
                    SearchBoxWidth = main_grid.ColumnDefinitions[2].ActualWidth;
                }
            }
            tbFilter.Width = SearchBoxWidth;
        }

        /// <summary>
        /// Collapses the properties column. MinWidth is cleared first because the column width
        /// cannot go below it. UpdateLayout forces a layout pass, so AdjustLastColumn sees the
        /// widths of the wider grid. The flag guards against the resulting size change being saved.
        /// </summary>
        private void HideProperties()
        {
            isHidingProperties = true;

            main_grid.ColumnDefinitions[2].MinWidth = 0;
            main_grid.ColumnDefinitions[2].Width = new GridLength(0);

            PropertiesSplitter.Visibility = Visibility.Collapsed;

            ExplorerGrid.UpdateLayout();

            AdjustLastColumn();

            isHidingProperties = false;
        }

        /// <summary>
        /// Restores the saved panel width and the minimum width resource, and shows the splitter.
        /// The filter box width follows through grd_properties_SizeChanged.
        /// </summary>
        private void ShowProperties()
        {
            main_grid.ColumnDefinitions[2].Width = new GridLength(Settings.Default.PropertiesPanelWidth);
            main_grid.ColumnDefinitions[2].MinWidth = (double)Application.Current.FindResource("PropertiesPanel_MinWidth");
            PropertiesSplitter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The view starts with the properties panel hidden, once it has a size.
        /// </summary>
        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            if (ActualWidth > 0 && ActualHeight > 0)
            {
                HideProperties();
            }
        }
    }
}
