using System.Windows;
using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Changes the fields several SSH connections share; the password and passphrase boxes hand
    /// their secure text to the view model.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(BulkEditSshSecretsDialogView), Modal = true)]
    public partial class BulkEditSshSecretsDialogView : DialogViewBase
    {
        public BulkEditSshSecretsDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as BulkEditSshSecretsDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void PassphraseBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as BulkEditSshSecretsDialogViewModel)?.SetPassphraseCommand.Execute(PassphraseBox.SecurePassword);
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog { Filter = "All files (*.*)|*.*" };
            // A cancelled dialog leaves the current key path unchanged.
            if (openFileDialog.ShowDialog() == true)
            {
                tb_PrivateKeyFile.Text = openFileDialog.FileName;
            }
        }
    }
}
