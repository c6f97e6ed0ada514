using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Changes the fields several items share; the password box hands its secure text to the view
    /// model.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(BulkEditRdpSecretsDialogView), Modal = true)]
    public partial class BulkEditRdpSecretsDialogView : DialogViewBase
    {
        public BulkEditRdpSecretsDialogView()
        {
            InitializeComponent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as BulkEditRdpSecretsDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
