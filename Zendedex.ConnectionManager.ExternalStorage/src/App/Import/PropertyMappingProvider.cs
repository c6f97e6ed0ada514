using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;
using Zendedex.ConnectionManager.ExternalStorage;

namespace App.Import
{
    /// <summary>
    /// This is a utility class to translate property names between a given external import format and the corresponding secret model
    /// </summary>
    internal sealed class PropertyMappingProvider : IPropertyMappingProvider
    {
        /// <summary>
        /// The path to the json resource file containing property mapping
        /// </summary>
        private const string PropertyMappingFile = "Resources/Other/ImportPropertyMapping.json";

        /// <summary>
        /// Exact-case lookup table, deserialized as-is from the mapping resource; checked first so
        /// an exact key match always wins.
        /// </summary>
        private readonly Dictionary<string, string> _propertyMapping;
        /// <summary>
        /// Lower-cased keys; when several source keys differ only by case, the first one in
        /// enumeration order supplies the value.
        /// </summary>
        private readonly Dictionary<string, string> _propertyMappingCaseInsensitive;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="resources">Loader</param>
        /// <param name="jsonConverter">The Json converter</param>
        public PropertyMappingProvider(IMvxResourceLoader resources, IMvxJsonConverter jsonConverter)
        {
            var json = resources.GetTextResource(PropertyMappingFile);
            // A missing or empty resource is treated as a missing file, so the provider can never
            // be built without mappings.
            if (string.IsNullOrEmpty(json))
            {
                throw new System.IO.FileNotFoundException(PropertyMappingFile);
            }

            _propertyMapping = jsonConverter.DeserializeObject<Dictionary<string, string>>(json);
            _propertyMappingCaseInsensitive = _propertyMapping
                .GroupBy(kvp => kvp.Key, StringComparer.InvariantCultureIgnoreCase)
                .ToDictionary(g => g.Key.ToLowerInvariant(), g => g.First().Value); 
        }

        /// <summary>
        /// Returns the secret property name for the specified import property name
        /// </summary>
        /// <param name="property">The import property to translate</param>
        /// <returns>The appropriate secret property name or null</returns>
        public string GetSecretProperty(string property)
        {
            if (_propertyMapping.TryGetValue(property, out var mapping))
            {
                return mapping;
            }
            // Fallback for names like "USERNAME" whose exact case has no entry; returns null when
            // neither table matches.
            return _propertyMappingCaseInsensitive.TryGetValue(property.ToLowerInvariant(), out var value) ? value : null;
        }
    }
}
