/*
 * Hosts an embedded Chromium browser that shows a login page and, after each finished load, runs
 * scripts in the focused frame to read an access token and raise it to listeners. SetBrowserUrl
 * must be called first: it clears cookies and records loginUri, which the loading-state handler,
 * ResetBrowser and Navigate all rely on. Browser events drive the flow: FrameLoadEnd and LoadError
 * report page status, while LoadingStateChanged decides whether to send the user back to the login
 * page, ignore the page or call GenerateTokenAsync. The shared generateTokenPressed flag keeps the
 * fallback re-login script from running again until a reset or a load error clears it.
 * SetBypassCert installs the nested handlers that decide certificate errors and log redirects and
 * responses.
 */
namespace Zendedex.ConnectionManager.Wpf.UserControls
{
    using CefSharp;
    using CefSharp.Handler;
    using CefSharp.Wpf;
    using MvvmCross;
    using MvvmCross.Logging;
    using MvvmCross.Plugin.Json;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Zendedex.ConnectionManager.Common.Models;
    using Zendedex.ConnectionManager.Core.Utils;

    /// <summary>
    /// Interaction logic for LoginBrowserControl.xaml
    /// </summary>
    public partial class LoginBrowserControl : UserControl, IDisposable
    {
        /// <summary>
        ///   Event notification for a token read from the login page.
        /// </summary>
        public event EventHandler<SecretServerToken> OnTokenReceived;

        /// <summary>
        ///   Event notification for a page that failed to load.
        /// </summary>
        public event EventHandler<string> OnLoadErrorOccured;

        /// <summary>
        ///  Event notification for login page successfully loaded.
        /// </summary>
        public event EventHandler<bool> OnLoadFinishedSuccess;

        /// <summary>
        ///     Logger.
        /// </summary>
        private readonly IMvxLog log;

        /// <summary>
        ///  Reference value indicating if token was generated.
        /// </summary>
        private volatile bool generateTokenPressed;

        /// <summary>
        ///     Secret Server login redirect URL suffixes
        /// </summary>
        public string[] RedirectURLSuffixes { private get; set; }

        /// <summary>
        /// Gets or Sets SS URL
        /// Secret server URL
        ///     Secret Server base URL
        /// </summary>
        public string SSUrl { private get; set; }

        /// <summary>
        /// Parsed login address recorded by SetBrowserUrl; it stays null until a non-empty URL is
        /// set, and ResetBrowser and Navigate dereference it without a check.
        /// </summary>
        private Uri loginUri;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginBrowserControl"/> class.
        /// </summary>
        public LoginBrowserControl()
        {
            // Browser is created by the XAML loaded here, so the handler wiring below must come
            // after this call.
            InitializeComponent();

            // The logger comes from the MvvmCross container, so the control can only be
            // constructed once a log provider has been registered there.
            var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
            log = logProvider.GetLogFor<LoginBrowserControl>();

            Browser.LoadingStateChanged += Browser_LoadingStateChanged;
            Browser.LoadError += Browser_LoadError;
            Browser.FrameLoadEnd += Browser_FrameLoadEnd;
            // Initialization can finish after the control is shown, so focus is handed to the
            // browser from this event rather than from the constructor.
            Browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;            
        }

        /// <summary>
        /// Browser_IsBrowserInitializedChanged Event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (Browser.IsBrowserInitialized)
            {
                // Focus is given only once the underlying browser exists, so the user can type
                // into the login form without clicking it first.
                bool result = Browser.Focus();
            }
        }

        /// <summary>
        /// Handles all the resources loaded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // A zero status code means no HTTP status was reported for this frame, so such loads
            // are skipped; every other code, 404 included, raises OnLoadFinishedSuccess with true,
            // once per finished frame.
            if (e.HttpStatusCode != 0)
            {
                //Lets notify all the bindings its now ok to enable login button.
                OnLoadFinishedSuccess?.Invoke(this, true);
            }
        }

        /// <summary>
        /// Error event handler when login page fails to load.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event information</param>
        void Browser_LoadError(object sender, LoadErrorEventArgs e)
        {
            // Aborted errors come from navigations that are cancelled or superseded, such as the
            // redirect issued by the loading-state handler, so they are not reported as failures.
            if (e.ErrorCode != CefErrorCode.Aborted)
            {
                OnLoadErrorOccured?.Invoke(this, e.FailedUrl);
                log.Error($"Browser load error:{e.FailedUrl}");
                // Clearing the flag after a real failure lets GenerateTokenAsync run its fallback
                // re-login script again on the next load of the login page.
                this.generateTokenPressed = false;
            }
        }

        /// <summary>
        ///     Determines if passed URI is the same as the login URI
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private bool IsLoginUri(Uri uri) => CheckSecretServerUrl.UriEqual(loginUri, uri);

        /// <summary>
        /// This method returns oauth bearar token from the controller mvc page 
        /// </summary>
        /// <param name="browser"></param>
        /// <returns></returns>
        private async Task<SecretServerToken> GenerateTokenAsync(IBrowser browser)
        {
            // First attempt: asks the page's OAuth helper to select OAuth; per the parsing below,
            // a non-blank string result is read as a JSON object of token fields.
            var selectAuthorizationScript = String.Format("window.OAuth.SelectAuthorizationMethod('OAuth')");

            // Every script here targets the focused frame of Browser, so whichever frame holds
            // focus when loading ends is the one queried.
            var selectionResponse = await Browser.GetFocusedFrame().EvaluateScriptAsync(selectAuthorizationScript);

            if (selectionResponse.Success)
            {
                // The result is cast with as, so a non-string result such as undefined or an
                // object becomes null and control falls through to the second attempt.
                if (!string.IsNullOrWhiteSpace(selectionResponse.Result as string))
                {
                    log.Debug("Legacy SS page with OAuth authorization tokens.");
                    // Example: {"accessToken":"a","refreshToken":"r"} yields AccessToken a and
                    // RefreshToken r; without refreshToken the refresh token is null, while a
                    // missing accessToken key or malformed JSON throws, and the caller's catch
                    // logs it.
                    var apiTokenDictionary = new MvxJsonConverter()
                            .DeserializeObject<Dictionary<string, string>>(selectionResponse.Result as string);

                    // Marking a token as obtained keeps the fallback script at the end of this
                    // method from running on later loads.
                    this.generateTokenPressed = true;

                    return new SecretServerToken()
                    {
                        AccessToken = apiTokenDictionary["accessToken"],
                        RefreshToken = apiTokenDictionary.ContainsKey("refreshToken") ? apiTokenDictionary["refreshToken"] : null
                    };
                }
            }

            //Load Legacy SS page with the Legacy auth tokens.
            var loadLegacyPageScript = String.Format("JSON.stringify(window.tempStore.getItem('Authorization'));");

            // Second attempt: JSON.stringify turns a null item into the string "null", which the
            // check below treats as no token; a script error such as a missing window.tempStore
            // makes Success false and skips this attempt.
            var apiToken = await Browser.GetFocusedFrame().EvaluateScriptAsync(loadLegacyPageScript);

            if (apiToken.Success)
            {
                if (!string.IsNullOrWhiteSpace(apiToken.Result as string) && (apiToken.Result as string) != "null")
                {
                    log.Debug("Legacy SS page with Legacy authorization tokens.");
                    this.generateTokenPressed = true;
                    // The access token is the stringified value as returned, so a stored string
                    // keeps the double quotes JSON.stringify wraps around it; no refresh token is
                    // set here.
                    return new SecretServerToken() { AccessToken = apiToken.Result as string };
                }
            }

            // Reached only when neither attempt produced a token; the flag limits the re-login
            // script to one run per reset, so repeated loads of the login page do not keep
            // triggering it.
            if (!this.generateTokenPressed)
            {
                //No auth tokens in Legacy/New OAuth method. 
                //This will occur when Legacy creds polling times out in SSID. SS won't automatically log you back in upon logging back into ID
                // this will visually log you back in.
                var jsForAuthMethodUpdate = String.Format("window.OAuth.SelectAuthorizationMethod('Legacy'); window.DisplayChallengesForSelectedAuthMethod('Login');");

                var legacyLoginReLoaded = await Browser.GetFocusedFrame().EvaluateScriptAsync(jsForAuthMethodUpdate);

                if (legacyLoginReLoaded.Success)
                {
                    // The flag is set even though no token was read, which stops the next load
                    // from running this script again; the method still returns null, so no token
                    // event fires.
                    this.generateTokenPressed = true;
                }
            }

            return null;
        }

#pragma warning disable VSTHRD100
        /// <summary>
        /// Browser load state change event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e) //NOSONAR
#pragma warning restore VSTHRD100
        {
            try
            {
                // Skips work when the event arrives for a browser that has already been disposed.
                if (!e.Browser.IsDisposed)
                {
                    // Acts only when loading has stopped, so each finished navigation is handled
                    // once.
                    if (!e.IsLoading)
                    {
                        var value = e.Browser.FocusedFrame.Url;

                        // new Uri throws UriFormatException for empty or relative addresses; the
                        // catch below logs it and the event ends.
                        var uri = new Uri(value);

                        // When CheckSecretServerUrl.IsSercretServerWebAppUrl reports true for the
                        // finished URL against SSUrl, the user is sent back to the login page
                        // through the UI dispatcher instead of a token being read.
                        if (Zendedex.ConnectionManager.Core.Utils.CheckSecretServerUrl.IsSercretServerWebAppUrl(e.Browser.FocusedFrame.Url, this.SSUrl))
                        {
                            //Not the login page.
                            log.Debug($"URL Mismatch, navigating: TargetBrowser: {uri.OriginalString} LoginPage: {loginUri.OriginalString}");

                            //Take the user back to the login page.
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)delegate { this.Browser.Load(loginUri.OriginalString); });
                        }
                        else
                        {
                            // Comparison goes through CheckSecretServerUrl.UriEqual against
                            // loginUri, so every page other than the recorded login address is
                            // ignored.
                            if (!IsLoginUri(uri))
                            {
                                //We're not on the login page, maybe the user hasn't logged in yet
                                log.Debug($"URL Mismatch, not sending token. {uri.OriginalString}");
                                return;
                            }

                            log.Debug($"Login page detected, generating token. {uri.OriginalString}");
                            // This handler is async void, so after this await CefSharp has already
                            // moved on; later exceptions surface only through the catch below.
                            var result = await GenerateTokenAsync(e.Browser);
                            if (result != null)
                            {
                                log.Debug($"Token exists, sending update notification. {uri.OriginalString}");
                                OnTokenReceived?.Invoke(sender: this, result);
                            }
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // Catching everything matters in an async void handler, where an unhandled
                // exception is rethrown on the synchronization context and can end the process.
                log.Error(e1.ToString());
            }
        }

#region ICOMP
        /// <summary>
        /// When user switches in any browser/application they need to switch back. This will refresh the login page. As a result login button will get called in all cases.
        /// </summary>
        public void ResetBrowser()
        {
            // The cookie manager and Load need an initialized browser, so calls made before
            // initialization do nothing.
            if (!Browser.IsBrowserInitialized)
            {
                return;
            }

            if (Browser?.GetCookieManager() == null)
            {
                return;
            }

            // Deleting cookies drops any session the page kept in them, so the reload below starts
            // from an empty cookie jar.
            Browser?.GetCookieManager()?.DeleteCookies();

            Browser?.Load(loginUri.OriginalString);
            Browser?.UpdateLayout();
            this.UpdateLayout();

            // Reset so the fallback re-login script in GenerateTokenAsync may run again.
            generateTokenPressed = false;
        }

        /// <summary>
        /// Reset browser by forcing it to go back to login page.
        /// </summary>
        private void Clear()
        {
            if (!Browser.IsBrowserInitialized)
            {
                return;
            }

            // Without an underlying browser there is nothing to reload, so the flag is also left
            // untouched in that case.
            if (Browser?.GetBrowser() == null)
            {
                return;
            }

            Browser?.GetCookieManager()?.DeleteCookies();

            // The address is blanked and the page reloaded ignoring the cache before SetBrowserUrl
            // assigns a new address.
            Browser.Address = "";
            Browser?.GetBrowser()?.Reload(ignoreCache: true);

            generateTokenPressed = false;
        }
#endregion ICOMP

        /// <summary>
        /// Sets the navigational url.
        /// </summary>
        /// <param name="url">Target url</param>
        public void SetBrowserUrl(string url)
        {
            //Reset browser
            Clear();
            // A null or empty url returns after clearing, leaving loginUri as it was; a non-empty
            // url that is not absolute makes new Uri throw to the caller.
            log.Debug($"Navigating to: {url}");

            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            loginUri = new Uri(url);
            // loginUri must be set before Address, because setting Address starts navigation and
            // the loading-state handler compares the finished page against loginUri.
            Browser.Address = url;
        }

        /// <summary>
        /// Sets the certificate bypass.
        /// </summary>
        /// <param name="bypassCert">TRUE=bypass, FALSE data integrity enforced</param>
        public void SetBypassCert(bool bypassCert)
        {
            // Each call replaces the browser's request handler with a new one, so the latest flag
            // governs every later certificate error.
            var requestHandler = new SsRequestHandler(bypassCert: bypassCert);
            Browser.RequestHandler = requestHandler;
        }

        /// <summary>
        /// User Control got focus handler. WPF bug. Fix to prevent user from not being able to type after browser loses its focus.
        /// This is especially used in the mobile flow.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void UserControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // Special case if the browser already has focus, just set the focus on the
            // UserControl (local focus)
            FocusManager.SetFocusedElement(this, Browser);
            // Setting logical focus alone does not move keyboard focus, so the browser is also
            // focused directly.
            Browser.Focus();
        }

        /// <summary>
        /// Navigates back to the login page.
        /// </summary>
        private void Navigate()
        {
            // Throws NullReferenceException when loginUri has not been set by SetBrowserUrl.
            this.Browser.Load(this.loginUri.OriginalString);
        }

        /// <summary>
        /// </summary>
        /// <see cref="System.IDisposable.Dispose" />
        public void Dispose()
        {
            // Handlers are detached before disposal so no further browser events reach this
            // control while the browser shuts down.
            this.Browser.LoadingStateChanged -= Browser_LoadingStateChanged;
            this.Browser.LoadError -= Browser_LoadError;
            this.Browser.FrameLoadEnd -= Browser_FrameLoadEnd;
            this.Browser.Dispose();
        }

        /// <summary>
        ///     Resource or URL request handler specific to secret server/idp.
        /// </summary>
        internal class SsResourceRequestHandler : ResourceRequestHandler
        {
            private readonly IMvxLog log;
            /// <summary>
            /// Initializes a new instance of the <see cref="SsResourceRequestHandler"/> class.
            /// </summary>
            public SsResourceRequestHandler()
            {
                var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
                // Logs under the LoginBrowserControl category so handler output appears alongside
                // the control's own logging.
                log = logProvider.GetLogFor<LoginBrowserControl>();
            }

            /// <summary>
            ///     Triggers at the start of resource redirect request.
            /// </summary>
            /// <param name="chromiumWebBrowser"></param>
            /// <param name="browser"></param>
            /// <param name="frame"></param>
            /// <param name="request"></param>
            /// <param name="response"></param>
            /// <param name="newUrl"></param>
            protected override void OnResourceRedirect(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, ref string newUrl)
            {
                // Only logs; newUrl is left unchanged, so the redirect proceeds as the server sent
                // it.
                log.Debug($"{request.Method} {request.Url} Referrer:{request.ReferrerUrl}");
                log.Debug($"Response Status Code:{response.StatusCode} Status Text:{response.StatusText}");
            }

            /// <summary>
            ///     Triggers at resource response handling time.
            /// </summary>
            /// <param name="chromiumWebBrowser"></param>
            /// <param name="browser"></param>
            /// <param name="frame"></param>
            /// <param name="request"></param>
            /// <param name="response"></param>
            /// <returns></returns>
            protected override bool OnResourceResponse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
            {
                log.Debug($"{request.Method} {request.Url} Referrer:{request.ReferrerUrl}");
                log.Debug($"Response Status Code:{response.StatusCode} Status Text:{response.StatusText}");

                // Returning false lets the request continue instead of being restarted.
                return false;
            }
        }

        /// <summary>
        ///     Request handler which override default SSL certificate error handling.
        /// </summary>
        internal class SsRequestHandler : RequestHandler
        {
            private readonly IMvxLog log;
            private readonly bool bypassCert;
            /// <summary>
            /// Initializes a new instance of the <see cref="SsRequestHandler"/> class.
            /// </summary>
            /// <param name="bypassCert"></param>
            public SsRequestHandler(bool bypassCert)
            {
                var logProvider = Mvx.IoCProvider.GetSingleton<IMvxLogProvider>();
                log = logProvider.GetLogFor<LoginBrowserControl>();

                this.bypassCert = bypassCert;
            }

            /// <summary>
            ///     Overriding default SSL certificate error handling.
            /// </summary>
            /// <param name="chromiumWebBrowser"></param>
            /// <param name="browser"></param>
            /// <param name="errorCode"></param>
            /// <param name="requestUrl"></param>
            /// <param name="sslInfo"></param>
            /// <param name="callback"></param>
            /// <returns></returns>
            protected override bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
            {
                log.Debug($"Certificate error. RequestUrl:{requestUrl} Cefcode:{errorCode} SslStatus:{sslInfo.CertStatus}");
                // The decision runs on a thread-pool task and the method returns true at once,
                // telling CEF the callback will be invoked later rather than cancelling the
                // request right away.
                var result = Task.Run(() =>
                {
                    if (!callback.IsDisposed)
                    {
                        // using disposes the callback after Continue, and the IsDisposed check
                        // avoids touching a callback CEF has already released.
                        using (callback)
                        {
                            // When bypassCert is true the request continues despite the
                            // certificate error; otherwise it is rejected and that load fails.
                            switch (bypassCert)
                            {
                                case true:
                                    callback.Continue(allow: true);
                                    break;
                                default:
                                    callback.Continue(allow: false);
                                    break;
                            }
                        }
                    }
                });

                return true;
            }

            /// <summary>
            ///     Gets or Sets a new instance of <see cref="GetResourceRequestHandler" />
            /// </summary>
            /// <param name="chromiumWebBrowser"></param>
            /// <param name="browser"></param>
            /// <param name="frame"></param>
            /// <param name="request"></param>
            /// <param name="isNavigation"></param>
            /// <param name="isDownload"></param>
            /// <param name="requestInitiator"></param>
            /// <param name="disableDefaultHandling"></param>
            /// <returns></returns>
            protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
            {
                log.Debug($"{request.Url} {requestInitiator}");
                // A fresh logging handler is returned for every request, navigation or not, so
                // redirects and responses of all resources are logged.
                return new SsResourceRequestHandler();
            }
        }
    }   
}
