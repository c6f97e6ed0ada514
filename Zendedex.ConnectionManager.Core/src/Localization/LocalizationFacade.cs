/*
 * Wraps an MvvmCross text provider so that every lookup uses the "Resources" namespace. Plain
 * strings, validations, error messages and enum names each have a fixed type key. It also hands
 * out language binders for a type's texts, and enum localizations built on its own GetEnumText.
 */
using System;
using MvvmCross.Localization;
using MvvmCross;

namespace Zendedex.ConnectionManager.Core.Localization
{
    public class LocalizationFacade : ILocalization
    {
        private readonly IMvxTextProvider textProvider;

        public LocalizationFacade(IMvxTextProvider textProvider)
        {
            this.textProvider = textProvider;
        }

        public string GetText(string typeName, string key)
        {
            return textProvider.GetText("Resources", typeName, key);
        }

        public string this[string key] => GetText("Strings", key);

        public string Get(string key, params object[] args)
        {
            var text = this[key];
            // Formats only when arguments are given, so a text with literal braces can be read
            // without args. For example, Get("X", 3) with the text "{0} items" gives "3 items".
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        public IMvxLanguageBinder GetTextSource(string typeName)
        {
            return new MvxLanguageBinder("Resources", typeName);
        }

        public IMvxLanguageBinder GetTextSource(Type type)
        {
           // Type.Name is the short name, so a generic type gives a key with its arity suffix,
           // such as "DialogViewModelBase`2".
           return GetTextSource(type.Name);
        }

        public string GetValidationText(string key)
        {
            return textProvider.GetText("Resources", "Validations", key);
        }

        public string GetErrorMessageText(string key)
        {
            return textProvider.GetText("Resources", "ErrorMessages", key);
        }

        public string GetEnumText<EType>(EType value) where EType : struct
        {
            // The key is the enum type name, a dot, and the value's ToString, for example
            // "ListSortDirection.Ascending".
            return textProvider.GetText("Resources", "Enums", $"{typeof(EType).Name}.{value}");
        }

        public IEnumLocalization<EType> GetEnumLocalization<EType>() where EType : struct
        {
            // Each call builds a new instance, which looks up the text of every enum value again.
            return new EnumLocalization<EType>(this);
        }
    }
}
