/*
 * Code-behind for an update prompt window; the Yes button sets the dialog result to true and
 * closes, so ShowDialog returns true.
 */
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Zendedex.ConnectionManager.Common.Interfaces;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for UpdateAvailableDialogView.xaml
    /// </summary>
    public partial class UpdateAvailableDialogView : Window
    {
        public UpdateAvailableDialogView()
        {
            InitializeComponent();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog; WPF
            // throws if it was opened with Show. Closing the window any other way makes ShowDialog
            // return false.
            DialogResult = true;
            this.Close();
        }
    }
}
