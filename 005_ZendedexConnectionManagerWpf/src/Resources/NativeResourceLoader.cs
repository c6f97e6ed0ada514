using System;
using System.IO;
using MvvmCross.Plugin.ResourceLoader;

namespace Zendedex.ConnectionManager.Wpf.Resources
{
    public class NativeResourceLoader : MvxResourceLoader
    {
        public NativeResourceLoader()
        {

        }

        public override void GetResourceStream(string resourcePath, Action<Stream> streamAction)
        {
            // Takes an absolute pack URI; a path not found in the application's resources gives a
            // null result and fails before streamAction runs.
            streamAction(System.Windows.Application.GetResourceStream(new Uri(resourcePath)).Stream);
        }
    }
}
