// Stand-in for CefSharp's browser contracts (CefSharp.Core), which no registry serves for this build.
// Only the members the program calls.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    /// <summary>
    /// This stub defines only four of CefSharp's error codes, with the same numbers CefSharp gives
    /// them.
    /// </summary>
    public enum CefErrorCode
    {
        None = 0,
        Failed = -2,
        Aborted = -3,
        NameNotResolved = -105
    }

    [Flags]
    public enum CertStatus
    {
        None = 0
    }

    public interface IWebBrowser : IDisposable
    {
        string Address { get; }

        bool IsBrowserInitialized { get; }

        void Load(string url);

        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        bool IsDisposed { get; }

        IFrame FocusedFrame { get; }

        void Reload(bool ignoreCache = false);
    }

    public interface IFrame
    {
        string Url { get; }

        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public interface IRequest
    {
        string Method { get; }

        string Url { get; }

        string ReferrerUrl { get; }
    }

    public interface IResponse
    {
        int StatusCode { get; }

        string StatusText { get; }
    }

    public interface ISslInfo
    {
        CertStatus CertStatus { get; }
    }

    public interface IRequestCallback : IDisposable
    {
        bool IsDisposed { get; }

        void Continue(bool allow);
    }

    public interface ICookieManager
    {
        bool DeleteCookies(string url = null, string name = null);
    }

    public interface IRequestHandler
    {
    }

    public interface IResourceRequestHandler
    {
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public object Result { get; set; }

        public string Message { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(IBrowser browser, bool isLoading)
        {
            Browser = browser;
            IsLoading = isLoading;
        }

        public IBrowser Browser { get; }

        public bool IsLoading { get; }
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(IFrame frame, int httpStatusCode)
        {
            Frame = frame;
            HttpStatusCode = httpStatusCode;
        }

        public IFrame Frame { get; }

        public int HttpStatusCode { get; }
    }

    public class LoadErrorEventArgs : EventArgs
    {
        public LoadErrorEventArgs(CefErrorCode errorCode, string errorText, string failedUrl)
        {
            ErrorCode = errorCode;
            ErrorText = errorText;
            FailedUrl = failedUrl;
        }

        public CefErrorCode ErrorCode { get; }

        public string ErrorText { get; }

        public string FailedUrl { get; }
    }

    /// <summary>
    /// The extension methods the program calls on a browser and a frame.
    /// </summary>
    public static class WebBrowserExtensions
    {
        /// <summary>
        /// A missing browser gives a null frame in this stub, where CefSharp throws.
        /// </summary>
        public static IFrame GetFocusedFrame(this IWebBrowser browser)
        {
            return browser.GetBrowser()?.FocusedFrame;
        }

        /// <summary>
        /// There is no engine, so no cookie store: null.
        /// </summary>
        public static ICookieManager GetCookieManager(this IWebBrowser browser)
        {
            return null;
        }

        /// <summary>
        /// This stub ignores the timeout; in CefSharp it ends an evaluation that runs too long.
        /// </summary>
        public static Task<JavascriptResponse> EvaluateScriptAsync(this IFrame frame, string script, TimeSpan? timeout = null)
        {
            return frame.EvaluateScriptAsync(script);
        }
    }
}
