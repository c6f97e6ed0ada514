using System;

namespace Zendedex.ConnectionManager.LocalStorage.Exceptions
{
    /// <summary>
    /// The data file cannot be decrypted: the password is wrong or the file is damaged.
    /// </summary>
    public class InvalidStorageFileOrPasswordException : Exception
    {
        public InvalidStorageFileOrPasswordException() : base("Invalid storage file or password")
        {
        }
    }
}
