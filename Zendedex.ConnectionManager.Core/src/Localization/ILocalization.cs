using MvvmCross.Localization;
using System;

namespace Zendedex.ConnectionManager.Core.Localization
{
    /// <summary>
    /// Looks up localized text by resource name or type, with shortcuts for validation, error and
    /// enum texts.
    /// </summary>
    public interface ILocalization
    {
        IMvxLanguageBinder GetTextSource(string resourceName);

        IMvxLanguageBinder GetTextSource(Type type);

        string GetText(string resourceName, string key);

        /// <summary>A text of the shared Strings group.</summary>
        string this[string key] { get; }

        /// <summary>A text of the shared Strings group, formatted with the arguments.</summary>
        string Get(string key, params object[] args);
        string GetValidationText(string key);
        string GetErrorMessageText(string key);

        /// <summary>
        /// EType is constrained to struct so it can take enum values.
        /// </summary>
        string GetEnumText<EType>(EType value)
            where EType : struct;

        IEnumLocalization<EType> GetEnumLocalization<EType>()
            where EType : struct;
    }
}
