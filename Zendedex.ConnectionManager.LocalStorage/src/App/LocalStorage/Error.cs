namespace App.LocalStorage
{
    /// <summary>
    /// Argument error texts of the local storage.
    /// </summary>
    internal static class Error
    {
        public const string Argument_NullOrEmpty = "The value cannot be null or empty.";
    }
}
