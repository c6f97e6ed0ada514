// Stand-in for Rebex.Net.SshPrivateKey (Rebex SSH, not served by any registry).
// Loads the private key through SSH.NET's PrivateKeyFile, which refuses a wrong passphrase.
using System;
using System.IO;
using Renci.SshNet;

namespace Rebex.Net
{
    public class SshPrivateKey
    {
        private readonly PrivateKeyFile _keyFile;

        public SshPrivateKey(string path, string password)
        {
            _keyFile = string.IsNullOrEmpty(password) ? new PrivateKeyFile(path) : new PrivateKeyFile(path, password);
        }

        public SshPrivateKey(byte[] data, string password)
        {
            using (var stream = new MemoryStream(data))
                _keyFile = string.IsNullOrEmpty(password) ? new PrivateKeyFile(stream) : new PrivateKeyFile(stream, password);
        }

        /// <summary>The SSH.NET key this stand-in loaded, for the session code that hands on to SSH.NET.</summary>
        public PrivateKeyFile KeyFile => _keyFile;
    }
}
