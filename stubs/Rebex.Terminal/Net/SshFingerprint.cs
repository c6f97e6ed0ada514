// Stand-in for Rebex.Net's host key check (Rebex SSH, not served by any registry): the server's public key and its
// fingerprint as given to the FingerprintCheck event, built from the key SSH.NET receives.
using System;
using System.Linq;
using System.Security.Cryptography;
using Rebex.Security.Certificates;

namespace Rebex.Net
{
    public class SshPublicKey
    {
        internal SshPublicKey(string keyAlgorithmId, int keySize, byte[] encoded)
        {
            KeyAlgorithmId = keyAlgorithmId;
            KeySize = keySize;
            Encoded = encoded;
        }

        /// <summary>The key's algorithm as the server names it, e.g. "ssh-rsa".</summary>
        public string KeyAlgorithmId { get; }

        /// <summary>The key's size in bits.</summary>
        public int KeySize { get; }

        internal byte[] Encoded { get; }
    }

    public class SshFingerprint
    {
        private readonly byte[] _encodedKey;

        internal SshFingerprint(byte[] encodedKey)
        {
            _encodedKey = encodedKey;
        }

        /// <summary>The hash of the encoded key as colon-separated lower-case hex pairs, e.g. "8f:3a:...".</summary>
        public string ToString(SignatureHashAlgorithm algorithm)
        {
            byte[] hash;
            switch (algorithm)
            {
                case SignatureHashAlgorithm.Sha1:
                    using (var sha1 = SHA1.Create())
                        hash = sha1.ComputeHash(_encodedKey);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(algorithm));
            }

            return string.Join(":", hash.Select(b => b.ToString("x2")));
        }
    }

    public class SshFingerprintEventArgs : EventArgs
    {
        internal SshFingerprintEventArgs(SshPublicKey serverKey)
        {
            ServerKey = serverKey;
            Fingerprint = new SshFingerprint(serverKey.Encoded);
        }

        public SshPublicKey ServerKey { get; }

        public SshFingerprint Fingerprint { get; }

        /// <summary>Set by the handler: whether the server's key is trusted.</summary>
        public bool Accept { get; set; }
    }
}
