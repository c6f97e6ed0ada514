using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// An RDP connection's fields, credentials and session options; the password box hands its
    /// secure text to the view model.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(CreateRdpSecretDialogView), Modal = true)]
    public partial class CreateRdpSecretDialogView : DialogViewBase
    {
        public CreateRdpSecretDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateRdpSecretDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
