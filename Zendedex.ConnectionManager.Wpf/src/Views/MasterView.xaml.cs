/*
 * Code-behind for the navigation pane shown in the main window's Master grid. It links two
 * view-model interactions to view actions: one clears the navigation radio buttons, the other
 * selects a repository in the collapsed list by id. The pane switches between expanded and
 * collapsed layouts by resizing columns of the grid two levels up. Collapse stores the column
 * widths that Expand later restores, so Expand depends on an earlier Collapse. The collapsed state
 * is saved in user settings and reapplied on load, and locked mode forces a collapse until the
 * view model leaves that mode.
 */
using System.Reflection;
using System.Security.Claims;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Wpf.Attributes;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.Properties;

namespace Zendedex.ConnectionManager.Wpf.Views
{
    [GridPresentation(Grid = "Master", ShowInMainWindow = true)]
    public partial class MasterView : MvxWpfView
    {
        private readonly ModelToViewInteraction<MasterView, MasterViewModel, ResetNavigationCheckedButtonsRequest> resetNavigationCheckedButtonsInteraction;
        private readonly ModelToViewInteraction<MasterView, MasterViewModel, SelectRepositoryItemRequest> selectRepositoryItemInteraction;
        /// <summary>
        /// Assigned on every construction; it stays null if the private field is not found, and
        /// then the alignment correction does nothing.
        /// </summary>
        private static FieldInfo _menuDropAlignmentField;

        public MasterView()
        {
            InitializeComponent();
          
            resetNavigationCheckedButtonsInteraction = new ModelToViewInteraction<MasterView, MasterViewModel, ResetNavigationCheckedButtonsRequest>(this, model => model.ResetNavigationCheckedButtonsInteraction, UncheckNavigationRadioButtons);
            selectRepositoryItemInteraction = new ModelToViewInteraction<MasterView, MasterViewModel, SelectRepositoryItemRequest>(this, model => model.SelectRepositoryItemInteraction, SelectRepositoryItemAction);

            _menuDropAlignmentField = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);

            // Applied now and again whenever any SystemParameters property raises a change, since
            // the handler does not filter by property name.
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        }

        private static void SystemParameters_StaticPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            EnsureStandardPopupAlignment();
        }

        /// <summary>
        /// When the system reports right-aligned drop-down menus, this writes false into the
        /// private backing field through reflection. Later reads of MenuDropAlignment then return
        /// false, and popups open with standard left alignment.
        /// </summary>
        private static void EnsureStandardPopupAlignment()
        {
            if (SystemParameters.MenuDropAlignment)
            {
                if (_menuDropAlignmentField != null)
                    _menuDropAlignmentField.SetValue(null, false);
            }
        }

        private void UncheckNavigationRadioButtons(ResetNavigationCheckedButtonsRequest request)
        {
            rbActiveSessions.IsChecked = false;
            rbConnections.IsChecked = false;
            rbSharedSecrets.IsChecked = false;
            rbFavorites.IsChecked = false;
            rbRecent.IsChecked = false;
        }

        private void SelectRepositoryItemAction(SelectRepositoryItemRequest request)
        {
            // Every item is checked rather than stopping at the first match. If several
            // repositories share the id, the last one ends up selected; with no match, the
            // selection is left unchanged.
            foreach (var item in repositories_collapsed.Items)
            {
                if ((item as RepositoryViewModel).Id == request.RepositoryId)
                {
                    repositories_collapsed.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// While the pointer is over the button, the popup stays open, so a click on the button is
        /// not treated as an outside click that closes it. After the pointer leaves, outside clicks
        /// close the popup again.
        /// </summary>
        private void BtnConfig_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            configMenuPopup.StaysOpen = true;
        }

        private void BtnConfig_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            configMenuPopup.StaysOpen = false;
        }

        private void BtnConfigCollapled_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            configMenuPopupCollapsed.StaysOpen = true;
        }

        private void BtnConfigCollapled_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            configMenuPopupCollapsed.StaysOpen = false;
        }

        /// <summary>
        /// A double-click on a navigation radio button unlocks the repository. This happens only
        /// when the Repositories panel's first child is a RepositoriesView whose view model allows
        /// the unlock command.
        /// </summary>
        private void RadioButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (Repositories.Children.Count > 0)
            {
                if (Repositories.Children[0] is RepositoriesView repoView)
                {
                    if (repoView.DataContext is RepositoriesViewModel repoViewModel)
                    {
                        if (repoViewModel.UnlockRepositoryCommand.CanExecute())
                        {
                            repoViewModel.UnlockRepositoryCommand.Execute();
                        }
                    }
                }
            }
        }
        double prevNavigationWidth;
        GridLength prevNavigationGridLength;
        /// <summary>
        /// Column widths captured by Collapse and put back by Expand.
        /// </summary>
        GridLength prevDetailGridLength;

        private void CollapseButton_Click(object sender, RoutedEventArgs e)
        {
            // The setting is saved before the layout changes, so Master_Loaded can reapply the
            // state on the next load.
            Settings.Default.IsNavigationCollapsed = true;
            Settings.Default.Save();
            Collapse();
        }

        private void CollapseButtonCollapsed_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.IsNavigationCollapsed = false;
            Settings.Default.Save();
            Expand();
        }

        private void Master_Loaded(object sender, RoutedEventArgs e)
        {
            // The layout work is skipped while the view has no size yet.
            if (ActualWidth > 0 && ActualHeight > 0)
            {
                CollapseButton.IsChecked = Settings.Default.IsNavigationCollapsed;
                CollapseButtonCollapsed.IsChecked = !Settings.Default.IsNavigationCollapsed;

                if (Settings.Default.IsNavigationCollapsed)
                {
                    Collapse();
                }

                // Locked mode collapses the pane whatever the saved setting says, and starts
                // listening for the mode to end.
                if ((DataContext as MasterViewModel).IsAppInLockedMode)
                {
                    (DataContext as MasterViewModel).PropertyChanged += MasterView_PropertyChanged;
                    Collapse();
                }
            }
        }

        private void MasterView_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsAppInLockedMode")
            {
                if (!(DataContext as MasterViewModel).IsAppInLockedMode)
                {
                    // The handler removes itself after the first unlock, so a later return to
                    // locked mode is not handled through it.
                    Expand();
                    (DataContext as MasterViewModel).PropertyChanged -= MasterView_PropertyChanged;
                }
            }
        }

        private void Collapse()
        {
            // This assumes the view sits in a Grid inside an outer layout grid whose child 1 is
            // the splitter and whose columns 0 and 2 hold the navigation and detail parts.
            var outerGrid = (Parent as Grid).Parent as Grid;
            (outerGrid.Children[1] as GridSplitter).IsEnabled = false;
            prevNavigationGridLength = outerGrid.ColumnDefinitions[0].Width;
            prevDetailGridLength = outerGrid.ColumnDefinitions[2].Width;
            // Auto width with a minimum of 49 lets column 0 shrink to the collapsed content, and
            // the disabled splitter cannot be dragged in the meantime.
            outerGrid.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
            outerGrid.ColumnDefinitions[0].MinWidth = 49;


            prevNavigationWidth = ExpandedGrid.ActualWidth;
            ExpandedGrid.Visibility = Visibility.Collapsed;
            CollapsedGrid.Visibility = Visibility.Visible;
        }

        private void Expand()
        {
            var outerGrid = (Parent as Grid).Parent as Grid;
            (outerGrid.Children[1] as GridSplitter).IsEnabled = true;
            outerGrid.ColumnDefinitions[0].Width = prevNavigationGridLength;
            outerGrid.ColumnDefinitions[2].Width = prevDetailGridLength;
            // The saved widths are restored, and the minimum rises to 230 so the expanded pane
            // cannot be dragged narrower than that.
            outerGrid.ColumnDefinitions[0].MinWidth = 230;
            ExpandedGrid.Visibility = Visibility.Visible;
            CollapsedGrid.Visibility = Visibility.Collapsed;
        }
    }
}
