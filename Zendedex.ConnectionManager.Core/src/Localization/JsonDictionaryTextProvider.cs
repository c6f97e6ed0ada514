/*
 * Reads localization JSON in which each key maps to an array of lines. It joins the lines into one
 * string and stores it under the given namespace and type keys. Missing or empty resources are
 * skipped without error.
 */
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Plugin.JsonLocalization;
using System.Collections.Generic;
using System.Text;

namespace Zendedex.ConnectionManager.Core.Localization
{
	public class JsonDictionaryTextProvider : MvxJsonDictionaryTextProvider
    {
		private IMvxResourceLoader _resourceLoader;

        public JsonDictionaryTextProvider(bool maskErrors = true) : base(maskErrors)
        {
        }

		protected IMvxResourceLoader ResourceLoader
		{
			get
			{
				// Resolved from the IoC container on first access and cached, so the container
				// must hold a loader by the time a resource is first loaded.
				_resourceLoader = _resourceLoader ?? Mvx.IoCProvider.Resolve<IMvxResourceLoader>();
				return _resourceLoader;
			}
		}        

		public override void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath)
		{
			var resourceLoader = ResourceLoader;
			if (!resourceLoader.ResourceExists(resourcePath))
			{
				return;
			}

			var rawJson = resourceLoader.GetTextResource(resourcePath);
			if (string.IsNullOrEmpty(rawJson))
			{
				return;
			}

			LoadJsonFromText(namespaceKey, typeKey, rawJson);
		}

		public override void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson)
		{
			var result = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(rawJson);

			
			foreach (var pair in result)
			{				
				// AddOrReplace lets a later resource overwrite an earlier entry with the same
				// keys.
				AddOrReplace(namespaceKey, typeKey, pair.Key, BuildText(pair.Value));
			}
		}

		private string BuildText(string[] textLines)
		{
			// One line is returned as is, and an empty array gives an empty string. With several
			// lines, each is followed by Environment.NewLine, so ["a","b"] gives "a", newline,
			// "b", newline, including a trailing break.
			if (textLines.Length == 1)
				return textLines[0];

			var combinedText = new StringBuilder();
			foreach (var line in textLines)
				combinedText.AppendLine(line);

			return combinedText.ToString();

		}
    }
}
