/*
 * Code-behind for a modal export dialog whose browse button opens a save-file prompt limited to
 * JSON and copies the chosen path into the path text box.
 */
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows;
using Microsoft.Win32;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ExportEntityDialogView.xaml
    /// </summary>
    [MvxWindowPresentation(Identifier = "ExportEntityDialogView", Modal = true)]
    public partial class ExportEntityDialogView : DialogViewBase
    {
        public ExportEntityDialogView()
        {
            InitializeComponent();
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog lets the user name a file that does not exist yet; the filter offers
            // only the .json pattern.
            var openFileDialog = new SaveFileDialog { Filter = "JSON file (*.json)|*.json" };
            var result = openFileDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                string fileName = openFileDialog.FileName;
                this.tbSelectedPath.Text = fileName;
            }
        }
    }
}
