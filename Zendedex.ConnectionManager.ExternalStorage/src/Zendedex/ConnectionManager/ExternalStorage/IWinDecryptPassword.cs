namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// RDC Man interface
    /// </summary>
    public interface IWinDecryptPassword
    {
        /// <summary>
        /// Try n Decript RDC Man password
        /// </summary>

        /// <param name="encPassword">encrypted password</param>
        /// <param name="password">password</param>
        /// <returns>True or False depending if password was decrypted</returns>
        bool TryDecryptRdcMan(string encPassword, out string password);
    }
}
