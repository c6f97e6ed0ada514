namespace App.LocalStorage
{
    partial class EncryptedSettingsStore2
    {
        /// <summary>
        /// The version written into the envelope of the file.
        /// </summary>
        private static string AppVersion => Constants.Version;
    }
}
