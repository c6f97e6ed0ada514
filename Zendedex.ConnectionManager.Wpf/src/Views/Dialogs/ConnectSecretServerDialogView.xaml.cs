using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// Signs in to a secret server. The password box hands its secure text to the view model; for
    /// the web login the view model asks the browser to load the login page, and the token the page
    /// gives is handed back to it.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(ConnectSecretServerDialogView), Modal = true)]
    public partial class ConnectSecretServerDialogView : DialogViewBase
    {
        private readonly object reloadWebInteraction;

        public ConnectSecretServerDialogView()
        {
            InitializeComponent();
            reloadWebInteraction = SecretServerLoginBrowser.Join<SecretServerDialogRequest>(this, loginBrowser);
            // Once the page has loaded, or failed to, the dialog is no longer waiting on it.
            loginBrowser.OnLoadFinishedSuccess += (sender, loaded) => Dispatcher.Invoke(() => (DataContext as ConnectSecretServerDialogViewModel)?.SetConnectingStatusCommand.Execute(false));
            loginBrowser.OnLoadErrorOccured += (sender, url) => Dispatcher.Invoke(() => (DataContext as ConnectSecretServerDialogViewModel)?.SetConnectingStatusCommand.Execute(false));
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as ConnectSecretServerDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
