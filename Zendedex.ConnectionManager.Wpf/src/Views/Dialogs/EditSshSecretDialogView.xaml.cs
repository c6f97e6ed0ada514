/*
 * Code-behind for a modal dialog that edits SSH credentials: a password, a key passphrase and a
 * private key file path. The constructor binds view properties to the view model. The two commands
 * flow one way into the view. The two SecureString values flow in through setters that write the
 * password boxes. Changes in the boxes go back out by executing the commands with each box's
 * SecurePassword, and the browse button fills the key file path text box.
 */
using System.Security;
using System.Windows;
using Microsoft.Win32;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EditSshSecretDialogView.xaml
    /// </summary>
    [MvxWindowPresentation(Identifier = "EditRdpSecretDialogView", Modal = true)]
    public partial class EditSshSecretDialogView : DialogViewBase
    {
        public EditSshSecretDialogView()
        {
            InitializeComponent();
            // The bindings are created after InitializeComponent so that PasswordBox and
            // PassphraseBox exist before any bound value is pushed into the setters.
            var set = this.CreateBindingSet<EditSshSecretDialogView, EditSshSecretDialogViewModel>();
            set.Bind(this).For(v => v.SetPasswordCommand).To(vm => vm.SetPasswordCommand).OneWay();
            set.Bind(this).For(v => v.SetPassphraseCommand).To(vm => vm.SetPassphraseCommand).OneWay();
            set.Bind(this).For(v => v.SecurePassword).To(vm => vm.SecurePassword).TwoWay();
            set.Bind(this).For(v => v.SecurePassphrase).To(vm => vm.SecurePassphrase).TwoWay();
            set.Apply();
        }

        public IMvxCommand SetPasswordCommand { get; set; }

        public SecureString SecurePassword
        {
            // Returning null keeps the secret out of this view property; the value reaches the
            // view model only through SetPasswordCommand.
            get => null;
            set
            {
                // A null from the view model leaves the box as it is rather than clearing it.
                if (value != null)
                {
                    // NetworkCredential unwraps the SecureString into a plain string, because
                    // PasswordBox.Password accepts only a string.
                    PasswordBox.Password = new System.Net.NetworkCredential(string.Empty, value).Password;
                }
            }
        }

        public IMvxCommand SetPassphraseCommand { get; set; }

        public SecureString SecurePassphrase
        {
            get => null;
            set
            {
                if (value != null)
                {
                    PassphraseBox.Password = new System.Net.NetworkCredential(string.Empty, value).Password;
                }
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Sends the box's current contents as a SecureString; SetPasswordCommand must already
            // be bound, or this throws a NullReferenceException.
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void Btn_Browse_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog {Filter = "All files (*.*)|*.*"};
            bool? result = openFileDialog.ShowDialog();
            if (result.HasValue && result.Value)
            {
                string fileName = openFileDialog.FileName;
                // Only a confirmed selection updates the path box, so cancelling keeps the
                // previous text.
                this.tb_PrivateKeyFile.Text = fileName;
            }
        }

        private void PassphraseBox_PaassphraseChanged(object sender, RoutedEventArgs e)
        {
            // Same flow as the password box: the passphrase travels to the view model as a
            // SecureString.
            SetPassphraseCommand.Execute(PassphraseBox.SecurePassword);
        }

        private void TbPort_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }
    }
}
