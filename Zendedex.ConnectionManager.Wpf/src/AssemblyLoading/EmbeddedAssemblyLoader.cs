/*
 * Loads an assembly stored as an encrypted manifest resource inside the executing assembly. The
 * static constructor hooks AssemblyResolve and ResourceResolve, then loads the resource-named
 * assembly. That load can succeed only through OnAssemblyResolve, which decrypts the resource and
 * loads it from bytes. OnResourceResolve then answers resource lookups from the loaded assembly.
 * Initialize is empty; calling it only forces the static constructor to run.
 */
namespace AssemblyLoading
{
	internal class EmbeddedAssemblyLoader
	{
		private static readonly global::System.Reflection.Assembly embeddedAssembly;
		static EmbeddedAssemblyLoader()
		{
			// Both handlers must be attached before the Load below, which depends on
			// OnAssemblyResolve.
			global::System.AppDomain.CurrentDomain.ResourceResolve += new global::System.ResolveEventHandler(OnResourceResolve);
			global::System.AppDomain.CurrentDomain.AssemblyResolve += new global::System.ResolveEventHandler(OnAssemblyResolve);
			global::System.Reflection.Assembly executingAssembly = global::System.Reflection.Assembly.GetExecutingAssembly();
			string text = GetResourceName(executingAssembly);
			embeddedAssembly = global::System.Reflection.Assembly.Load(text);
		}
		public EmbeddedAssemblyLoader()
		{
		}
		internal static void Initialize()
		{
		}
		private static global::System.Reflection.Assembly OnAssemblyResolve(object sender, global::System.ResolveEventArgs args)
		{
			global::System.Reflection.Assembly executingAssembly = global::System.Reflection.Assembly.GetExecutingAssembly();
			string text = GetResourceName(executingAssembly);
			// A prefix match, since the requested name may carry version or culture parts after
			// the simple name. Other names return null and fall through to other resolvers.
			if (args.Name.StartsWith(text))
			{
				global::System.IO.Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
				// The resource stream and the constant 97 go to ResourceDecryptor.Decrypt, and the
				// returned bytes are loaded directly from memory.
				byte[] array = ResourceDecryptor.Decrypt(97L, manifestResourceStream);
				return global::System.Reflection.Assembly.Load(array);
			}
			return null;
		}
		private static string GetResourceName(global::System.Reflection.Assembly assembly)
		{
			string text = assembly.FullName;
			int num = text.IndexOf(',');
			if (num >= 0)
			{
				text = text.Substring(0, num);
			}
			return text + '&';
		}
		private static global::System.Reflection.Assembly OnResourceResolve(object sender, global::System.ResolveEventArgs args)
		{
			// Returns null while the static constructor has not yet assigned embeddedAssembly, for
			// example during its own Load.
			if (embeddedAssembly == null)
			{
				return embeddedAssembly;
			}
			string[] manifestResourceNames = embeddedAssembly.GetManifestResourceNames();
			// Serves only exact resource-name matches; anything else returns null.
			foreach (string text in manifestResourceNames)
			{
				if (text == args.Name)
				{
					return embeddedAssembly;
				}
			}
			return null;
		}
	}
}
