namespace App.LocalStorage
{
    /// <summary>
    /// Schema versions of export files. FormatSchemaVersion is written; files of versions 2 to 5
    /// hold the credentials' template name only under its old spelling.
    /// </summary>
    internal static class AppConstants
    {
        public const string FormatSchemaVersion = "6.0";
        public const string FormatSchemaVersion2 = "2.0";
        public const string FormatSchemaVersion3 = "3.0";
        public const string FormatSchemaVersion4 = "4.0";
        public const string FormatSchemaVersion5 = "5.0";
    }
}
