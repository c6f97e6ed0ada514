/*
 * Code-behind for a modal dialog where the user picks a data folder. The Browse button opens a
 * folder browser that starts at the configured AppDataFolder from the app settings singleton. A
 * chosen path is written into the tb_DataFolder text box, and the rest of the dialog reads it from
 * there.
 */
using System.Windows;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows.Forms;
using Zendedex.ConnectionManager.Common.Interfaces;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    [MvvmCross.Platforms.Wpf.Presenters.Attributes.MvxWindowPresentation(Identifier = nameof(CreateStorageDialogView), Modal = true)]
    public partial class SelectUserDataLocationDialogView : DialogViewBase
    {
        public SelectUserDataLocationDialogView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The using block disposes the folder dialog. Cancelling, or confirming with a blank path,
        /// leaves the text box unchanged.
        /// </summary>
        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                var appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();
                dialog.SelectedPath = appSettings.AppDataFolder;
                DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    var correctedPath = dialog.SelectedPath;
                    if (!string.IsNullOrWhiteSpace(correctedPath))
                    {
                        tb_DataFolder.Text = correctedPath;
                    }
                }
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
        }
    }
}
