using System.Windows;
using System.Windows.Forms;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Chooses how the connections are kept (at first run or from the menu) and the data folder.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(SelectApplicationModeDialogView), Modal = true)]
    public partial class SelectApplicationModeDialogView : DialogViewBase
    {
        public SelectApplicationModeDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The browser opens at the folder in the box; only OK with a non-blank path changes it.
        /// </summary>
        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = tb_DataFolder.Text })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    tb_DataFolder.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
