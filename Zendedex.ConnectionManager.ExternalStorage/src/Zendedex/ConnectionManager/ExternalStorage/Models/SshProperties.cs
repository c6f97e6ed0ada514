namespace Zendedex.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    ///Helper constants to deal with the conversion of a ssh secret into a format external csv file. Properties mis match so keyValuePair helps here
    /// </summary>
    public static class SshProperties
    {
        /// <summary>
        /// Key names used to match external fields to SSH secret properties; changing a value
        /// changes which field is matched.
        /// </summary>
        public const string Name = "Name";
        public const string ComputerName = "ComputerName";
        public const string Port = "Port";
        public const string Credentials = "Credentials";
        public const string UserName = "UserName";
        public const string Password = "Password";
        public const string CharacterSet = "CharacterSet";
        public const string Font = "Font";
        public const string FontSize = "FontSize";
    }
}
