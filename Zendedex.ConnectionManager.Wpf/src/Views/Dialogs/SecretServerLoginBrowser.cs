using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Wpf.Interactions;
using Zendedex.ConnectionManager.Wpf.UserControls;

namespace Zendedex.ConnectionManager.Wpf.Views.Dialogs
{
    /// <summary>
    /// The web login the secret-server sign-in dialogs (connect, add, edit) share: the view model's reload request
    /// loads its login page in the dialog's browser, and the token the page gives is handed back to the view model.
    /// </summary>
    internal static class SecretServerLoginBrowser
    {
        /// <summary>
        /// Joins the browser to the dialog's view model; the view keeps the returned interaction.
        /// </summary>
        public static object Join<TRequest>(DialogViewBase view, LoginBrowserControl browser)
        {
            browser.OnTokenReceived += (sender, token) => view.Dispatcher.Invoke(() => (view.DataContext as ConnectSecretServerDialogViewModel<TRequest>)?.SetTokenCommand.Execute(token));
            return new ModelToDialogInteraction<DialogViewBase, ConnectSecretServerDialogViewModel<TRequest>, UpdateCommandsRequest>(view, model => model.ReloadWebInteraction, request =>
            {
                var model = (ConnectSecretServerDialogViewModel<TRequest>)view.DataContext;
                browser.SSUrl = model.SSUrl;
                browser.RedirectURLSuffixes = model.URLSuffixes;
                browser.SetBypassCert(model.BypassCert);
                browser.SetBrowserUrl(model.LoginUrl);
            });
        }
    }
}
