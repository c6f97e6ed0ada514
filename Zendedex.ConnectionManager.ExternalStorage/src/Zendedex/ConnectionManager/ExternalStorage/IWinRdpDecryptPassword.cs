namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// RDP Man Interface
    /// </summary>
    public interface IWinRdpDecryptPassword
    {
        /// <summary>
        /// Try n Decript RDP Man password
        /// </summary>
        /// <param name="encPassword">encrypted password</param>
        /// <param name="password">password</param>
        bool TryDecryptRdpPassword(string encPassword, out string password);
    }
}
