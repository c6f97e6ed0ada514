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
            // Takes a pack URI, absolute or relative to the application (the texts come as
            // "en/<file>.json"); a path not found in the application's resources fails before
            // streamAction runs.
            streamAction(System.Windows.Application.GetResourceStream(new Uri(resourcePath, UriKind.RelativeOrAbsolute)).Stream);
        }
    }
}
