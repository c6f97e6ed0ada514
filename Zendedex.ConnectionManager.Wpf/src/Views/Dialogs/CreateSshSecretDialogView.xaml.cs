using System.Windows;
using Microsoft.Win32;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// A new SSH connection; the password and passphrase boxes hand their secure text to the view
    /// model.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(CreateSshSecretDialogView), Modal = true)]
    public partial class CreateSshSecretDialogView : DialogViewBase
    {
        public CreateSshSecretDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateSshSecretDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void PassphraseBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateSshSecretDialogViewModel)?.SetPassphraseCommand.Execute(PassphraseBox.SecurePassword);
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
