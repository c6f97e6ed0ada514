/*
 * Reads a string table out of a manifest resource of the executing assembly and returns strings
 * from it by byte offset. The first use of EmbeddedStrings runs its static constructor, which
 * hands the resource stream to ResourceDecoder.Extract. Decode skips three leading bytes and reads
 * a flag byte whose bitwise complement selects DES decryption (bit 2) and then Deflate
 * decompression (bit 8). GetString reads a variable-width length prefix at the offset and decodes
 * that many bytes as UTF-16 text. ResourceDecoder shares two reusable MemoryStreams across calls
 * and guards them with SyncRoot.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace A {
    /// <summary>
    /// Holds the string table read from the embedded resource of this assembly.
    /// </summary>
    internal class EmbeddedStrings {
        /// <summary>
        /// Decoded table bytes, assigned once by the static constructor; every GetString offset
        /// indexes into this array.
        /// </summary>
        internal static readonly byte[] Data;

        /// <summary>
        /// Initializes the <see cref="EmbeddedStrings"/> class.
        /// </summary>
        static EmbeddedStrings()
        {
            if( Data == null )
            {
                // The resource name is kept Base64-encoded and is turned back into UTF-8 text
                // before the lookup.
                String resourceName = "VGh5Y290aWMuQ29ubmVjdGlvbk1hbmFnZXIuQ29tbW9uJA==";
                byte[] nameBytes = Convert.FromBase64String( resourceName );
                resourceName = Encoding.UTF8.GetString( nameBytes, 0, nameBytes.Length );
                Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream( resourceName );
                // A static constructor runs once per AppDomain, so the resource is decoded only
                // once, however many strings are read.
                Data = ResourceDecoder.Extract( 97, resource );
                }
        }
        /// <summary>
        /// The offset must point at a length prefix, and the length counts bytes, not characters;
        /// the prefix is one, two or four bytes wide, chosen by the top two bits of its first byte.
        /// </summary>
        internal static string GetString(int offset)
        {
            // first, figure out the length of the string
            int length = 0;
            // High bit clear: a one-byte length from 0 to 127, e.g. 0x05 gives 5.
            if( ( Data [offset] & 0x80 ) == 0 )
            {
                length = Data [offset];
                offset++;
                }
            else if( ( Data [offset] & 0x40 ) == 0 )
            {
                // Two-byte form with a 14-bit length: 0x81 0x2C gives (0x01 << 8) | 0x2C = 300,
                // and the offset moves past both bytes.
                length = ( Data [offset] & ~0x80 ) << 8;
                length |= Data [offset + 1];
                offset += 2;
                }
            else
            {
                // Four-byte big-endian form; masking off the top two bits leaves a 30-bit length.
                length = ( Data [offset] & ~0xc0 ) << 24;
                length |= Data [offset + 1] << 16;
                length |= Data [offset + 2] << 8;
                length |= Data [offset + 3];
                offset += 4;
                }
            // A zero length returns the empty string without reading any text bytes.
            if( length < 1 )
                return String.Empty;

            // Encoding.Unicode is UTF-16 little-endian, so a 10-byte length yields 5 characters.
            String text = Encoding.Unicode.GetString( Data,offset,length );
            // Interning makes repeated calls for the same offset return one shared instance from
            // the intern pool.
            return String.Intern( text );

            }

    }
}
namespace A {
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Security.Cryptography;

    /// <summary>
    /// Extracts a resource stream from this assembly and decodes it.
    /// </summary>
    internal class ResourceDecoder {
        /// <summary>
        /// Synchronization object
        /// </summary>
        private static readonly object SyncRoot;

        /// <summary>
        /// Expected size of the decrypted data; <c>Int32.MaxValue</c> when unknown.
        /// </summary>
        private static readonly int DecryptedSizeHint;

        /// <summary>
        /// Expected size of the decompressed data; <c>Int32.MinValue</c> when unknown.
        /// </summary>
        private static readonly int DecompressedSizeHint;

        /// <summary>
        /// Caches memory stream  to store decrypted data across invocations
        /// </summary>
        private static readonly MemoryStream DecryptedStream;

        /// <summary>
        /// Caches memory stream  to store decompressed data across invocations
        /// </summary>
        private static readonly MemoryStream DecompressedStream;

        private static readonly byte LengthHint;

        /// <summary>
        /// Initializes the <see cref="ResourceDecoder"/> class.
        /// </summary>
        static ResourceDecoder() {
            DecryptedStream = null;
            DecompressedStream = null;
            // These sentinels mean "size unknown"; because the fields are static readonly, only
            // this constructor can set them.
            DecryptedSizeHint = Int32.MaxValue;
            DecompressedSizeHint = Int32.MinValue;

            // static objects can be resued
            DecryptedStream = new MemoryStream(0);
            DecompressedStream = new MemoryStream(0);

            // SyncRoot serializes ExtractLocked callers, which write into the shared streams
            // above.
            SyncRoot = new object();
        }

        private static string GetAssemblyName(Assembly assembly){
            String name = assembly.FullName;
            int separator = name.IndexOf(',');
            if( separator >= 0 )
                name = name.Substring( 0, separator );
            return name;
        }

        /// <summary>
        /// Returns the 8-byte public key token, or null when the name has no token, the token is
        /// "null", or parsing throws.
        /// </summary>
        private static byte[] GetPublicKeyToken(Assembly assembly){
            try
            {
                String fullName = assembly.FullName;
                int start = fullName.IndexOf( "PublicKeyToken=" );
                if( start < 0 )
                    start = fullName.IndexOf( "publickeytoken=" );
                if( start < 0 )
                    return null;
                // 15 is the length of "PublicKeyToken=", so start now points at the first hex
                // digit.
                start += 15;
                if( fullName [start] == 'n' || fullName [start] == 'N' ) // null
                    return null;
                String tokenText = fullName.Substring( start, 16 );
                long token = Int64.Parse( tokenText, System.Globalization.NumberStyles.HexNumber );
                // Example: text "0102030405060708" parses to 0x0102030405060708; on a
                // little-endian machine GetBytes gives 08..01, and the reverse restores 01..08.
                byte[] tokenBytes = BitConverter.GetBytes( token );
                // either way we need to invert because this info is stored big-endian mode in manifest
                Array.Reverse( tokenBytes );
                return tokenBytes;
                }
            catch
            {
                }
            return null;
            }


        /// <summary>
        /// Decodes the given resource stream while holding the lock.
        /// </summary>
        internal static byte[] ExtractLocked(Stream resource){
            // Holding the lock keeps concurrent callers from interleaving writes into
            // DecryptedStream and DecompressedStream.
            lock( SyncRoot )
            {
                return Decode( 97, resource );
                }
            }

        /// <summary>
        /// Decodes the given resource stream, falling back to an unlocked attempt.
        /// </summary>
        internal static byte[] Extract(long length, Stream resource){
            try
            {
                // try thread-safe method first
                return ExtractLocked( resource );
            }
            catch{
                // Any exception from the locked call is swallowed, and Decode runs again on the
                // same stream without the lock.
                return Decode( 97, resource );
                }
            }

        /// <summary>
        /// Decrypts and decompresses the stream as indicated by its flag byte and returns the resulting bytes.
        /// </summary>
        internal static byte[] Decode(long length, object source)
        {
            // Any source that is not a Stream leaves input null.
            Stream input = source as Stream;          
            Stream current = input;
            MemoryStream result = null;

            // Skips the three leading marker bytes
            for( int index = 1; index < 4; index++ )
            {
                int skipped = input.ReadByte();
                }
            // The fourth byte of the resource holds the flags.
            UInt16 flags = (UInt16)input.ReadByte();

            // Flags are stored complemented: a stored 0xF5 becomes 0x0A in the low byte, which
            // sets bits 2 and 8, so the data is decrypted and then decompressed.
            flags = (UInt16)~flags;

            // Decryption
            if( ( flags & 2 ) > 0 )
            {
                // DES takes an 8-byte IV and key, read in that order straight after the flag byte.
                var des = new DESCryptoServiceProvider();
                byte[] iv = new byte[8];
                int ivRead = input.Read( iv, 0, 8 );
                des.IV = iv;
                byte[] key = new byte[8];
                int keyRead = input.Read( key, 0, 8 );
                bool keyIsEmpty = true;
                foreach( byte keyByte in key )
                    if( keyByte != 0 )
                    {
                        keyIsEmpty = false;
                        break;
                        }
                if( keyIsEmpty )
                {
                    // The token bytes come back in name order, and their count of 8 matches the
                    // DES key size.
                    key = GetPublicKeyToken( Assembly.GetExecutingAssembly() );
                    }
                des.Key = key;

                if( DecryptedStream == null )
                    if( DecryptedSizeHint == Int32.MaxValue )
                        DecryptedStream.Capacity = (Int32)input.Length;
                    else
                        DecryptedStream.Capacity = DecryptedSizeHint;
                // The shared stream is rewound before writing so that each call writes from the
                // start.
                DecryptedStream.Position = 0;
                ICryptoTransform transform = des.CreateDecryptor();
                int blockSize = transform.InputBlockSize;
                int outputSize = transform.OutputBlockSize;
                byte[] outputBlock = new byte[transform.OutputBlockSize];
                byte[] inputBlock = new byte[transform.InputBlockSize];

                int written;
                // The position is tracked here because the loop condition compares it, not
                // input.Position, against the length.
                int position = (Int32)input.Position;
                // Full blocks are processed only while more data follows, so the last block always
                // goes to TransformFinalBlock, which strips padding. Example: data from 20 to 44
                // decrypts blocks at 20 and 28, and the block at 36 is final.
                for( ; position + blockSize < input.Length; position += blockSize )
                {
                    input.Read( inputBlock, 0, blockSize );
                    written = transform.TransformBlock( inputBlock, 0, blockSize, outputBlock, 0 );
                    DecryptedStream.Write( outputBlock, 0, written );
                    }

                int lastRead = input.Read( inputBlock, 0, (Int32)( input.Length - position ) );
                byte[] finalBlock = transform.TransformFinalBlock( inputBlock, 0, (Int32)( input.Length - position ) );
                DecryptedStream.Write( finalBlock, 0, finalBlock.Length );

                // The decrypted bytes, rewound, become the source for the decompression step.
                current = DecryptedStream;
                current.Position = 0;

                result = DecryptedStream;
                }


            // Decompression

            if( ( flags & 8 ) > 0 )
            {
                if( DecompressedStream == null )
                    if( DecompressedSizeHint == Int32.MinValue )
                        DecompressedStream.Capacity = (Int32)current.Length * 2;
                    else
                        DecompressedStream.Capacity = DecompressedSizeHint;
                DecompressedStream.Position = 0;

                // DeflateStream reads raw deflate data from either the decrypted stream or the
                // input just after the header.
                var deflate = new DeflateStream( current, CompressionMode.Decompress );
                int read;
                const int bufferSize = 1000;
                byte[] buffer = new byte[bufferSize];

                // Reading continues only while a read fills the whole 1000-byte buffer; a shorter
                // read ends the loop.
                do
                {
                    read = deflate.Read( buffer, 0, bufferSize );
                    if( read > 0 )
                        DecompressedStream.Write( buffer, 0, read );
                    } while( read >= bufferSize );

                result = DecompressedStream;
                }

            // The result is the output of the last stage that ran, copied out of the stream by
            // ToArray.
            if( result != null )
                return result.ToArray();


            // With neither flag set, the bytes after the four-byte header are returned as they
            // are.
            byte[] remaining = new byte[input.Length - input.Position];
            int remainingRead = input.Read( remaining, 0, remaining.Length );
            return remaining;
            }
    }
}
