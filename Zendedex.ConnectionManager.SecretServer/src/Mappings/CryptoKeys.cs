/*
 * Holds two key and IV byte-array pairs, one general and one per session, as settable properties
 * with no validation or generation.
 */
namespace Mappings
{
    internal class CryptoKeys
    {
        private byte[] key;

        private byte[] iv;

        private byte[] sessionKey;

        private byte[] sessionIv;

        public byte[] Key { get => key; set => key = value; }

        public byte[] Iv { get => iv; set => iv = value; }

        /// <summary>
        /// The getters hand back the stored array itself, so changes made by a caller show up here.
        /// </summary>
        public byte[] SessionKey { get => sessionKey; set => sessionKey = value; }

        public byte[] SessionIv { get => sessionIv; set => sessionIv = value; }       
    }
}
