using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Creates the local storage (or sets its new password): the password boxes hand their secure
    /// text to the view model's commands, which enable Create once both are filled.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(CreateStorageDialogView), Modal = true)]
    public partial class CreateStorageDialogView : DialogViewBase
    {
        public CreateStorageDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateStorageDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateStorageDialogViewModel)?.SetConfirmPasswordCommand.Execute(ConfirmPasswordBox.SecurePassword);
        }
    }
}
