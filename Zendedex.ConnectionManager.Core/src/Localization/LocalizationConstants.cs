/*
 * Fixed names used to locate localized text resources. They give the root namespace, the resource
 * folder, the file names for validation, enum and error texts, and the key of a title text.
 */
namespace Zendedex.ConnectionManager.Core.Localization
{
    public static class LocalizationConstants
    {
        public const string Namespace = "Zendedex.ConnectionManager";
        public const string RootFolderForResources = "Resources/Text";
        public const string ValidationMessagesFileName = "ValidationMessages";
        public const string TitleTextKey = "Title";
        public const string EnumLocalizationFileName = "EnumLocalization";
        public const string ErrorMessagesFileName = "ErrorMessages";
    }
}
