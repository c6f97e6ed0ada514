/*
 * Code-behind for a window with a single button that closes it with a true DialogResult.
 */
using System.Windows;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    public partial class NoUpdateAvailableDialogView
    {
        public NoUpdateAvailableDialogView()
        {
            InitializeComponent();
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }
    }
}
