// Stand-in for MvvmCross 6.4 ResourceLoader plugin (not served by any registry): reading text resources.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using MvvmCross.Base;

namespace MvvmCross.Plugin.ResourceLoader
{
    public abstract class MvxResourceLoader : IMvxResourceLoader
    {
        // True when GetResourceStream gives a stream; false when it gives none or fails.
        public virtual bool ResourceExists(string resourcePath)
        {
            var found = false;
            try
            {
                GetResourceStream(resourcePath, stream => found = stream != null);
            }
            catch (Exception)
            {
                return false;
            }

            return found;
        }

        public virtual string GetTextResource(string resourcePath)
        {
            string text = null;
            GetResourceStream(resourcePath, stream =>
            {
                if (stream == null)
                    return;
                using (var textReader = new StreamReader(stream))
                {
                    text = textReader.ReadToEnd();
                }
            });
            return text;
        }

        public abstract void GetResourceStream(string resourcePath, Action<Stream> streamAction);
    }

    /// <summary>
    /// Reads the embedded resources of the assembly named: "Folder/File.json" is the manifest resource
    /// "{assembly}.Folder.File.json" (or any resource name ending in ".Folder.File.json"). A missing resource
    /// gives the action a null stream.
    /// </summary>
    public class MvxEmbeddedResourceLoader : MvxResourceLoader
    {
        private readonly Assembly _assembly;

        public MvxEmbeddedResourceLoader(string assemblyName)
            : this(Assembly.Load(assemblyName))
        {
        }

        public MvxEmbeddedResourceLoader(Assembly assembly)
        {
            _assembly = assembly ?? throw new ArgumentNullException(nameof(assembly));
        }

        public override void GetResourceStream(string resourcePath, Action<Stream> streamAction)
        {
            var dotted = resourcePath.Replace('/', '.').Replace('\\', '.').TrimStart('.');
            var names = _assembly.GetManifestResourceNames();
            var name = names.FirstOrDefault(n => n == resourcePath)
                       ?? names.FirstOrDefault(n => n == _assembly.GetName().Name + "." + dotted)
                       ?? names.FirstOrDefault(n => n.EndsWith("." + dotted, StringComparison.OrdinalIgnoreCase) || n.Equals(dotted, StringComparison.OrdinalIgnoreCase));

            if (name == null)
            {
                streamAction(null);
                return;
            }

            using (var stream = _assembly.GetManifestResourceStream(name))
            {
                streamAction(stream);
            }
        }
    }
}
