using System;
using System.Reflection;

namespace App.LocalStorage
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }

    class EmbeddedAssemblyLoader
    {
        private static readonly Assembly Assembly;

        static EmbeddedAssemblyLoader()
        {
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
            AppDomain.CurrentDomain.ResourceResolve += OnResourceResolve;

            var thisAssembly = Assembly.GetExecutingAssembly();
            var asmName = GetAssemblyNamePrefix(thisAssembly);

            Assembly = Assembly.Load(asmName);
        }

        internal static void Initialize()
        {
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var thisAssembly = Assembly.GetExecutingAssembly();
            var asmName = GetAssemblyNamePrefix(thisAssembly);

            if (!args.Name.StartsWith(asmName))
                return (null);

            var stream = thisAssembly.GetManifestResourceStream(asmName);
            var data = ByteStreamHelper.ReadBytes(97L, stream);
            return (Assembly.Load(data));
        }

        private static Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            if (Assembly == null)
                return (null);

            var res = Assembly.GetManifestResourceNames();
            foreach (var str in res)
            {
                if (str == args.Name)
                    return Assembly;
            }

            // could not find resource
            return (null);
        }

        private static string GetAssemblyNamePrefix(Assembly thisAssembly)
        {
            var asmFullName = thisAssembly.FullName;
            var index = asmFullName.IndexOf(',');

            if (index >= 0)
                asmFullName = asmFullName.Substring(0, index);

            asmFullName += '&';

            return (asmFullName);
        }
    }
}
