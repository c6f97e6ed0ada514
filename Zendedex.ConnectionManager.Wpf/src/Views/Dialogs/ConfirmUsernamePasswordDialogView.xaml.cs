using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Asks for the SSH user name and, when the login needs one, the password; the box hands its
    /// secure text to the view model.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(ConfirmUsernamePasswordDialogView), Modal = true)]
    public partial class ConfirmUsernamePasswordDialogView : DialogViewBase
    {
        public ConfirmUsernamePasswordDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ConfirmUsernamePasswordDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
