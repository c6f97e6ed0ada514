using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Asks for the double lock password of a secret; the box hands its secure text to the view
    /// model.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(SecretDoubleLockAccessDialogView), Modal = true)]
    public partial class SecretDoubleLockAccessDialogView : DialogViewBase
    {
        public SecretDoubleLockAccessDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as SecretDoubleLockAccessDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
