/*
 * Constant error texts for local storage exceptions. InvalidDataFormatTypef is a string.Format
 * pattern that takes one argument.
 */
namespace App.LocalStorage
{
    /// <summary>
    /// Error texts of the local storage.
    /// </summary>
    internal static class Messages
    {
        public const string FileNameIsEmpty = "The file name is empty.";
        public const string SerializerFileNameNotSpecified = "The file name of the data file is not set.";
        public const string ArgumentIsNull = "The argument is null.";
        public const string UserSettingsNull = "The user settings are null.";
        public const string InvalidDataFormatTypef = "Invalid data format type: {0}.";
    }
}
