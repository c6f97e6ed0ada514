// Stand-in for CefSharp.Wpf.ChromiumWebBrowser, the Chromium embedded browser control, which no registry serves for
// this build. A plain stand-in: there is no browser engine, so the browser never initializes and every page load
// ends in a load error naming the page, which the program reports as a page that failed to load.
using System;
using System.Windows;
using System.Windows.Controls;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
                new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).OnAddressChanged((string)e.NewValue)));

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;

        public event EventHandler<LoadErrorEventArgs> LoadError;

        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public string Address
        {
            get => (string)GetValue(AddressProperty);
            set => SetValue(AddressProperty, value);
        }

        /// <summary>
        /// No engine: never initialized.
        /// </summary>
        public bool IsBrowserInitialized => false;

        public IRequestHandler RequestHandler { get; set; }

        public void Load(string url)
        {
            Address = url;
        }

        public IBrowser GetBrowser()
        {
            return null;
        }

        public void Dispose()
        {
            RequestHandler = null;
        }

        private void OnAddressChanged(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                LoadError?.Invoke(this, new LoadErrorEventArgs(CefErrorCode.Failed, "No embedded browser in this build.", url));
            }
        }
    }
}
