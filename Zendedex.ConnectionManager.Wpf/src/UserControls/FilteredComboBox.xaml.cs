/*
 * A combo-like control: typing in a text box filters a two-level list of categories and their
 * child values shown in a popup, and picking an entry writes its name into SelectedItem. Items
 * holds the source categories. MakeFiltering rebuilds FilteredItems as a flat list of wrappers,
 * each parent followed by its children. The key and click handlers open and close the popup, move
 * focus into the list and call SetSelectedItem. isItemSelected makes reopening after a mouse pick
 * show the full list, since the text box then holds the picked name rather than a filter.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for FilteredComboBox.xaml
    /// </summary>
    public partial class FilteredComboBox : UserControl
    {
        /// <summary>
        /// Set after a mouse pick and cleared by any typed key other than Down; it is passed as
        /// ignoreInput when the popup button opens the list.
        /// </summary>
        private bool isItemSelected;

        public FilteredComboBox()
        {
            InitializeComponent();
            // Bindings inside mainGrid resolve against the control itself, which leaves the
            // control's own DataContext free for outside bindings.
            mainGrid.DataContext = this;
            FilteredItems = new ObservableCollection<CategorizedValueViewModelEx>();
        }

        #region Properties

        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items",
            typeof(ObservableCollection<CategorizedValueViewModel>), typeof(FilteredComboBox),
            new FrameworkPropertyMetadata(new ObservableCollection<CategorizedValueViewModel>(),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// Holds only the chosen name as a string, not the item object.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem",
        typeof(string), typeof(FilteredComboBox),
        new FrameworkPropertyMetadata(string.Empty,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ObservableCollection<CategorizedValueViewModelEx> FilteredItems { get; set; }

        public ObservableCollection<CategorizedValueViewModel> Items
        {
            get => (ObservableCollection<CategorizedValueViewModel>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }

        public string SelectedItem
        {
            get => (string)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }
        #endregion

        private void EditableTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            FilteredList.Visibility = Visibility.Visible;
            NoResultTextBox.Visibility = Visibility.Collapsed;

            // Down with the popup closed opens and fills it; Down with the popup open moves focus
            // into the list; any other key refilters on the current text.
            if ((FilteredPopup.IsOpen == false)
                && (e.Key == Key.Down))
            {
                MakeFiltering();
            }
            else if(e.Key == Key.Down)
            {
                Keyboard.Focus(FilteredList);
                // The container is null if the list has not generated its items yet, and then
                // focus stays on the list itself.
                var first = (ListViewItem)FilteredList.ItemContainerGenerator.ContainerFromIndex(0);
                if (first != null)
                {
                    Keyboard.Focus(first);
                    var key = Keyboard.FocusedElement as UIElement;
                    key?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                FilteredPopup.IsOpen = true;
            }
            else 
            {
                isItemSelected = false;
                MakeFiltering();
            }
        }

        private void MakeFiltering(bool ignoreInput = false)
        {
            FilteredPopup.IsOpen = true;
            OpenPopupButton.IsChecked = true;

            var filterText = EditableTextBox.Text;

            // ItemsSource is detached while refilling and reattached only once the result is
            // known.
            FilteredItems.Clear();
            FilteredList.ItemsSource = null;

            Items.ToList().ForEach(i =>
            {
                // Blank text or ignoreInput adds nothing in this pass, which leads to the full
                // list further down.
                if (!string.IsNullOrWhiteSpace(filterText)  && !ignoreInput)
                {
                    // Example: the filter "db" matches category "DB Servers", so that category and
                    // all of its children are added, with the children not flagged. If only child
                    // "db-01" of category "Hosts" matches, then Hosts is added with just db-01,
                    // flagged HasParentCategory.
                    if (IsMatch(i.Name, filterText))
                    {
                        FilteredItems.Add(new CategorizedValueViewModelEx(i));
                        foreach (var c in i.ChildValues)
                        {
                            FilteredItems.Add(new CategorizedValueViewModelEx(c));
                        }
                    }
                    else
                    {
                        var matches = i.ChildValues.Where(c => IsMatch(c.Name, filterText)).ToList();
                        if (matches.Count > 0)
                        {
                            FilteredItems.Add(new CategorizedValueViewModelEx(i));
                            foreach (var c in matches)
                            {
                                FilteredItems.Add(new CategorizedValueViewModelEx(c) { HasParentCategory = true });
                            }
                        }
                    }
                }
            });

            if (FilteredItems.Count > 0)
            {
                FilteredList.ItemsSource = FilteredItems;
            }
            else
            {
                // Non-blank text with no hits shows the no-result message instead of the list, and
                // ItemsSource stays null.
                if (!string.IsNullOrWhiteSpace(filterText) && !ignoreInput)
                {
                    FilteredList.Visibility = Visibility.Collapsed;
                    NoResultTextBox.Visibility = Visibility.Visible;
                    return;
                }

                // Blank text or ignoreInput: every category is listed with all its children, each
                // child flagged HasParentCategory.
                Items.ToList().ForEach(i =>
            {
                FilteredItems.Add(new CategorizedValueViewModelEx(i));
                foreach (var c in i.ChildValues)
                {
                    FilteredItems.Add(new CategorizedValueViewModelEx(c) { HasParentCategory = true });
                }
            });
                FilteredList.ItemsSource = FilteredItems;
            }
        }

        private  bool IsMatch(string s, string s2)
        {
            // Case-insensitive substring test done by lower-casing both strings.
            return s.ToLowerInvariant().Contains(s2.ToLowerInvariant());
        }

        private void OpenPopupButton_Click(object sender, RoutedEventArgs e)
        {
            FilteredList.Visibility = Visibility.Visible;
            NoResultTextBox.Visibility = Visibility.Collapsed;
            // IsChecked already reflects the new toggle state when Click fires.
            if (OpenPopupButton.IsChecked.Value)
            {
                MakeFiltering(isItemSelected);
            }
            else
            {
                FilteredPopup.IsOpen = false;
            }
        }

        private void FilteredList_KeyUp(object sender, KeyEventArgs e)
        {
            // Return commits the selected row, Escape closes the popup and unchecks the button,
            // and Backspace hands focus back to the text box for editing.
            if(e.Key == Key.Return)
            {
                SetSelectedItem();
            }

            if (e.Key == Key.Escape)
            {
                FilteredPopup.IsOpen = false;
                OpenPopupButton.IsChecked = false;
            }

            if (e.Key == Key.Back)
            {
                EditableTextBox.Focus();
            }
        }

        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Acts only on a row that is already selected; since this preview event fires before
            // the list changes its selection, the first click on a new row just selects it.
            if (sender is ListViewItem s && s.IsSelected)
            {
                SetSelectedItem();
                isItemSelected = true;
            }
        }

        private void SetSelectedItem()
        {
            // Nothing happens when no row is selected. The wrappers derive from
            // CategorizedValueViewModel, so category rows can be committed as well as child rows.
            if (!(FilteredList.SelectedValue is CategorizedValueViewModel selected))
                return;

            SelectedItem = selected.Name;
            FilteredPopup.IsOpen = false;
            EditableTextBox.Text = SelectedItem;
            OpenPopupButton.IsChecked = false;
        }

        private void OpenPopupButton_Click(object sender, MouseButtonEventArgs e)
        {
        }
    }

    /// <summary>
    /// Wrapper that copies the name, category flag and ChildValues reference of a
    /// CategorizedValueViewModel and adds HasParentCategory, which MakeFiltering sets on child rows
    /// except those listed under a category whose own name matched.
    /// </summary>
    public  class CategorizedValueViewModelEx : CategorizedValueViewModel
    {
        public CategorizedValueViewModelEx(CategorizedValueViewModel cat)
        {
            ChildValues = cat.ChildValues;
            IsCategory = cat.IsCategory;
            Name = cat.Name;
        }

        public bool HasParentCategory { get; set; }
    }
}
