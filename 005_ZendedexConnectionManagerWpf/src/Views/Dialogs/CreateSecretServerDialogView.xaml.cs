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
    [MvxWindowPresentation(Identifier = nameof(CreateSecretServerDialogView), Modal = true)]
    public partial class CreateSecretServerDialogView : DialogViewBase
    {
        private readonly ModelToDialogInteraction<CreateSecretServerDialogView, CreateSecretServerDialogViewModel, UpdateCommandsRequest> reloadWebInteraction;

        public CreateSecretServerDialogView()
        {
            InitializeComponent();
            reloadWebInteraction = new ModelToDialogInteraction<CreateSecretServerDialogView, CreateSecretServerDialogViewModel, UpdateCommandsRequest>(this, model => model.ReloadWebInteraction, request =>
            {
                var model = (CreateSecretServerDialogViewModel)DataContext;
                loginBrowser.SSUrl = model.SSUrl;
                loginBrowser.RedirectURLSuffixes = model.URLSuffixes;
                loginBrowser.SetBypassCert(model.BypassCert);
                loginBrowser.SetBrowserUrl(model.LoginUrl);
            });
            loginBrowser.OnTokenReceived += (sender, token) => Dispatcher.Invoke(() => (DataContext as CreateSecretServerDialogViewModel)?.SetTokenCommand.Execute(token));
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            (DataContext as CreateSecretServerDialogViewModel)?.SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }
    }
}
