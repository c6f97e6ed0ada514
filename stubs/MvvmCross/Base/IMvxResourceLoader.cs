// Stand-in for MvvmCross 6.4 (not served by any registry): the resource loader contract.
using System;
using System.IO;

namespace MvvmCross.Base
{
    public interface IMvxResourceLoader
    {
        bool ResourceExists(string resourcePath);

        string GetTextResource(string resourcePath);

        void GetResourceStream(string resourcePath, Action<Stream> streamAction);
    }
}
