using System.IO;

namespace App.Import
{
    /// <summary>
    /// Reads typed records from a text source
    /// </summary>
    internal interface ITextRecordReader<TRecord> where TRecord : class
    {
        void Load(TextReader reader);

        /// <summary>
        /// Returns false when no further record can be read.
        /// </summary>
        bool TryRead(out TRecord record);
    }
}
