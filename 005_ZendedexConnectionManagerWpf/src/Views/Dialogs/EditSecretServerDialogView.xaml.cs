using System.Windows;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Wpf.Interactions;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// The server's name and address, then signing in (the web login through the browser, whose
    /// token is handed back to the view model), then the secret templates to show.
    /// </summary>
    [MvxWindowPresentation(Identifier = nameof(EditSecretServerDialogView), Modal = true)]
    public partial class EditSecretServerDialogView : DialogViewBase
    {
        private readonly ModelToDialogInteraction<EditSecretServerDialogView, EditSecretServerDialogViewModel, UpdateCommandsRequest> reloadWebInteraction;

        public EditSecretServerDialogView()
        {
            InitializeComponent();
            reloadWebInteraction = new ModelToDialogInteraction<EditSecretServerDialogView, EditSecretServerDialogViewModel, UpdateCommandsRequest>(this, model => model.ReloadWebInteraction, request =>
            {
                var model = (EditSecretServerDialogViewModel)DataContext;
                loginBrowser.SSUrl = model.SSUrl;
                loginBrowser.RedirectURLSuffixes = model.URLSuffixes;
                loginBrowser.SetBypassCert(model.BypassCert);
                loginBrowser.SetBrowserUrl(model.LoginUrl);
            });
            loginBrowser.OnTokenReceived += (sender, token) => Dispatcher.Invoke(() => (DataContext as EditSecretServerDialogViewModel)?.SetTokenCommand.Execute(token));
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as EditSecretServerDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
