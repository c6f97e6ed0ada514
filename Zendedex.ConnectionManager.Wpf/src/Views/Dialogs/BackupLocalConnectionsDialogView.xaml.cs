using System.Windows;
using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Where the local connections are exported before encrypted mode is left, or whether to go on
    /// without a backup.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(BackupLocalConnectionsDialogView), Modal = true)]
    public partial class BackupLocalConnectionsDialogView : DialogViewBase
    {
        public BackupLocalConnectionsDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog lets the user name a file that does not exist yet; a cancelled dialog
            // leaves the path in place.
            var saveFileDialog = new SaveFileDialog { Filter = "JSON file (*.json)|*.json", FileName = tbBackupFile.Text };
            if (saveFileDialog.ShowDialog() == true)
            {
                tbBackupFile.Text = saveFileDialog.FileName;
            }
        }
    }
}
