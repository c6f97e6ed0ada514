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
    [MvxWindowPresentation(Identifier = nameof(CreateSecretServerDialogView), Modal = true)]
    public partial class CreateSecretServerDialogView : DialogViewBase
    {
        private readonly object reloadWebInteraction;

        public CreateSecretServerDialogView()
        {
            InitializeComponent();
            reloadWebInteraction = SecretServerLoginBrowser.Join<DummyRequest>(this, loginBrowser);
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateSecretServerDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
