/*
 * Checks whether a passphrase fits the private key in a file.
 */
namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    public interface IPassphraseFitsPrivateKeyFile
    {
        bool Validate(string filePath, string passphrase);
    }
}
