/*
 * Provides a type-to-filter picker over a list of connection types. Typing in EditableTextBox
 * rebuilds FilteredItems from the names in Items and shows them in a popup list. A click or Return
 * on a row writes the matching entry back to CurrentConnectionType. Both dependency properties
 * bind two-way by default, so a selection flows straight back to the bound source. The list holds
 * only names, so each selection maps a name back to an entry by looking it up in Items, then sets
 * the label and the text box to that name.
 */
using MvvmCross.Base;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for SearchableComboBoxUserControl.xaml
    /// </summary>
    public partial class SearchableComboBox : UserControl
    {
        /// <summary>
        /// Names currently shown in the popup; it is created once in the constructor, so the
        /// handlers clear and refill the same collection in place.
        /// </summary>
        public ObservableCollection<string> FilteredItems { get; set; }

        public static readonly DependencyProperty ItemsProperty =
        DependencyProperty.Register("Items", typeof(List<SecretRepositoryEntityConnectionType>), typeof(SearchableComboBox),
           new FrameworkPropertyMetadata(new List<SecretRepositoryEntityConnectionType>(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public List<SecretRepositoryEntityConnectionType> Items
        {
            get { return (List<SecretRepositoryEntityConnectionType>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly DependencyProperty CurrentConnectionTypeProperty =
        DependencyProperty.Register("CurrentConnectionType", typeof(SecretRepositoryEntityConnectionType), typeof(SearchableComboBox),
           new FrameworkPropertyMetadata(new SecretRepositoryEntityConnectionType(), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SecretRepositoryEntityConnectionType CurrentConnectionType
        {
            get { return (SecretRepositoryEntityConnectionType)GetValue(CurrentConnectionTypeProperty); }
            set { SetValue(CurrentConnectionTypeProperty, value); }
        }

        public SearchableComboBox()
        {
            InitializeComponent();
            // Bindings inside mainGrid resolve against this control rather than the DataContext
            // inherited from the host, so the XAML can bind to Items, FilteredItems and
            // CurrentConnectionType directly.
            mainGrid.DataContext = this;
            this.FilteredItems = new ObservableCollection<string>();
        }

        /// <summary>
        /// Runs after each key release in the text box: arrow down moves into the list, Escape
        /// closes the popup, and any other key re-filters.
        /// </summary>
        private void EditableTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            FilteredList.Visibility = Visibility.Visible;
            NoResultTextBox.Visibility = Visibility.Hidden;

            if (e.Key == Key.Down)
            {
                Keyboard.Focus(FilteredList);

                // The container is null when the list is empty or its rows are not generated yet;
                // focus then stays on the list itself.
                var firstItem = FilteredList.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                if (firstItem != null)
                {
                    Keyboard.Focus(firstItem);
                    (Keyboard.FocusedElement as UIElement)?.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                FilteredPopup.IsOpen = true;
                return;
            }

            if (e.Key == Key.Escape)
            {
                FilteredPopup.IsOpen = false;
                return;
            }

            FilteredPopup.IsOpen = true;
            FilteredItems.Clear();
            // Detaching the source before the refill and reattaching it afterwards makes the list
            // take up the new contents as a fresh source.
            FilteredList.ItemsSource = null;
            // Case-insensitive substring match with asterisks stripped from the query, e.g. typing
            // "dat*a" becomes "data" and keeps a name such as "Database"; a blank query adds
            // nothing here because of the whitespace check.
            Items.ToList().ForEach(i =>
            {
                if (i.Name.ToLowerInvariant().Contains(EditableTextBox.Text.Replace("*", "").ToLowerInvariant()))
                {
                    if (!string.IsNullOrWhiteSpace(EditableTextBox.Text))
                        FilteredItems.Add(i.Name);
                    return;
                }
            });

            // Three outcomes: matches are shown; a non-blank query with no match hides the list
            // and shows the no-result text; a blank query lists every name.
            if (FilteredItems.Count > 0)
            {
                FilteredList.ItemsSource = FilteredItems;
            }
            else if (!string.IsNullOrWhiteSpace(EditableTextBox.Text))
            {
                FilteredList.Visibility = Visibility.Hidden;
                NoResultTextBox.Visibility = Visibility.Visible;
            }
            else
            {
                Items.ToList().ForEach(i => FilteredItems.Add(i.Name));
                FilteredList.ItemsSource = FilteredItems;
            }

            // Re-highlights the current selection if its name survived the filter; otherwise
            // SelectedItem becomes null.
            FilteredList.SelectedItem = FilteredItems.FirstOrDefault(i => i == CurrentConnectionType.Name);
        }

        /// <summary>
        /// Clears the query and opens the popup listing every name, with the current connection
        /// type highlighted.
        /// </summary>
        private void OpenPopupButton_Click(object sender, RoutedEventArgs e)
        {
            FilteredList.Visibility = Visibility.Visible;
            EditableTextBox.Text = string.Empty;
            NoResultTextBox.Visibility = Visibility.Hidden;

            if (string.IsNullOrWhiteSpace(EditableTextBox.Text))
            {
                FilteredItems.Clear();
                FilteredList.ItemsSource = null;
                Items.ToList().ForEach(i => FilteredItems.Add(i.Name));
                FilteredList.ItemsSource = FilteredItems;
            }

            FilteredList.SelectedItem = FilteredItems.FirstOrDefault(i => i == CurrentConnectionType.Name);

            FilteredPopup.IsOpen = true;
        }

        private void FilteredList_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && FilteredList.SelectedItem != null)
            {
                // Matches by name, so with duplicate names the first item wins; Return with no
                // selected row does nothing.
                CurrentConnectionType = Items.Where(i => i.Name == FilteredList.SelectedItem.ToString()).FirstOrDefault();
                FilteredPopup.IsOpen = false;
                btnSelected.Content = CurrentConnectionType.Name;
                EditableTextBox.Text = CurrentConnectionType.Name;
            }


            if (e.Key == Key.Escape)
            {
                FilteredPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Each row's DataContext is its name string, which is mapped back to the first entry in
        /// Items with that name; the popup then closes and the toggle button is unchecked.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;

            if (item != null)
            {
                FilteredList.SelectedItem = FilteredItems.FirstOrDefault(i => i == (string)item.DataContext);
                CurrentConnectionType = Items.Where(i => i.Name == (string)item.DataContext).FirstOrDefault();
                FilteredPopup.IsOpen = false;
                EditableTextBox.Text = CurrentConnectionType.Name;
                btnSelected.Content = CurrentConnectionType.Name;
                OpenPopupButton.IsChecked = false;
            }
        }
    }
}
