/*
 * Stores Content as an encrypted JSON file. Saving maps Content to UnencryptedContent with
 * AutoMapper, serializes it with the shared settings, encrypts the whole text and overwrites the
 * file, and loading reverses those steps. ReadContent and WriteContent hold the file and
 * encryption work, and ContainsContent reuses ReadContent as a probe. The same serializer settings
 * are used in both directions, so a written file reads back with the same type and enum handling.
 */
using AutoMapper;
using Newtonsoft.Json;
using MvvmCross.Plugin.Json;
using System;
using System.Collections.Generic;
using System.IO;

using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal sealed class JsonEncryptedFileStore : IContentStore
    {
        private readonly IMapper mapper;
        private readonly IEncryptionAlgorythm encryptionAlgorithm;

        public JsonEncryptedFileStore(IMapper mapper,
                                      IEncryptionAlgorythm encryptionAlgorithm)
        {
            this.mapper = mapper;
            this.encryptionAlgorithm = encryptionAlgorithm;
        }

        /// <summary>
        /// TypeNameHandling.Auto writes a $type marker only where a value's runtime type differs
        /// from its declared type, which lets derived objects round-trip; NullValueHandling.Ignore
        /// drops null members, so they come back as their default values.
        /// </summary>
        private static readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter>()
            {
                new MvxEnumJsonConverter()
            },
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            TypeNameHandling = TypeNameHandling.Auto,
            NullValueHandling = NullValueHandling.Ignore
        };

        /// <summary>
        /// Determines whether the specified file can be decrypted and read
        /// </summary>
        /// <param name="fileName">File name of Connection Manager's database</param>
        /// <returns>true if valid, otherwise false</returns>
        public bool ContainsContent(string fileName)
        {
            // Any failure, whether an empty name, a missing file, a failed decryption or malformed
            // JSON, is caught and turned into false instead of an exception.
            try
            {
                var unencryptedDatabase = ReadContent(fileName);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        ///  Deserializes encrypted JSON database file
        /// </summary>
        /// <param name="fileName">File name of Connection Manager's database</param>
        /// <returns>Unencrypted Database object</returns>
        public Content LoadContent(string fileName)
        {
            var unencryptedDatabase = ReadContent(fileName);

            return mapper.Map<Content>(unencryptedDatabase);
        }

        /// <summary>
        /// Serializes encrypted JSON database file.
        /// </summary>
        public void SaveContent(Content content, string fileName)
        {
            var database = mapper.Map<UnencryptedContent>(content);

            WriteContent(database, fileName);
        }

        private UnencryptedContent ReadContent(string fileName)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException(Messages.FileNameIsEmpty);

            string serializedJson;
            // The whole file is read into one string because Decrypt takes the complete text
            // rather than a stream.
            using (var fileStream = new FileStream(fileName, FileMode.Open))
            using (var streamReader = new StreamReader(fileStream))
            {
                serializedJson = streamReader.ReadToEnd();
                serializedJson = encryptionAlgorithm.Decrypt(serializedJson);
            }

            return JsonConvert.DeserializeObject<UnencryptedContent>(serializedJson, serializerSettings);
        }

        private void WriteContent(UnencryptedContent content, string fileName)
        {
            if (content == null) throw new ArgumentNullException(Messages.ArgumentIsNull);
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException(Messages.FileNameIsEmpty);

            var serializedJson = JsonConvert.SerializeObject(content, Newtonsoft.Json.Formatting.Indented, serializerSettings);
            serializedJson = encryptionAlgorithm.Encrypt(serializedJson);

            // OpenOrCreate does not truncate an existing file, so the SetLength(0) below is what
            // removes the old content; without it a shorter new payload would leave trailing bytes
            // of the previous one in the file.
            using (var fileStream = new FileStream(fileName, FileMode.OpenOrCreate, FileAccess.Write))
            using (var streamWriter = new StreamWriter(fileStream))
            {
                fileStream.SetLength(0);
                streamWriter.Write(serializedJson);
            }
        }
    }
}
