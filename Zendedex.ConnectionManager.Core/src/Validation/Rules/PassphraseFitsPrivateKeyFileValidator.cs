/*
 * Reports whether a passphrase opens an SSH private key file by trying to load the key with Rebex.
 * With a blank path it reports true only when the passphrase is empty too.
 */
namespace Zendedex.ConnectionManager.Core.Validation.Rules
{
    using System;
    using Rebex.Net;

    internal class PassphraseFitsPrivateKeyFileValidator : IPassphraseFitsPrivateKeyFile
    {
        public bool Validate(string filePath, string passphrase)
        {
            var result = string.IsNullOrWhiteSpace(filePath);
            if (result)
                result = string.IsNullOrEmpty(passphrase);
            else
                try
                {
                    // Any exception from loading leaves the result false, and only a successful
                    // load sets it to true.
                    new SshPrivateKey(filePath, passphrase);
                    result = true;
                }catch (Exception) { }

            return result;
        }
    }
}
