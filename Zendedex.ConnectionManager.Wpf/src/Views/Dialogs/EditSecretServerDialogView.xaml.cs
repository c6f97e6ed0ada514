using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// The server's name and address, then signing in (the web login through the browser, whose
    /// token is handed back to the view model), then the secret templates to show.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(EditSecretServerDialogView), Modal = true)]
    public partial class EditSecretServerDialogView : DialogViewBase
    {
        private readonly object reloadWebInteraction;

        public EditSecretServerDialogView()
        {
            InitializeComponent();
            reloadWebInteraction = SecretServerLoginBrowser.Join<SecretServerDialogRequest>(this, loginBrowser);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as EditSecretServerDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
