// Stand-in for MvvmCross 6.4 JsonLocalization plugin (not served by any registry): dictionary text providers
// filled from JSON, and the builder that loads them.
using System;
using System.Collections.Generic;
using MvvmCross.Base;
using MvvmCross.Localization;
using MvvmCross.Logging;

namespace MvvmCross.Plugin.JsonLocalization
{
    public abstract class MvxTextProvider : IMvxTextProvider
    {
        public abstract string GetText(string namespaceKey, string typeKey, string name);

        public abstract bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name);

        public string GetText(string namespaceKey, string typeKey, string name, params object[] formatArgs)
        {
            var baseText = GetText(namespaceKey, typeKey, name);
            if (string.IsNullOrEmpty(baseText))
                return baseText;
            return string.Format(baseText, formatArgs);
        }

        public bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name, params object[] formatArgs)
        {
            if (!TryGetText(out textValue, namespaceKey, typeKey, name))
                return false;
            if (!string.IsNullOrEmpty(textValue))
                textValue = string.Format(textValue, formatArgs);
            return true;
        }
    }

    public class MvxDictionaryTextProvider : MvxTextProvider
    {
        private readonly Dictionary<string, string> _entries = new Dictionary<string, string>();
        private readonly bool _maskErrors;

        public MvxDictionaryTextProvider(bool maskErrors)
        {
            _maskErrors = maskErrors;
        }

        public override string GetText(string namespaceKey, string typeKey, string name)
        {
            var resolvedKey = MakeLookupKey(namespaceKey, typeKey, name);
            if (_entries.TryGetValue(resolvedKey, out var value))
                return value;

            // With masked errors a missing text shows as its key.
            if (_maskErrors)
                return resolvedKey;

            throw new KeyNotFoundException("Could not find text lookup for " + resolvedKey);
        }

        public override bool TryGetText(out string textValue, string namespaceKey, string typeKey, string name)
        {
            return _entries.TryGetValue(MakeLookupKey(namespaceKey, typeKey, name), out textValue);
        }

        protected static string MakeLookupKey(string namespaceKey, string typeKey, string name)
        {
            return $"{namespaceKey}|{typeKey}|{name}";
        }

        protected void AddOrReplace(string namespaceKey, string typeKey, string name, string value)
        {
            _entries[MakeLookupKey(namespaceKey, typeKey, name)] = value;
        }
    }

    public interface IMvxJsonDictionaryTextLoader
    {
        void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath);
    }

    public abstract class MvxJsonDictionaryTextProvider : MvxDictionaryTextProvider, IMvxJsonDictionaryTextLoader
    {
        private IMvxJsonConverter _jsonConvert;

        protected MvxJsonDictionaryTextProvider(bool maskErrors)
            : base(maskErrors)
        {
        }

        // The converter registered in the IoC provider, resolved on first use.
        protected IMvxJsonConverter JsonConvert
        {
            get
            {
                _jsonConvert = _jsonConvert ?? Mvx.IoCProvider.Resolve<IMvxJsonConverter>();
                return _jsonConvert;
            }
        }

        public abstract void LoadJsonFromResource(string namespaceKey, string typeKey, string resourcePath);

        public virtual void LoadJsonFromText(string namespaceKey, string typeKey, string rawJson)
        {
            var entries = JsonConvert.DeserializeObject<Dictionary<string, string>>(rawJson);
            foreach (var kvp in entries)
                AddOrReplace(namespaceKey, typeKey, kvp.Key, kvp.Value);
        }
    }

    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }

        void LoadResources(string whichLocalizationFolder);
    }

    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder
    {
        private readonly string _generalNamespaceKey;
        private readonly string _rootFolderForResources;
        private readonly MvxJsonDictionaryTextProvider _textProvider;

        // Loads the default texts ("{root}/{file}.json") at once; LoadResources(folder) adds a language over them.
        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolderForResources, MvxJsonDictionaryTextProvider provider)
        {
            _generalNamespaceKey = generalNamespaceKey;
            _rootFolderForResources = rootFolderForResources;
            _textProvider = provider;

            LoadResources(string.Empty);
        }

        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public IMvxTextProvider TextProvider => _textProvider;

        public virtual void LoadResources(string whichLocalizationFolder)
        {
            foreach (var kvp in ResourceFiles)
            {
                try
                {
                    var path = string.IsNullOrWhiteSpace(whichLocalizationFolder)
                        ? $"{_rootFolderForResources}/{kvp.Value}.json"
                        : $"{_rootFolderForResources}/{whichLocalizationFolder}/{kvp.Value}.json";
                    _textProvider.LoadJsonFromResource(_generalNamespaceKey, kvp.Key, path);
                }
                catch (Exception exception)
                {
                    MvxLog.Instance?.Warn("Language file could not be loaded for {0}.{1} - {2}", _generalNamespaceKey, kvp.Key, exception);
                }
            }
        }
    }
}
