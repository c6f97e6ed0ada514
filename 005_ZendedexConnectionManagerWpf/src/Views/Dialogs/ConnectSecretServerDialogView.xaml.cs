using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Wpf.Interactions;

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
        private readonly ModelToDialogInteraction<ConnectSecretServerDialogView, ConnectSecretServerDialogViewModel, UpdateCommandsRequest> reloadWebInteraction;

        public ConnectSecretServerDialogView()
        {
            InitializeComponent();
            reloadWebInteraction = new ModelToDialogInteraction<ConnectSecretServerDialogView, ConnectSecretServerDialogViewModel, UpdateCommandsRequest>(this, model => model.ReloadWebInteraction, request =>
            {
                var model = (ConnectSecretServerDialogViewModel)DataContext;
                loginBrowser.SSUrl = model.SSUrl;
                loginBrowser.RedirectURLSuffixes = model.URLSuffixes;
                loginBrowser.SetBypassCert(model.BypassCert);
                loginBrowser.SetBrowserUrl(model.LoginUrl);
            });
            loginBrowser.OnTokenReceived += (sender, token) => Dispatcher.Invoke(() => (DataContext as ConnectSecretServerDialogViewModel)?.SetTokenCommand.Execute(token));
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
