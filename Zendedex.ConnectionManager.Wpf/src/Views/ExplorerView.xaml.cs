using Autofac.Extras.MvvmCross;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Wpf.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Managers;
using Zendedex.ConnectionManager.Wpf.Models;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Wpf.Properties;
using Zendedex.ConnectionManager.Wpf.UserControls;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    [TabPresentation(TabControl = "AppTabs", ContextTab = true, ShowInMainWindow = true, OpenNewTab = false)]
    public partial class ExplorerView : MvxWpfView, IColumnFilter
    {
        /// <summary>
        /// Pixels taken off the stored properties panel width to get the search box width, and off
        /// the panel's minimum width in grd_properties_SizeChanged; it is static, so every instance
        /// shares it.
        /// </summary>
        private static double propertiesPanelMargin = 15;
        /// <summary>
        /// Resolved from the IoC container on first use in InitColumns. SaveExistingColumnsSize
        /// calls it directly, so every handler that saves column sizes expects InitColumns to have
        /// run already.
        /// </summary>
        private IColumnDefinitionManager? columnDefinitionManager;
        /// <summary>
        /// Resolved once for the type when it is first used; it supplies the empty-grid and
        /// connecting placeholder texts.
        /// </summary>
        private readonly static ILocalization localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
        /// <summary>
        /// Created in ExplorerGrid_Loaded. SelectionChanged runs its command with true when a real
        /// item becomes selected and with false when the selection is cleared.
        /// </summary>
        private FocusChangedInteraction<ExplorerView, ExplorerViewModel>? focusChangedInteraction;
        /// <summary>
        /// Lets the view model ask the view to reset sorting and selection; ResetGridSettings
        /// ignores the request payload.
        /// </summary>
        private ModelToViewInteraction<ExplorerView, ExplorerViewModel, ResetGridSortAndSelectionSettingsRequest>? resetSettingsInteraction;
        /// <summary>
        /// Lets the view model push an item for the view to select and scroll to; SelectItem
        /// handles it.
        /// </summary>
        private ModelToViewInteraction<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>? selectItemInteraction;

        /// <summary>
        /// This field and the command wrappers below stay null until ExplorerGrid_Loaded builds
        /// them, each one wrapping the named command on ExplorerViewModel.
        /// </summary>
        private ViewToModelSimpleCommand<ExplorerView, ExplorerViewModel>? loadMoreCommand;
        private ViewToModelCommand<ExplorerView, ExplorerViewModel, string>? filterChangedCommand;
        private ViewToModelCommand<ExplorerView, ExplorerViewModel, UpdateModelSortingRequest>? setSortingCommand;
        private ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>? selectCommand;
        private ViewToModelCommand<ExplorerView, ExplorerViewModel, List<RepositoryEntityViewModel>>? setSelectedItemsCommand;
        private ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>? addFavoriteCommand;
        private ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>? removeFavoriteCommand;
        private ViewToModelCommand<ExplorerView, ExplorerViewModel, object>? moveToSelectedCommand;

        private readonly TaskCompletionSource<bool> layoutUpdatedTask = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed the first time ContentType becomes Repo, Secret or Folder. Together with
        /// dataGridSizeSetted it gates InitializeColumns, so column settings load only after
        /// viewName is known.
        /// </summary>
        private readonly TaskCompletionSource<bool> contentTypeSetted = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed the first time the grid reports a positive ActualWidth. MvxWpfView_SizeChanged
        /// also checks whether it has completed before it flags a window resize.
        /// </summary>
        private readonly TaskCompletionSource<bool> dataGridSizeSetted = new TaskCompletionSource<bool>();
        private readonly TaskCompletionSource<bool> bindingEnded = new TaskCompletionSource<bool>();

        /// <summary>
        /// The single selected item as the view tracks it; null means the properties panel should
        /// be closed. It is also the payload when a single item is dragged.
        /// </summary>
        private object? selectedItem;

        /// <summary>
        /// Set to true only in ExplorerGrid_Loaded, and only when nothing is selected at that
        /// moment. Until then SelectionChanged does not take a grid selection as the new
        /// selectedItem.
        /// </summary>
        private bool canSelect;
        /// <summary>
        /// Window-relative position where a held left button was first seen moving. It is reset to
        /// null whenever the button is up, so each press measures drag distance from its own start.
        /// </summary>
        private Point? startPoint;
        /// <summary>
        /// Set when a drag starts, when a delayed click selection ends, or when a press only
        /// dismisses a context menu; cleared by every row left press. While it is set, mouse moves
        /// cannot start another drag.
        /// </summary>
        private bool isDragging;
        /// <summary>
        /// The ScrollViewer found as the child of the grid template's first visual child. It stays
        /// null when the template does not have that shape.
        /// </summary>
        private ScrollViewer? scroll;
        /// <summary>
        /// The Ctrl, Shift or checkbox multi-selection, kept in step with each item's
        /// IsMultiSelected flag. It is created in ExplorerGrid_Loaded, and the checkbox paths
        /// replace it with a list rebuilt from the grid's items.
        /// </summary>
        private List<RepositoryEntityViewModel> multiSelectItems;
        /// <summary>
        /// Row index of the Shift anchor. It is set by the first Shift click, by Ctrl clicks and by
        /// checkbox toggles, and UnselectAllMultiselect resets it to 0.
        /// </summary>
        private int initialShiftIndexSelection;
        /// <summary>
        /// Row index where the last Shift range ended, or -1 when there is none; the Shift branches
        /// treat -1 as having no previous range to undo.
        /// </summary>
        private int prevIndex = -1;
        /// <summary>
        /// True until some click sets an anchor. The next Shift click then adds only its own row
        /// and becomes the anchor.
        /// </summary>
        private bool isFirstShift = true;
        /// <summary>
        /// Set by ShowContextMenu. The next plain row press clears it and is passed through without
        /// changing the selection.
        /// </summary>
        private bool isContextMenuOpen;

        //copy the column order when a cal filter is apllied
        private string? prevViewName;
        /// <summary>
        /// Together with prevViewName, records the last selected column from the previous
        /// UpdateColumnsSize run. When the same view is sized again, that column's star width
        /// becomes 1.5 times its minimum instead of its saved width.
        /// </summary>
        private string? prevLastColumn;

        private RepositoryViewModel? repository;
        /// <summary>
        /// Key under which column settings are loaded and saved. ContentType sets it to a fixed
        /// name for each type; until then it is empty.
        /// </summary>
        private string? viewName = "";
        /// <summary>
        /// Starts as Home, which has no case in the ContentType switch.
        /// </summary>
        private ExplorerContentType contentType = ExplorerContentType.Home;
        private MvvmCross.ViewModels.MvxObservableCollection<RepositoryEntityViewModel>? contentCollection;

        /// <summary>
        /// Set by MvxWpfView_SizeChanged once the grid has had its first width.
        /// ExplorerGrid_SizeChanged consumes it, so only a resize of the whole view readjusts and
        /// saves the columns.
        /// </summary>
        private bool mainWindowSizeChanged;
        /// <summary>
        /// Raw value stored by the SearchBoxWidth setter; the getter subtracts the margin from it.
        /// </summary>
        private double searchBoxWidth;
        /// <summary>
        /// True while HideProperties runs, so the size change it causes is not saved as the user's
        /// panel width.
        /// </summary>
        private bool isHidingProperties;
        /// <summary>
        /// Starts at the enum's default value, so if ContentType is first set to that same value,
        /// the switch does not run.
        /// </summary>
        private ExplorerContentType prevType;
        /// <summary>
        /// Cancels the 200 ms delayed selection that a plain row press starts. StartDrag cancels it
        /// too, so a drag does not also select the row and open its panel.
        /// </summary>
        private CancellationTokenSource? cancellationTokenSource;
        /// <summary>
        /// Row of the previous plain press. With lastClickTime it detects a second press on the
        /// same row within 300 ms.
        /// </summary>
        private CustomDataGridRow? lastClicked;
        private DateTime? lastClickTime;
        /// <summary>
        /// Grid width at the last resize-driven readjustment; a resize that leaves the width
        /// unchanged is skipped.
        /// </summary>
        private double prevWidth;
        private DateTime lastChanged = DateTime.Now;

        /// <summary>
        /// Binds the two view-model properties one way, fills the placeholder texts, and starts
        /// column setup without awaiting it.
        /// </summary>
        public ExplorerView()
        {
            InitializeComponent();

            var set = this.CreateBindingSet<ExplorerView, ExplorerViewModel>();

            set.Bind(this)
                .For(v => v.Repository)
                .To(vm => vm.Repository)
                .OneWay();

            set.Bind(this)
               .For(v => v.ContentType)
               .To(vm => vm.ContentType)
               .OneWay();

            set.Apply();

            // The Repository setter replaces any @Repository token in these texts with the
            // repository's name.
            tbxPressConnect.Text = localization.GetText("ExplorerView", "GridEmptyText");
            tbxConnecting.Text = localization.GetText("ExplorerView", "GridConnectingText");

            // The returned task is discarded, so the columns are built whenever both gate tasks
            // complete, which can be well after construction.
            _ = InitializeColumns();

            // The getter subtracts the margin from this value, so a saved panel width of 300 gives
            // a 285 pixel filter box.
            SearchBoxWidth = Settings.Default.PropertiesPanelWidth;
            tbFilter.Width = SearchBoxWidth;
        }

        /// <summary>
        /// Waits for both gates, then runs InitColumns as a continuation. ContinueWith uses the
        /// current task scheduler and names no UI context, so InitColumns is not tied to the UI
        /// thread; the column sizing it starts is therefore sent through the dispatcher.
        /// </summary>
        private async Task InitializeColumns()
        {
            await Task.WhenAll(new Task<bool>[] { contentTypeSetted.Task, dataGridSizeSetted.Task }
            ).ContinueWith(t => InitColumns());
        }

        /// <summary>
        /// Loads the definitions stored for viewName and queues UpdateColumnsSize on the UI thread
        /// to apply them to the grid.
        /// </summary>
        private void InitColumns()
        {
            if (ColumnDefinitionsFilterList == null)
            {
                ColumnDefinitionsFilterList = new MvvmCross.ViewModels.MvxObservableCollection<ColumnDefinitionFilter>();
            }
            
            // The manager is resolved once and kept for every later save.
            if (columnDefinitionManager == null)
            {
                columnDefinitionManager = Mvx.IoCProvider.GetSingleton<IColumnDefinitionManager>();
            }

            // ContentType has already set viewName at this point, because contentTypeSetted only
            // completes inside its switch.
            ColumnDefinitionsFilterList = columnDefinitionManager.LoadColumnSettings(viewName);

            //when this lambda executes in the UI thread, the ExplorerGrid.ActualWidth has  correct value
            _ = Application.Current.Dispatcher.InvokeAsync(() =>
            {
                UpdateColumnsSize();
            });
            
        }
        /// <summary>
        /// Width for the filter text box, derived from the stored properties panel width. When the
        /// saved setting is below the 15 pixel margin (say 10), the application resource
        /// PropertiesPanelColumnMinWidth is returned as it is. Otherwise the field minus 15 is
        /// returned, so 320 gives 305. The guard reads the saved setting, the result uses the
        /// field, and the constructor and grd_properties_SizeChanged set both to the same value.
        /// </summary>
        public double SearchBoxWidth
        {
            get
            {
                if (Settings.Default.PropertiesPanelWidth < propertiesPanelMargin)
                {
                    return (double)Application.Current.FindResource("PropertiesPanelColumnMinWidth");
                }
                        
                return searchBoxWidth - propertiesPanelMargin;
            }
            set { searchBoxWidth = value; }
        }

        /// <summary>
        /// Applies the column filter selection to the grid. Columns that were visible keep their
        /// old position, newly selected ones are added after the old last column, and the rest are
        /// collapsed. Indexes are then compacted, the last column is fitted, the popup closes and
        /// the layout is saved. Example: A, B, C visible at 0, 1, 2 and D hidden at 3; selecting A,
        /// C and D keeps C at 2, puts D at 3, collapses B, and renumbering gives A 0, C 1, D 2.
        /// </summary>
        public void UpdateColumns()
        {
            // Snapshot of the visible columns in screen order, taken before anything is collapsed.
            // It supplies both the positions to keep and the index that new columns follow.
            var existingOrder = ExplorerGrid.Columns
                        .Where(c => c.Visibility == Visibility.Visible)
                        .OrderBy(c => c.DisplayIndex)
                        .Select(c => c)
                        .ToList();

            // The old last column is made star width first, so the IsStar test in the loop below
            // gives it a width based on its minimum rather than its saved width.
            ExplorerGrid.Columns
                       .Where(c => c.Visibility == Visibility.Visible)
                       .OrderBy(c => c.DisplayIndex)
                       .LastOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);

            var visibleCellsInGrid = ExplorerGrid.Columns
                            .Where(c => c.Visibility == Visibility.Visible)
                            .ToList()
                            .Count;
            var isSelected = ColumnDefinitionsFilterList.Where(c => c.IsSelected).Count();

            // New columns are numbered on from the display index of the old last visible column.
            var displayIndex = existingOrder.LastOrDefault().DisplayIndex;

            // Every column except the one at display index 0 is collapsed. The loop then shows
            // only the selected ones, so the index-0 column stays visible whatever the selection
            // says.
            ExplorerGrid.Columns
                        .Where(c => c.DisplayIndex != 0)
                        .ToList()
                        .ForEach(c => c.Visibility = Visibility.Collapsed);

            ColumnDefinitionsFilterList.Where(c => c.IsSelected)
                                       .ToList()
                                       .ForEach(f =>
                                       {
                                           // Grid columns are matched to definitions where
                                           // SortMemberPath equals UnequalName, so every selected
                                           // definition needs a grid column with that path.
                                           var column = ExplorerGrid.Columns.FirstOrDefault(c => c.SortMemberPath == f.ColumnDefinition.UnequalName);
                                           column.Visibility = Visibility.Collapsed;

                                           if (existingOrder.Exists(c => c.SortMemberPath == f.ColumnDefinition.UnequalName))
                                           {
                                               column.DisplayIndex = existingOrder.FirstOrDefault(c => c.SortMemberPath == f.ColumnDefinition.UnequalName).DisplayIndex;
                                               column.Visibility = Visibility.Visible;

                                               // A star-width column gets its minimum width, or 1.5
                                               // times the minimum when its definition says it
                                               // cannot be hidden. A fixed-width column gets its
                                               // saved default width.
                                               if (column.Width.IsStar)
                                               {
                                                   column.Width = f.ColumnDefinition.CanBeHidden ? f.ColumnDefinition.MinColumnWidth : f.ColumnDefinition.MinColumnWidth * 1.5;
                                               }
                                               else
                                               {
                                                   column.Width = f.ColumnDefinition.DefaultColumnWidth;
                                               }
                                           }
                                           else
                                           {
                                               column.Visibility = Visibility.Visible;
                                               // A newly selected column goes one place after the
                                               // running index, behind all the previously visible
                                               // columns, at its minimum width.
                                               column.DisplayIndex = ++displayIndex;
                                               column.Width = f.ColumnDefinition.MinColumnWidth;
                                           }
                                       });


            // Renumbering closes the gaps left by collapsed columns, so the visible indexes run 0
            // to n-1 in their current order.
            displayIndex = 0;
            ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
                                .OrderBy(c => c.DisplayIndex)
                                .ToList()
                                .ForEach(c =>
                                {
                                    c.DisplayIndex = displayIndex++;
                                });

            // The popup closes and the settings are saved only after the new last column has been
            // fitted.
            AdjustLastColumn();

            ColumnFilterMenuPopup.IsOpen = false;
            SaveExistingColumnsSize();

            // Gives automationExplorerHeaders the visible columns in display order;
            // UpdateColumnsSize sets the same sequence.
            automationExplorerHeaders.ItemsSource = ExplorerGrid.Columns
                   .Where(c => c.Visibility == Visibility.Visible)
                   .OrderBy(c => c.DisplayIndex);
        }

        /// <summary>
        /// Runs on each Loaded event of the grid. It clears a stray selection when nothing is
        /// chosen yet, then creates every interaction and command wrapper, so those fields are null
        /// until the grid has loaded. It also installs the paging callback, finds the inner
        /// ScrollViewer and sets the Name column's starting width.
        /// </summary>
        private void ExplorerGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is DataGrid grid)
            {
                // This is the only place canSelect becomes true. If the grid has a current item or
                // the view a selectedItem on this load, SelectionChanged keeps ignoring grid
                // selections until a later load finds both empty.
                if (grid.CurrentItem == null && selectedItem == null)
                {
                    ExplorerGrid.UnselectAll();
                    canSelect = true;
                }
            }

            focusChangedInteraction = new FocusChangedInteraction<ExplorerView, ExplorerViewModel>(this, vm => vm.FocusChangedCommand);

            resetSettingsInteraction = new ModelToViewInteraction<ExplorerView, ExplorerViewModel, ResetGridSortAndSelectionSettingsRequest>(
                this, vm => vm.ResetGridSortAndSelectionSettingsInteraction, ResetGridSettings);

            selectItemInteraction = new ModelToViewInteraction<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(
                 this, vm => vm.SelectItemInteraction, SelectItem);

            loadMoreCommand = new ViewToModelSimpleCommand<ExplorerView, ExplorerViewModel>(this, vm => vm.LoadMoreCommand);

            setSortingCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, UpdateModelSortingRequest>(this, vm => vm.SetSortingCommand);

            selectCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(this, vm => vm.ItemSelectedCommand);

            setSelectedItemsCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, List<RepositoryEntityViewModel>>(this, vm => vm.SetSelectedItemsCommand);

            moveToSelectedCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, object>(this, vm => vm.MoveToSelectedCommand);

            filterChangedCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, string>(this, vm => vm.FilterChangedCommand);

            addFavoriteCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(this, vm => vm.AddFavoriteCommand);

            removeFavoriteCommand = new ViewToModelCommand<ExplorerView, ExplorerViewModel, RepositoryEntityViewModel>(this, vm => vm.RemoveFavoriteCommand);

            // When the grid reports it has scrolled to its paging point, LoadMoreCommand fetches
            // the next page. SelectItem clears this callback for a while so its own scrolling does
            // not load pages.
            ExplorerGrid.ScrollPagingAction = () => LoadPage();

            // The lookup expects the grid template to start with a Decorator whose child is the
            // ScrollViewer. The exceptions only end the lookup early and are swallowed, leaving
            // scroll null or unchanged.
            if (VisualChildrenCount != 0)
            {
                try
                {
                    var border = VisualTreeHelper.GetChild(ExplorerGrid, 0) as Decorator;
                    if (border == null)
                    { throw new Exception("Border not found."); }
                    scroll = border.Child as ScrollViewer;
                    if (scroll == null)
                    { throw new Exception("Scroll viewer not found."); }
                }
                catch
                {
                }
            }

            //initialize
            multiSelectItems = new List<RepositoryEntityViewModel>();
            // The Name column starts as wide as the whole view.
            ExplorerGrid.Columns.Where(c => c.SortMemberPath == "Name").FirstOrDefault().Width = new DataGridLength(ActualWidth);
        }

        private void ExplorerGrid_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public RepositoryViewModel Repository
        {
            get => repository;
            set
            {
                repository = value;

                if(repository != null)
                {
                    tbxPressConnect.Text = tbxPressConnect.Text.Replace("@Repository", repository.Name);
                    tbxConnecting.Text = tbxConnecting.Text.Replace("@Repository", repository.Name);
                }
            }
        }

        /// <summary>
        /// Bound one way from the view model. A change of type picks the viewName that keys column
        /// settings and shows or hides the template selector, column filter and refresh buttons.
        /// The first Repo, Secret or Folder value also completes contentTypeSetted, which releases
        /// InitializeColumns. Other values, such as Home, only store the field. Setting the same
        /// value again does nothing. Later switches change viewName, so later saves go under the
        /// new key, but this setter does not reload the columns.
        /// </summary>
        public ExplorerContentType ContentType
        {
            get => contentType;
            set
            {
                contentType = value;
                if (prevType != contentType)
                {
                    prevType = contentType;
                    switch (contentType)
                    {
                        case ExplorerContentType.Repo:
                            viewName = "Unlocked repos";
                            templateSelector.Visibility = Visibility.Collapsed;
                            // The status check stops a second completion from throwing, because
                            // SetResult may be called only once.
                            if (contentTypeSetted.Task.Status != TaskStatus.RanToCompletion)
                            {
                                contentTypeSetted.SetResult(true);
                            }
                            btnColumnFilter.Visibility = Visibility.Visible;
                            btn_RefreshFolder.Visibility = Visibility.Collapsed;
                            break;

                        case ExplorerContentType.Secret:
                            viewName = "Secrets";
                            templateSelector.Visibility = Visibility.Collapsed;
                            btnColumnFilter.Visibility = Visibility.Collapsed;
                            btn_RefreshFolder.Visibility = Visibility.Collapsed;
                            if (contentTypeSetted.Task.Status != TaskStatus.RanToCompletion)
                            {
                                contentTypeSetted.SetResult(true);
                            }
                            break;

                        case ExplorerContentType.Folder:
                            viewName = "Folders";
                            templateSelector.Visibility = Visibility.Visible;
                            if (contentTypeSetted.Task.Status != TaskStatus.RanToCompletion)
                            {
                                contentTypeSetted.SetResult(true);
                            }
                            btnColumnFilter.Visibility = Visibility.Visible;
                            btn_RefreshFolder.Visibility = Visibility.Visible;
                            break;
                    }
                    
                }
            }
        }

        public MvvmCross.ViewModels.MvxObservableCollection<RepositoryEntityViewModel> ContentCollection
        {
            get => contentCollection;
            set
            {
                contentCollection = value;                
            }
        }

        /// <summary>
        /// Column definitions for the current view, each with its selected flag. Every save writes
        /// the whole list back under viewName. The filter popup gets a copy of the list that holds
        /// the same definition objects.
        /// </summary>
        public MvvmCross.ViewModels.MvxObservableCollection<ColumnDefinitionFilter>? ColumnDefinitionsFilterList { get; set; }

        public MvvmCross.ViewModels.MvxObservableCollection<ColumnDefinitionFilter>? FilterList { get; set; }

        /// <summary>
        /// Marks bring-into-view requests as handled, so whatever raised them is not scrolled into
        /// view.
        /// </summary>
        private void BlockScrolling(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Handles the view model's select request. It selects the item, scrolls to it, and reports
        /// it through ItemSelectedCommand. Paging is switched off during this and restored 1.5 s
        /// later, so the jump does not load more pages. A null model clears the selection, telling
        /// the view model before the grid.
        /// </summary>
        private void SelectItem(RepositoryEntityViewModel model = null)
        {
            if (model != null)
            {
                ExplorerGrid.SelectedItem = model;

                try
                {
                    // Paging stays off until RestorePaging puts LoadPage back.
                    ExplorerGrid.ScrollPagingAction = null;
                    // IndexOf returns -1 when the item is not among the grid's items. The index is
                    // then used as a vertical offset, which matches a row position when the grid
                    // scrolls by items.
                    var indexActual = ExplorerGrid.Items.IndexOf(model); 
                    if (VisualChildrenCount != 0)
                    {
                        try
                        {
                            var border = VisualTreeHelper.GetChild(ExplorerGrid, 0) as Decorator;
                            if (border == null)
                            { throw new Exception("Border not found."); }
                            scroll = border.Child as ScrollViewer;
                            if (scroll == null)
                            { throw new Exception("Scroll viewer not found."); }
                        }
                        catch
                        {
                        }
                    }
                    // If scrolling throws, for instance because no ScrollViewer was found, the
                    // outer catch skips both the command and RestorePaging, so the paging callback
                    // stays cleared.
                    scroll.ScrollToVerticalOffset(indexActual);
                    selectCommand.Execute(model);
                    _ = RestorePaging();
                }
                catch
                {
                }
            }
            else
            {
                // For a null request the view model is told first, then the grid selection is
                // cleared.
                selectCommand.Execute(null);
                ExplorerGrid.SelectedItem = null;
            }
        }

        /// <summary>
        /// After 1.5 s, which may end off the UI thread because of ConfigureAwait(false), the
        /// paging callback is put back through the dispatcher, since the grid belongs to the UI
        /// thread.
        /// </summary>
        private async Task RestorePaging()
        {
            await Task.Delay(1500).ConfigureAwait(false);
            await Application.Current.Dispatcher.InvokeAsync(() =>
            {
                ExplorerGrid.ScrollPagingAction = () => LoadPage();
            });
        }

        /// <summary>
        /// Asks the view model for the next page. Nothing happens before ExplorerGrid_Loaded has
        /// built the command.
        /// </summary>
        private void LoadPage()
        {
            if (loadMoreCommand != null)
            {
                loadMoreCommand.Execute();
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree under element for the first FrameworkElement of
        /// type T whose Name matches exactly (case-sensitive). The element itself is not tested,
        /// and a child with the right name but the wrong type is searched into rather than
        /// returned. Returns null when nothing matches.
        /// </summary>
        public T? FindElementByName<T>(FrameworkElement element, string sChildName) where T : FrameworkElement
        {
            T? resChildren = null;

            var nChildCount = VisualTreeHelper.GetChildrenCount(element);
            for (var i = 0; i < nChildCount; i++)
            {
                // Children that are not FrameworkElements are skipped together with their whole
                // subtrees.
                if (!(VisualTreeHelper.GetChild(element, i) is FrameworkElement child)) continue;

                if (child is T && child.Name.Equals(sChildName))
                {
                    resChildren = (T)child;
                    break;
                }

                resChildren = FindElementByName<T>(child, sChildName);

                if (resChildren != null)
                    break;
            }

            return resChildren;
        }

        /// <summary>
        /// Runs when the view model asks for a reset. It clears the grid selection only if the view
        /// was tracking one, puts the Name header back to ascending with no arrow on the other
        /// columns, and ends the multi-selection.
        /// </summary>
        private void ResetGridSettings(ResetGridSortAndSelectionSettingsRequest? obj = null)
        {
            if (selectedItem != null)
            {
                ExplorerGrid.SelectedItem = null;
            }
            SetDefaultSorting();
            UnselectAllMultiselect();
        }

        /// <summary>
        /// Has three cases. First, a real item chosen after canSelect is set, and not a repository,
        /// becomes selectedItem, opens the panel, ends any multi-selection and reports focus true.
        /// Second, if the view model already holds a selection, the grid is pulled back to it, or
        /// the panel is closed for a repository, and nothing is reported. Third, the selection is
        /// cleared, the panel closed and focus false reported. The first and third cases end by
        /// sending the grid's item to ItemSelectedCommand, or null when it is not a repository
        /// entity.
        /// </summary>
        private void ExplorerGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ExplorerGrid.SelectedItem != null && canSelect &&
                !(ExplorerGrid.SelectedItem is RepositoryViewModel))
            {
                selectedItem = ExplorerGrid.SelectedItem;
                ShowProperties();                
                UnselectAllMultiselect();
                focusChangedInteraction.Command.Execute(true);
            }
            else if (DataContext is ExplorerViewModel model && model.SelectedItem != null)
            {
                if (model.SelectedItem is RepositoryViewModel)
                {
                    HideProperties();
                }
                else
                {
                    ShowProperties();
                    // When this differs from the grid's current item, setting it raises
                    // SelectionChanged again. That call then takes the first branch if canSelect
                    // is set.
                    ExplorerGrid.SelectedItem = model.SelectedItem;
                }
                return;
            }
            else
            {
                selectedItem = null;
                HideProperties();
                focusChangedInteraction.Command.Execute(false);
            }

            selectCommand.Execute(ExplorerGrid.SelectedItem as RepositoryEntityViewModel);
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            HideProperties();
        }

        /// <summary>
        /// Keeps the properties panel in step with the grid selection on a mouse press: open when
        /// an item is selected, closed when none is.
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
        /// Walks up from source to the nearest ancestor of type T, source included. It follows
        /// visual parents for Visual and Visual3D nodes and logical parents otherwise, for example
        /// for a Run inside text. It returns null when source is null or the root is reached
        /// without a match.
        /// </summary>
        private static T? VisualUpwardSearch<T>(DependencyObject source) where T : DependencyObject
        {
            DependencyObject? return_value = source;

            while (return_value != null && !(return_value is T))
            {
                DependencyObject? tsource = null;

                if (return_value is Visual || return_value is System.Windows.Media.Media3D.Visual3D)
                {
                    tsource = VisualTreeHelper.GetParent(return_value);
                }

                if (tsource == null)
                {
                    return_value = LogicalTreeHelper.GetParent(return_value);
                }
                else
                {
                    return_value = tsource;
                }
            }

            return return_value as T;
        }

        /// <summary>
        /// Swallows right-button presses on the grid so they do not change the selection; the
        /// right-button release handler chooses the row and opens the menu instead.
        /// </summary>
        private void DataGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Flips the clicked column's arrow: an unsorted or descending column becomes ascending,
        /// and an ascending one becomes descending. It then sends the column and direction to the
        /// view model and marks the event handled, so the grid does not sort by itself. Arrows on
        /// other columns are left as they are. The multi-selection is cleared because row positions
        /// change.
        /// </summary>
        private void ExplorerGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            e.Column.SortDirection = e.Column.SortDirection == ListSortDirection.Ascending ?
                ListSortDirection.Descending : ListSortDirection.Ascending;

            var sortDirection = e.Column.SortDirection;
            var sortColumn = e.Column.SortMemberPath;

            // The direction was set just above, so Value is never null here.
            setSortingCommand.Execute(new UpdateModelSortingRequest()
            {
                SortDirection = sortDirection.Value,
                SortColumn = sortColumn
            });
            UnselectAllMultiselect();
            e.Handled = true;
        }

        /// <summary>
        /// Only the Name header gets an arrow; the data order itself is left to the view model.
        /// </summary>
        private void SetDefaultSorting()
        {
            foreach (var col in ExplorerGrid.Columns)
            {
                if (col.SortMemberPath == "Name")
                {
                    col.SortDirection = ListSortDirection.Ascending;
                }
                else
                {
                    col.SortDirection = null;
                }
            }
        }

        /// <summary>
        /// Starts a drag once the left button is held and the pointer has moved beyond the system
        /// drag distance from where the press was first seen. For example, with a 4 pixel threshold
        /// a move from x 100 to x 105 starts it.
        /// </summary>
        private void ExplorerGrid_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && !isDragging)
            {
                Point position = e.GetPosition(null);

                startPoint ??= position;

                if ((Math.Abs(position.X - startPoint.Value.X) > SystemParameters.MinimumHorizontalDragDistance ||
                     Math.Abs(position.Y - startPoint.Value.Y) > SystemParameters.MinimumVerticalDragDistance) && !isDragging)
                {
                    StartDrag(e);
                }
            }
            else
            {
                startPoint = null;
            }
        }

        /// <summary>
        /// Marks a drag as started even when nothing gets dragged, and cancels any pending delayed
        /// click selection. DoDragDrop runs only in a local repository and only when the press did
        /// not come from a Thumb such as a resize grip. A one-item multi-selection is dragged as a
        /// list; otherwise selectedItem is dragged alone, and only when the multi-selection is
        /// empty. Larger multi-selections are not dragged here. DoDragDrop does not return until
        /// the drop ends.
        /// </summary>
        private void StartDrag(MouseEventArgs e)
        {
            isDragging = true;
            cancellationTokenSource?.Cancel();
            if (DataContext is ExplorerViewModel model && model.Repository != null && model.Repository.IsLocalRepository)
            {
                cancellationTokenSource?.Cancel();

                if (selectedItem != null || multiSelectItems.Count == 1)
                {
                    if (!(e.OriginalSource is Thumb))
                    {
                        if (multiSelectItems.Count == 1)
                        {
                            // A copy is passed so later changes to multiSelectItems do not alter
                            // the payload. Its list type is the format that both drop handlers ask
                            // for.
                            var multiSelectList = new List<RepositoryEntityViewModel>(multiSelectItems);
                            DragDropEffects IsSuccessful = DragDrop.DoDragDrop(ExplorerGrid, multiSelectList, DragDropEffects.Move);
                        }
                        else if (selectedItem != null && multiSelectItems.Count == 0)
                        {
                            // The item's runtime type becomes the data format, which the drop
                            // handlers request as FolderViewModel or SecretViewModel.
                            DragDropEffects IsSuccessful = DragDrop.DoDragDrop(ExplorerGrid, selectedItem, DragDropEffects.Move);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the button's context menu on a left click, placed to the right of the button,
        /// using the shared ContextMenuTemplate, with StaysOpen set so it does not close by itself.
        /// </summary>
        private void Bt_AddConnection_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            button.ContextMenu.Visibility = Visibility.Visible;
            var menu = button.ContextMenu;
            menu.Template = Application.Current.TryFindResource("ContextMenuTemplate") as ControlTemplate;
            menu.PlacementTarget = button;
            menu.Placement = PlacementMode.Right;
            menu.IsOpen = true;
            menu.StaysOpen = true;
        }

        /// <summary>
        /// Enter applies the filter text through FilterChangedCommand. The listed rows change, so
        /// the multi-selection and the properties panel are cleared.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                filterChangedCommand?.Execute((e.OriginalSource as TextBox).Text);
                UnselectAllMultiselect();
                HideProperties();
            }
        }

        /// <summary>
        /// Marks bring-into-view requests as handled so that element is not scrolled into view.
        /// </summary>
        private void BlockAutoScrolling(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Cancels the right-button press and hides the button's context menu, so only the
        /// left-click handler opens it.
        /// </summary>
        private void Bt_AddConnection_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var button = sender as Button;
            button.ContextMenu.Visibility = Visibility.Hidden;
            var menu = button.ContextMenu;
        }

        private void BtnAddFavorite_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Runs before the row handlers see the press and marks it handled, so the click neither
        /// selects the row nor starts a drag. The item comes from the button's Tag.
        /// </summary>
        private void ButtonAddFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var row = ExplorerGrid.InputHitTest(e.GetPosition(null)) as DataGridRow;
            var model = (sender as Button).Tag;
            addFavoriteCommand.Execute(model as RepositoryEntityViewModel);
        }

        /// <summary>
        /// The removal counterpart of ButtonAddFavorites_PreviewMouseLeftButtonDown, with the same
        /// handling and a Tag-supplied item.
        /// </summary>
        private void ButtonRemoveFavorites_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var row = ExplorerGrid.InputHitTest(e.GetPosition(null)) as DataGridRow;
            var model = (sender as Button).Tag;
            removeFavoriteCommand.Execute(model as RepositoryEntityViewModel);
        }        

        /// <summary>
        /// Works out what was dropped, checked in this order: a folder, a secret, or a non-empty
        /// list from a one-item multi-selection drag. A folder row under the pointer is the target,
        /// and a secret row means the view model's current Folder. A drop is ignored when the item,
        /// or the list's first item, has the same FullPath as the target, for example a folder
        /// dropped on its own row. Otherwise the target is selected first and MoveToSelectedCommand
        /// then runs with the payload.
        /// </summary>
        private void ExplorerGrid_Drop(object sender, DragEventArgs e)
        {
            object folderDropped = e.Data.GetData(typeof(FolderViewModel));
            object secretDropped = e.Data.GetData(typeof(SecretViewModel));
            object itemsDropped = e.Data.GetData(typeof(List<RepositoryEntityViewModel>));

            object? itemDropped = null;
            if (folderDropped is FolderViewModel folder)
            {
                itemDropped = folder;
            }
            else if (secretDropped is SecretViewModel secret)
            {
                itemDropped = secret;
            }
            else if (itemsDropped is List<RepositoryEntityViewModel> multiSelect && multiSelect.Count > 0)
            {
                itemDropped = multiSelect;
            }

            // Inside a row the element that was hit takes its DataContext from the row, so this is
            // the row's item.
            object destinationFolder = (e.OriginalSource as FrameworkElement)?.DataContext;

            if (itemDropped != null)
            {
                if (destinationFolder is FolderViewModel destFolder)
                {
                    if (itemDropped is RepositoryEntityViewModel && ((RepositoryEntityViewModel)itemDropped).FullPath.Equals(destFolder.FullPath))
                    {
                        return;
                    }
                    else if (itemDropped is List<RepositoryEntityViewModel> multiSelect && multiSelect.FirstOrDefault().FullPath.Equals(destFolder.FullPath))
                    {
                        return;
                    }
                    selectCommand.Execute(destFolder);
                    moveToSelectedCommand.Execute(itemDropped);
                }
                else if (destinationFolder is SecretViewModel)
                {
                    // Dropping on a secret row targets the view model's current Folder, with the
                    // same FullPath check against it.
                    destFolder = (ExplorerGrid?.DataContext as ExplorerViewModel).Folder;
                    if (destFolder != null)
                    {
                        if (itemDropped is RepositoryEntityViewModel && ((RepositoryEntityViewModel)itemDropped).FullPath.Equals(destFolder.FullPath))
                        {
                            return;
                        }
                        else if (itemDropped is List<RepositoryEntityViewModel> multiSelect && multiSelect.FirstOrDefault().FullPath.Equals(destFolder.FullPath))
                        {
                            return;
                        }
                        selectCommand.Execute(destFolder);
                        moveToSelectedCommand.Execute(itemDropped);
                    }
                }
            }
        }

        /// <summary>
        /// Drops on the background always target the view model's current Folder, with no FullPath
        /// check. Nothing happens when there is no payload or no current folder.
        /// </summary>
        private void BackgroundBorder_Drop(object sender, DragEventArgs e)
        {
            object folderDropped = e.Data.GetData(typeof(FolderViewModel));
            object secretDropped = e.Data.GetData(typeof(SecretViewModel));
            object itemsDropped = e.Data.GetData(typeof(List<RepositoryEntityViewModel>));

            object itemDropped = null;
            if (folderDropped is FolderViewModel folder)
            {
                itemDropped = folder;
            }
            else if (secretDropped is SecretViewModel secret)
            {
                itemDropped = secret;
            }
            else if (itemsDropped is List<RepositoryEntityViewModel> multiSelect && multiSelect.Count > 0)
            {
                itemDropped = multiSelect;
            }

            FolderViewModel? destinationFolder = (ExplorerGrid?.DataContext as ExplorerViewModel).Folder;

            if (itemDropped != null && destinationFolder != null)
            {
                FolderViewModel destFolder = destinationFolder;
                selectCommand.Execute(destFolder);
                moveToSelectedCommand.Execute(itemDropped);
            }
        }

        /// <summary>
        /// Left-press logic for rows, tried in order. Ctrl toggles the row in the multi-selection
        /// and makes it the Shift anchor. Shift extends a range from the anchor. A plain press
        /// either completes a double click, toggles the checkbox, lets Image or Grid hits through,
        /// or selects the row after a 200 ms delay that a drag cancels. Ctrl and Shift presses are
        /// always marked handled, so the grid's own selection logic does not run. Every press first
        /// clears isDragging so a new drag can start.
        /// </summary>
        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (sender is CustomDataGridRow row && row.DataContext is RepositoryEntityViewModel dataContextModel)
                {
                    // Single and multi selection are kept apart: the single selection is reported
                    // as null and cleared before the set changes.
                    if (ExplorerGrid.SelectedItem != null)
                    {
                        selectCommand.Execute(null);
                        ExplorerGrid.SelectedItem = null;
                    }
                    if (!multiSelectItems.Contains(dataContextModel))
                    {
                        multiSelectItems.Add(dataContextModel);
                        setSelectedItemsCommand.Execute(multiSelectItems);                        
                        dataContextModel.IsMultiSelected = true;
                        isFirstShift = false;
                        // The toggled row becomes the anchor and also the previous end point, so a
                        // following Shift click ranges from here.
                        initialShiftIndexSelection = row.GetIndex();
                        prevIndex = initialShiftIndexSelection;
                    }
                    else
                    {
                        bool isRemoved = multiSelectItems.Remove(dataContextModel);
                        setSelectedItemsCommand.Execute(multiSelectItems);
                        dataContextModel.IsMultiSelected = false;
                        isFirstShift = false;
                        initialShiftIndexSelection = row.GetIndex();
                        // After a removal there is no previous range, so the next Shift click
                        // selects without unselecting anything first.
                        prevIndex = -1;
                    }
                }
                e.Handled = true;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
            {
                if (sender is CustomDataGridRow row2 && row2.DataContext is RepositoryEntityViewModel dataContextModel2)
                {
                    if (ExplorerGrid.SelectedItem != null)
                    {
                        selectCommand.Execute(null);
                        ExplorerGrid.SelectedItem = null;
                    }
                    int index = row2.GetIndex();
                    // With no anchor yet, this Shift click adds only its own row and becomes the
                    // anchor.
                    if (isFirstShift)
                    {
                        isFirstShift = false;
                        initialShiftIndexSelection = row2.GetIndex();
                        if (!multiSelectItems.Contains(dataContextModel2))
                        {
                            multiSelectItems.Add(dataContextModel2);
                            dataContextModel2.IsMultiSelected = true;
                            setSelectedItemsCommand.Execute(multiSelectItems);
                        }
                    }
                    else
                    {
                        // prevIndex is the previous Shift end point (-1 if none). Each branch
                        // unselects what the old range covered beyond the new one and selects from
                        // the anchor to the click. For example anchor 2, previous end 6, click 4
                        // unselects 5..6.
                        if (index > initialShiftIndexSelection)
                        {
                            // Growing downwards past the previous end. If the old range lay above
                            // the anchor, it is removed first: with anchor 5, previous end 2 and
                            // click 8, rows 2..5 are unselected and then 5..8 selected, which adds
                            // the anchor row back.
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
                            // The click is at or above the anchor and above the old end. The old
                            // range below the anchor is dropped and click..anchor selected: anchor
                            // 5, previous end 8, click 2 leaves 2..5. When the old end was already
                            // above the anchor, the unselect loop runs zero times because its
                            // start exceeds its stop.
                            UnselectRangeDataGridRow(initialShiftIndexSelection, prevIndex);
                            SelectRangeDataGridRow(index, initialShiftIndexSelection);
                        }
                        else if (index > prevIndex && prevIndex >= 0)
                        {
                            if (prevIndex <= initialShiftIndexSelection)
                            {
                                // Shrinking a range that lies above the anchor: anchor 5, previous
                                // end 1 and click 3 unselects 1..2 and keeps 3..5.
                                UnselectRangeDataGridRow(prevIndex, index - 1);
                            }
                            else
                            {
                                SelectRangeDataGridRow(index, prevIndex);
                            }
                        }
                        else
                        {
                            // Reached with no previous end, or with a repeat click on it. It
                            // selects click..anchor, so anchor 5 and click 2 selects 2..5.
                            SelectRangeDataGridRow(index, initialShiftIndexSelection);
                        }
                    }                    
                    // The clicked row always becomes the end point for the next Shift click.
                    prevIndex = index;
                }
                e.Handled = true;
            }
            else if (sender is CustomDataGridRow nRow)
            {
        
                // A plain press within 300 ms of the previous one on the same row is treated as a
                // double click here, without relying on ClickCount. The timer is cleared, so a
                // third quick press starts over.
                if (lastClickTime.HasValue)
                {
                    if ((DateTime.Now - lastClickTime.Value).TotalMilliseconds <= 300 && sender as CustomDataGridRow == lastClicked)
                    {
                        lastClickTime = null;
                        e.Handled = false;
                        ProcessDoubleClick(nRow);
                        return;
                    }
                }
                // record the current click as last
                lastClicked = sender as CustomDataGridRow;
                lastClickTime = DateTime.Now;
                // Only a first press is examined here; what lies directly under the pointer, not
                // the row, decides the action.
                if (e.ClickCount == 1)
                {
                    var itemContainer = nRow.DataContext;
                    var item = itemContainer as RepositoryEntityViewModel;
                    if (item != null)
                    {
                        // A checkbox toggles the multi-selection, an Image or Grid hit is passed
                        // on to its own handlers, and anything else selects the row.
                        var hitElement = Mouse.DirectlyOver as DependencyObject;
                        if (VisualUpwardSearch<CheckBox>(hitElement) != null)
                        {
                            // Checking a box clears the single selection in both the view model
                            // and the view and closes the panel; unchecking leaves them alone.
                            if (!item.IsMultiSelected)
                            {
                                var model = DataContext as ExplorerViewModel;
                                if (model != null)
                                {
                                    model.SelectedItem = null;
                                }
                                selectedItem = null;
                                HideProperties();
                            }
                            if (ExplorerGrid.SelectedItem != null)
                            {
                                ExplorerGrid.SelectedItem = null;
                            }
                            item.IsMultiSelected = !item.IsMultiSelected;
                            var selectedItems = new List<RepositoryEntityViewModel>();
                            // The set is rebuilt from the grid's items in grid order, so
                            // afterwards it holds exactly the checked items. This row becomes the
                            // anchor whenever any item is checked.
                            foreach (var itemLoop in ExplorerGrid.Items)
                            {
                                var itemCasted = itemLoop as RepositoryEntityViewModel;
                                if (itemCasted != null && itemCasted.IsMultiSelected)
                                {
                                    var rowItem = ExplorerGrid.ItemContainerGenerator.ContainerFromItem(itemCasted);
                                    isFirstShift = false;
                                    initialShiftIndexSelection = nRow.GetIndex();
                                    selectedItems.Add(itemCasted);
                                    if (!multiSelectItems.Contains(itemCasted))
                                    {
                                        multiSelectItems.Add(itemCasted);
                                    }
                                }
                            }
                            multiSelectItems = selectedItems;
                            setSelectedItemsCommand.Execute(selectedItems);
                            e.Handled = true;
                        }
                        else if (hitElement is System.Windows.Controls.Image)
                        {
                            e.Handled = false;
                        }
                        else if (hitElement is Grid)
                        {
                            e.Handled = false;
                        }
                        else
                        {
                            // Pressing the row that is already selected does nothing more and
                            // stops the grid from selecting it again.
                            if (ExplorerGrid.SelectedItem == item)
                            {
                                e.Handled = true;
                                return;
                            }
                            // The first plain press after a context menu opened only dismisses the
                            // menu. It is passed on, and isDragging is set so mouse moves during
                            // this press cannot start a drag.
                            if (isContextMenuOpen)
                            {
                                isContextMenuOpen = false;
                                isDragging = true;
                                e.Handled = false;
                                return;
                            }
                            // Cancelling the earlier pending selection means only the latest press
                            // selects.
                            if (cancellationTokenSource != null)
                            {
                                cancellationTokenSource.Cancel();
                                cancellationTokenSource = null; // We need to create a new token
                            }
                                
                            cancellationTokenSource = new CancellationTokenSource();
                            var token = cancellationTokenSource.Token;
                            selectedItem = item;
                            // Selection waits 200 ms so that a drag starting within that time,
                            // which cancels the token in StartDrag, does not first select the row
                            // and open its panel. When the delay completes, the multi-selection is
                            // cleared and the row selected on the UI thread at Input priority.
                            _ = Task.Run(async () =>
                             {
                                 try
                                 {
                                     await Task.Delay(200, token);
                                     await Application.Current.Dispatcher.InvokeAsync(() =>
                                     {
                                         UnselectAllMultiselect();
                                         ExplorerGrid.SelectedItem = item;
                                         isDragging = true;
                                         e.Handled = true;
                                     }, DispatcherPriority.Input, token);
                                 }
                                 catch (OperationCanceledException)
                                 {
                                     isDragging = true;
                                     e.Handled = true;
                                 }
                             });
                            // The press is handled at once so the grid does not select the row
                            // itself before the delay ends.
                            e.Handled = true;
                        }
                    }
                }
                else if (e.ClickCount == 2)
                {
                    // A press that the system counts as the second of a double click only selects
                    // the row and lets the event continue to the grid.
                    var nRowSende = sender as CustomDataGridRow;
                    if (nRowSende != null)
                    {
                        if (e.ClickCount == 2)
                        {
                            var item = nRowSende.DataContext as RepositoryEntityViewModel;
                            if (item != null)
                            {
                                ExplorerGrid.SelectedItem = item;
                                e.Handled = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Presses from senders other than CustomDataGridRow are left for other handlers.
                e.Handled = false;
            }
        }

        /// <summary>
        /// Repositories on the secret server are unlocked on double click when the command allows
        /// it. A folder goes to FolderDoubleClickCommand, which opens it as the tree does, and the
        /// properties panel is hidden; a connection is opened.
        /// </summary>
        private void ProcessDoubleClick(CustomDataGridRow row)
        {
            var model = ExplorerGrid.DataContext as ExplorerViewModel;
            if (model != null)
            {
                if (row.DataContext is RepositoryViewModel)
                {
                    HideProperties();
                    var repoItem = row.DataContext as RepositoryViewModel;
                    ExplorerGrid.SelectedItem = repoItem;
                    if (repoItem.IsSecretServerRepository)
                    {
                        // When unlocking runs, the method stops here; otherwise it falls through
                        // to the entity checks below.
                        if (model.UnlockRepositoryCommand.CanExecute())
                        {
                            model.UnlockRepositoryCommand.Execute();
                            return;
                        }
                    }
                }

                if (row.DataContext is RepositoryEntityViewModel)
                {
                    var repoItem = row.DataContext as RepositoryEntityViewModel;
                    // The commands below take no argument, so the row is made the grid selection
                    // before they run.
                    ExplorerGrid.SelectedItem = repoItem;

                    if (repoItem.IsFolder)
                    {
                        model.FolderDoubleClickCommand.Execute();
                        HideProperties();
                    }
                    else if (repoItem is SecretViewModel && model.ConnectCommand.CanExecute())
                    {
                        // A connection row opens its session, as the Connect button does.
                        model.ConnectCommand.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// Adds rows start..stop inclusive, by position in the grid's items, to the multi-selection
        /// and flags them, skipping rows already in it; a start greater than stop adds nothing. The
        /// whole list is sent once, after the loop.
        /// </summary>
        private void SelectRangeDataGridRow(int startIndex, int stopIndex)
        {
            for (int i = startIndex; i <= stopIndex; i++)
            {
                var tempModel = ExplorerGrid.Items[i] as RepositoryEntityViewModel;
                if (!multiSelectItems.Contains(tempModel))
                {
                    multiSelectItems.Add(tempModel);
                    tempModel.IsMultiSelected = true;
                }
            }
            setSelectedItemsCommand.Execute(multiSelectItems);
        }

        /// <summary>
        /// Removes rows start..stop inclusive and clears their flags; for example (5, 8) removes up
        /// to four rows. Rows not in the set are left as they are, and the list is sent once at the
        /// end.
        /// </summary>
        private void UnselectRangeDataGridRow(int startIndex, int stopIndex)
        {
            for (int i = startIndex; i <= stopIndex; i++)
            {
                var tempModel = ExplorerGrid.Items[i] as RepositoryEntityViewModel;
                if (multiSelectItems.Contains(tempModel))
                {
                    multiSelectItems.Remove(tempModel);
                    tempModel.IsMultiSelected = false;
                }
            }
            setSelectedItemsCommand.Execute(multiSelectItems);
        }

        /// <summary>
        /// Clears every item's flag and the set when a multi-selection may exist, meaning the
        /// three-state button is shown or the set is non-empty. It then always resets the Shift
        /// state, sends an empty list and turns off selection of loading items in the view model.
        /// Sorting, filtering, Escape and a new single selection all call it.
        /// </summary>
        private void UnselectAllMultiselect()
        {
            if (Selection3StateButton.Visibility == Visibility.Visible 
                || multiSelectItems.Count > 0)
            {
                foreach (var itemLoop in ExplorerGrid.Items)
                {
                    var itemCasted = itemLoop as RepositoryEntityViewModel;
                    if (itemCasted != null)
                    {
                        itemCasted.IsMultiSelected = false;
                    }
                }
                multiSelectItems.Clear();
            }
            isFirstShift = true;
            initialShiftIndexSelection = 0;
            prevIndex = -1;
            // A new empty list is sent rather than multiSelectItems itself.
            setSelectedItemsCommand.Execute(new List<RepositoryEntityViewModel>());
            if (ExplorerGrid.DataContext is ExplorerViewModel model)
            {
                model.NeedToSelectLoadingItems = false;
            }
        }

        private void ExplorerGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                UnselectAllMultiselect();
            }
        }

        /// <summary>
        /// A preview handler, so Escape clears the multi-selection even when a child control has
        /// focus.
        /// </summary>
        private void MvxWpfView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                UnselectAllMultiselect();
            }
        }        
        /// <summary>
        /// Every edit of the filter text ends the multi-selection and closes the panel, even before
        /// Enter applies the filter.
        /// </summary>
        private void TbFilter_TextChanged(object sender, TextChangedEventArgs e)
        {
            UnselectAllMultiselect();
            HideProperties();
        }

        /// <summary>
        /// Toggles multi-selection for the checkbox's item, taken from its Tag, and marks the press
        /// handled so the row is not selected and the checkbox does not toggle itself. Unlike the
        /// checkbox path in the row handler, it leaves the view model's SelectedItem as it is.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var row = ExplorerGrid.InputHitTest(e.GetPosition(null)) as DataGridRow;
            var model = (sender as CheckBox).Tag as RepositoryEntityViewModel;
            {
                if (!model.IsMultiSelected)
                {
                    selectedItem = null;
                    HideProperties();
                }
                if (ExplorerGrid.SelectedItem != null)
                {
                    ExplorerGrid.SelectedItem = null;
                }
                model.IsMultiSelected = !model.IsMultiSelected;
                var selectedItems = new List<RepositoryEntityViewModel>();
                foreach (var itemLoop in ExplorerGrid.Items)
                {
                    var itemCasted = itemLoop as RepositoryEntityViewModel;
                    if (itemCasted != null && itemCasted.IsMultiSelected)
                    {
                        // The anchor becomes the last checked row that currently has a container.
                        // Rows without a generated container, such as those scrolled away under
                        // virtualization, are skipped for this.
                        var rowItem = ExplorerGrid.ItemContainerGenerator.ContainerFromItem(itemCasted) as CustomDataGridRow;
                        if (rowItem != null)
                        {
                            isFirstShift = false;
                            initialShiftIndexSelection = rowItem.GetIndex();
                        }
                        selectedItems.Add(itemCasted);
                        if (!multiSelectItems.Contains(itemCasted))
                        {
                            multiSelectItems.Add(itemCasted);
                        }
                    }
                }
                multiSelectItems = selectedItems;
                setSelectedItemsCommand.Execute(selectedItems);
            }
        }

        /// <summary>
        /// Maps the three-state header button onto the view model's NeedToSelectLoadingItems flag.
        /// Checked asks for loading items to be selected and adds every loaded item to
        /// multiSelectItems. Indeterminate turns the flag off and clears the set. Unchecked only
        /// turns the flag off.
        /// </summary>
        private void Selection3StateButton_Click(object sender, RoutedEventArgs e)
        {
            var selectionButton = sender as ToggleButton;
            var listView = ExplorerGrid.DataContext as ExplorerViewModel;
            if (listView != null)
            {
                isFirstShift = true;
                if (!selectionButton.IsChecked.HasValue)//This is in other case (so IsChecked = null)
                {
                    listView.NeedToSelectLoadingItems = false;
                    multiSelectItems.Clear();
                }
                else if (selectionButton.IsChecked.Value)//this is selecting all the items (so IsChecked = true)
                {
                    listView.NeedToSelectLoadingItems = true;
                    HideProperties();
                    foreach (var item in ExplorerGrid.Items)
                    {
                        var obj = item as RepositoryEntityViewModel;
                        if (obj != null)
                        {
                            if (!multiSelectItems.Contains(obj))
                            {
                                multiSelectItems.Add(obj);
                            }
                        }
                    }
                }
                else//This is in other case (so IsChecked = false) to show the itemsSource in the main collection as normal (not selecting any item from the list)
                {
                    // IsChecked is false on this branch, so the flag becomes false.
                    listView.NeedToSelectLoadingItems = selectionButton.IsChecked.Value;
                }
            }
        }

        /// <summary>
        /// Waits 100 ms, then opens the cell border's context menu at the mouse with the shared
        /// template. Unlike ShowContextMenu, it does not set isContextMenuOpen.
        /// </summary>
        private async void BorderCell_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            await Task.Delay(100);
            var border = sender as Border;
            border.ContextMenu.Visibility = Visibility.Visible;
            var menu = border.ContextMenu;
            menu.Template = Application.Current.TryFindResource("ContextMenuTemplate") as ControlTemplate;
            menu.PlacementTarget = border;
            menu.Placement = PlacementMode.MousePoint;
            menu.IsOpen = true;
            menu.StaysOpen = true;
            e.Handled = false;
        }

        /// <summary>
        /// Chooses which item the context menu applies to, then opens it on the border under the
        /// pointer. When tbSelected is visible, a right click on a multi-selected row keeps the
        /// multi-selection; on any other row it ends the multi-selection and selects that row.
        /// Otherwise the row is selected unless it is already the selected item, matched by Id.
        /// When the selection was just changed, the menu opens after a 150 or 200 ms wait;
        /// otherwise it opens at once.
        /// </summary>
        private async void ExplorerGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; 
            var depObj = (DependencyObject)Mouse.DirectlyOver as DependencyObject;
            var border = VisualUpwardSearch<Border>(depObj);
            if (tbSelected.Visibility == Visibility.Visible)
            {
                var customRow = VisualUpwardSearch<CustomDataGridRow>(e.OriginalSource as DependencyObject);
                if(customRow != null)
                {
                    if (customRow.IsMultiSelected)
                    {
                        ShowContextMenu(border);
                        return;
                    }
                    UnselectAllMultiselect();
                    customRow.IsSelected = true;
                    ExplorerGrid.SelectedItem = customRow.DataContext as RepositoryEntityViewModel;
                    await Task.Delay(150);
                    ShowContextMenu(border);
                    return;
                }
            }
            else
            {
                var row = VisualUpwardSearch<CustomDataGridRow>(e.OriginalSource as DependencyObject);
                if (row != null)
                {
                    if (ExplorerGrid.SelectedItem == null)
                    {
                        row.IsSelected = true;
                        ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
                        await Task.Delay(150);
                        ShowContextMenu(border);
                        return;
                    }
                    var selected = ExplorerGrid.SelectedItem as RepositoryEntityViewModel;
                    if(selected == null)
                    {
                        return;
                    }
                    var data = row.DataContext as RepositoryEntityViewModel;
                    if (data == null)
                    {
                        return;
                    }
                    if (data.Id == selected.Id)
                    {
                        ShowContextMenu(border);
                        return;
                    }
                    row.IsSelected = true;
                    ExplorerGrid.SelectedItem = row.DataContext as RepositoryEntityViewModel;
                    await Task.Delay(200);
                    ShowContextMenu(border);
                }
            }
        }

        /// <summary>
        /// Opens the border's context menu at the mouse with the shared template and records that
        /// it is open, so the next plain row press only dismisses it. A border without a menu is
        /// ignored.
        /// </summary>
        private void ShowContextMenu(Border border)
        {
            var menu = border.ContextMenu;
            if (menu != null)
            {
                menu.Template = Application.Current.TryFindResource("ContextMenuTemplate") as ControlTemplate;
                menu.PlacementTarget = border;
                menu.Placement = PlacementMode.MousePoint;
                menu.IsOpen = true;
                menu.StaysOpen = true;
                isContextMenuOpen = true;
            }
        }

        /// <summary>
        /// Every drag over the grid shows the Move effect; the payload and target are not checked
        /// until the drop.
        /// </summary>
        private void ExplorerGrid_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        /// <summary>
        /// Kept equal to DragEnter so the effect does not change while the pointer moves.
        /// </summary>
        private void ExplorerGrid_DragOver(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }
        
        /* Open col filters on hover */
        private void BtnConfig_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the pointer is over the button the popup stays open on outside clicks; leaving
            // the button lets it close normally.
            ColumnFilterMenuPopup.StaysOpen = true;
        }

        private void BtnConfig_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ColumnFilterMenuPopup.StaysOpen = false;
        }
        /*End Open col filters on hover */

        private void BackgroundBorder_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A right press on the background clears the selection in the view model and the grid
            // and closes the properties panel.
            var model = DataContext as ExplorerViewModel;
            if(model != null)
            {
                if(model.SelectedItem != null)
                {
                    model.SelectedItem = null;
                }
            }
            ExplorerGrid.SelectedItem = null;
            HideProperties();
        }

        private void PART_LeftHeaderGripper_DragStarted(object sender, DragStartedEventArgs e)
        {

            if (e.HorizontalOffset > 0)
            {
                var lastColumn = ExplorerGrid.Columns
                        .Where(c => c.Visibility == Visibility.Visible)
                        .OrderBy(c => c.DisplayIndex)
                        .LastOrDefault();
            }
        }

        /// <summary>
        /// Keeps the last column usable while a header gripper is dragged. Dragging right while the
        /// columns fit adds 20 pixels per event to a last column at or below its minimum. Dragging
        /// left while the columns overflow shrinks it by a hundredth of the change, or leaves it at
        /// its minimum. Dragging left while they fit makes it star width again. Example: a change
        /// of -50 turns a 200 pixel last column into 199.5.
        /// </summary>
        private void PART_LeftHeaderGripper_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var lastColumn = ExplorerGrid.Columns
                         .Where(c => c.Visibility == Visibility.Visible)
                         .OrderBy(c => c.DisplayIndex)
                         .LastOrDefault();

            // The last visible column needs a definition whose UnequalName matches its
            // SortMemberPath.
            var minWidthLastColumn = ColumnDefinitionsFilterList
                                .Where(c => c.ColumnDefinition.UnequalName == lastColumn.SortMemberPath)
                                .FirstOrDefault().ColumnDefinition.MinColumnWidth;

            var visibleColumns = ExplorerGrid.Columns
                                 .Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            if (e.HorizontalChange > 0)//expand outside the grid
            {
                if (ExplorerGrid.ActualWidth >= visibleColumns)
                {
                    if (lastColumn.ActualWidth <= minWidthLastColumn)
                    {
                        lastColumn.Width = lastColumn.ActualWidth + 20;
                    }

                }
            }
            else //reduce the grid
            {
                if (ExplorerGrid.ActualWidth < visibleColumns)//outside
                {

                    lastColumn.Width = lastColumn.ActualWidth > minWidthLastColumn ?
                                                         lastColumn.ActualWidth + e.HorizontalChange / 100 :
                                                         lastColumn.ActualWidth;
                }
                else
                {
                    lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }
            }
        }

        /// <summary>
        /// After any header resize, the last column is fitted and the widths and order are saved.
        /// </summary>
        private void PART_LeftHeaderGripper_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var visibleColumns = ExplorerGrid.Columns
                  .Where(c => c.Visibility == Visibility.Visible);

            var lastColumn = ExplorerGrid.Columns
                        .Where(c => c.Visibility == Visibility.Visible)
                        .OrderBy(c => c.DisplayIndex)
                        .LastOrDefault();
            var visibleCols = ExplorerGrid.Columns
                                     .Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);

            AdjustLastColumn();

            SaveExistingColumnsSize();
        }


        #region Size Changed

        /// <summary>
        /// The first positive width completes dataGridSizeSetted, the second gate of
        /// InitializeColumns. Later, the columns are readjusted and saved only when a view resize
        /// has been flagged and the width really changed. The flag is consumed, so a following
        /// change of the grid alone does not save again.
        /// </summary>
        private void ExplorerGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(ExplorerGrid.ActualWidth > 0)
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
        /// Applies the loaded settings to the grid columns. Every matched column gets its
        /// visibility from IsSelected, its minimum width, its sortability and an upper-cased
        /// header; selected columns also get a width and display index. Indexes are then compacted
        /// to 0..n-1, the last visible column is stretched when the columns fit, and the view name
        /// and last selected column are kept for the next run. With no settings at all, only the
        /// last visible column is stretched.
        /// </summary>
        private void UpdateColumnsSize()
        {
            if (ColumnDefinitionsFilterList?.Count > 0)
            {
                // FirstOrDefault, so this is the first selected definition in list order; together
                // with the last selected one it is exempt from the repeated-view width rule below.
                var lastSelectedCol = ColumnDefinitionsFilterList
                .Where(c => c.IsSelected == true).FirstOrDefault();

                var visibleCols = ColumnDefinitionsFilterList.Where(c => c.IsSelected == true).Count();

                var lastColSelected = ColumnDefinitionsFilterList.Where(c => c.IsSelected == true).LastOrDefault();

                foreach (var col in ExplorerGrid.Columns.OrderBy(c => c.DisplayIndex).ToList())
                {
                    foreach (var colDef in ColumnDefinitionsFilterList)
                    {
                        if (col.SortMemberPath == colDef.ColumnDefinition.UnequalName)
                        {
                            if (colDef.IsSelected)
                            {
                                // A star column takes its saved width. Only a star column that is
                                // neither the first nor the last selected one, and that was the
                                // last column when this same view was sized before, gets 1.5 times
                                // its minimum instead. Fixed-width columns always take the saved
                                // width.
                                if (col.Width.IsStar)
                                {

                                    if (!col.SortMemberPath.Equals(lastColSelected.ColumnDefinition.UnequalName)
                                        && !col.SortMemberPath.Equals(lastSelectedCol.ColumnDefinition.UnequalName))
                                    {
                                        col.Width = colDef.ColumnDefinition.DefaultColumnWidth;

                                        if (prevViewName == viewName && prevLastColumn == col.SortMemberPath)
                                            col.Width = colDef.ColumnDefinition.MinColumnWidth * 1.5;
                                    }
                                    else
                                    {
                                        col.Width = colDef.ColumnDefinition.DefaultColumnWidth;
                                    }
                                }
                                else
                                {
                                    col.Width = colDef.ColumnDefinition.DefaultColumnWidth;
                                }

                                // A negative saved display index leaves the column where it is.
                                if (colDef.ColumnDefinition.DisplayIndex >= 0)
                                    col.DisplayIndex = colDef.ColumnDefinition.DisplayIndex;
                            }
                            col.MinWidth = colDef.ColumnDefinition.MinColumnWidth;
                            col.Visibility = colDef.IsSelected ? Visibility.Visible : Visibility.Collapsed;
                            col.CanUserSort = colDef.ColumnDefinition.CanBeSorted;
                            col.Header = colDef.ColumnDefinition.DisplayName.ToUpperInvariant();
                        }
                    }
                }


                var displayIndex = 0;
                ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
                                            .OrderBy(c => c.DisplayIndex)
                                            .ToList()
                                            .ForEach(c => c.DisplayIndex = displayIndex++);

                var dataGridSize = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
                // The last column is stretched only when the summed visible widths fit within
                // main_grid; a layout pass is forced just before.
                if (ExplorerGrid.ActualWidth > 0 && main_grid.ActualWidth >= dataGridSize)
                {
                    ExplorerGrid.UpdateLayout();
                    ExplorerGrid.Columns
                               .Where(c => c.Visibility == Visibility.Visible)
                               .OrderByDescending(c => c.DisplayIndex)
                               .FirstOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }

                prevLastColumn = lastColSelected.ColumnDefinition.UnequalName;
                prevViewName = viewName;


                // A single visible column always fills the grid.
                if (visibleCols == 1)
                {
                    ExplorerGrid.Columns
                                .Where(c => c.Visibility == Visibility.Visible)
                                .OrderByDescending(c => c.DisplayIndex)
                                .FirstOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
                }

                automationExplorerHeaders.ItemsSource = ExplorerGrid.Columns
                                             .Where(c => c.Visibility == Visibility.Visible)
                                             .OrderBy(c => c.DisplayIndex);

                return;
            }


            // Without settings the grid keeps its own columns, and the last visible one is
            // stretched.
            ExplorerGrid.Columns
                        .Where(c => c.Visibility == Visibility.Visible)
                        .OrderByDescending(c => c.DisplayIndex)
                        .FirstOrDefault().Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }
        
        #endregion

        /// <summary>
        /// Each opening makes this view the filter control's data context and passes a new list
        /// holding the same definition objects, so any change the control makes to those objects
        /// shows in ColumnDefinitionsFilterList.
        /// </summary>
        private void ColumnFilterMenuPopup_Opened(object sender, System.EventArgs e)
        {
            ColumnFilter.DataContext = this;
            ColumnFilter.SetColumnsList(ColumnDefinitionsFilterList.ToList());
        }

        /// <summary>
        /// Keeps the first definition's column at the front. If a drag put another column first,
        /// that column is set back to index 0 and every other visible column is moved one index
        /// later; the last column is then fitted and the order saved.
        /// </summary>
        private void ExplorerGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            var visibleColumns = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).ToList();

            if (visibleColumns.OrderBy(c => c.DisplayIndex).FirstOrDefault().SortMemberPath != ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName)
            {
                foreach (var col in ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible))
                {
                    if (!col.SortMemberPath.Equals(ColumnDefinitionsFilterList[0].ColumnDefinition.UnequalName))
                        col.DisplayIndex += 1;
                    else
                        col.DisplayIndex = 0;
                }
            }

            AdjustLastColumn();

            SaveExistingColumnsSize();
        }

        /// <summary>
        /// Stretches the last visible column over the remaining space when all visible columns fit
        /// in the grid, and otherwise fixes it at its current pixel width. A single visible column
        /// is always stretched. Example: with an 800 pixel grid, columns totalling 700 give a star
        /// column, while 900 fixes the last column.
        /// </summary>
        private void AdjustLastColumn()
        {
            var visibleLenght = ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Sum(c => c.ActualWidth);
            var lastColumn = ExplorerGrid.Columns
                       .Where(c => c.Visibility == Visibility.Visible)
                       .OrderBy(c => c.DisplayIndex)
                       .LastOrDefault();

            if (ExplorerGrid.ActualWidth >= visibleLenght)
                lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            else
                lastColumn.Width = lastColumn.ActualWidth;


            if (ExplorerGrid.Columns.Where(c => c.Visibility == Visibility.Visible).Count() == 1)
            {
                lastColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
        }

        /// <summary>
        /// Copies each selected column's current width, truncated to int (150.7 becomes 150), and
        /// its display index into its definition, then saves the whole list under viewName.
        /// Definitions that are not selected keep their old values.
        /// </summary>
        private void SaveExistingColumnsSize()
        {
            foreach (var col in ExplorerGrid.Columns)
            {
                foreach (var configModel in ColumnDefinitionsFilterList)
                {
                    if (configModel.ColumnDefinition.UnequalName == col.SortMemberPath && configModel.IsSelected)
                    {
                        configModel.ColumnDefinition.DefaultColumnWidth = (int)col.ActualWidth;
                        configModel.ColumnDefinition.DisplayIndex = col.DisplayIndex;
                    }
                }

            }

            columnDefinitionManager.SaveColumnDefinitionSettings(viewName, ColumnDefinitionsFilterList);
        }


        /// <summary>
        /// Flags a view resize for ExplorerGrid_SizeChanged, but only after the grid has had its
        /// first width, so sizing at startup is left to InitializeColumns.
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
        /// On load, closes the properties panel when the view has a size and no item is selected.
        /// </summary>
        private void MvxWpfView_Loaded(object sender, RoutedEventArgs e)
        {
            if (ActualWidth > 0)
            {
                if (ActualHeight > 0)
                {
                    if (ExplorerGrid != null && ExplorerGrid.CurrentItem == null && selectedItem == null)
                    {
                        HideProperties();
                    }
                }
            }
        }

        /// <summary>
        /// Column 2 of main_grid holds the properties panel. Its width is saved as the preferred
        /// width when the panel is at least its minimum less the margin (a minimum of 250 gives
        /// 235), an item is selected and HideProperties is not the cause. The filter box and
        /// automation element then follow that width.
        /// </summary>
        private void grd_properties_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (brd_properties.ActualWidth >= ((double)Application.Current.FindResource("PropertiesPanelColumnMinWidth") - propertiesPanelMargin))
            {
                if (selectedItem != null && !isHidingProperties)
                {
                    Settings.Default.PropertiesPanelWidth = main_grid.ColumnDefinitions[2].ActualWidth;
                    Settings.Default.Save();
                    SearchBoxWidth = main_grid.ColumnDefinitions[2].ActualWidth;
                    Breadrumbs.UpdateLayout();
                    btnAutomationProperties.Width = main_grid.ColumnDefinitions[2].ActualWidth;
                }                
            }
            // Runs on every size change, so the filter box follows SearchBoxWidth even when
            // nothing is saved.
            tbFilter.Width = SearchBoxWidth;
        }

        /// <summary>
        /// Collapses column 2 to zero and hides the splitter; MinWidth is cleared first because the
        /// column could otherwise not shrink below it. The grid is laid out at once so
        /// AdjustLastColumn sees the wider grid. isHidingProperties brackets the work so that a
        /// size change raised meanwhile is not saved.
        /// </summary>
        private void HideProperties()
        {
            isHidingProperties = true;
            main_grid.ColumnDefinitions[2].MinWidth = 0;
            main_grid.ColumnDefinitions[2].Width = new GridLength(0);
            PropertiesSplitter.Visibility = Visibility.Collapsed;
            ExplorerGrid.UpdateLayout();
            AdjustLastColumn();
            btnAutomationProperties.Width = 0;
            isHidingProperties = false;
        }

        /// <summary>
        /// Restores column 2 to the saved preferred width with the resource minimum, shows the
        /// splitter and sets the automation element to the same width; the grid columns are not
        /// refitted here.
        /// </summary>
        private void ShowProperties()
        {
            main_grid.ColumnDefinitions[2].Width = new GridLength(Settings.Default.PropertiesPanelWidth);
            main_grid.ColumnDefinitions[2].MinWidth = (double)Application.Current.FindResource("PropertiesPanelColumnMinWidth");
            PropertiesSplitter.Visibility = Visibility.Visible;
            btnAutomationProperties.Width = Settings.Default.PropertiesPanelWidth;
        }
    }
}
