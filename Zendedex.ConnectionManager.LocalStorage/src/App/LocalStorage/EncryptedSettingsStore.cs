/*
 * Stores settings as encrypted JSON on disk. Saving serializes a SettingsContent to indented JSON,
 * encrypts the text with the injected algorithm and overwrites the file. Loading reads the file,
 * decrypts it and deserializes the result. Both directions share one static serializer
 * configuration, so each can read what the other writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MvvmCross.Plugin.Json;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    /// <inheritdoc />
    internal class EncryptedSettingsStore : ISettingsFileStore
    {
        private readonly IEncryptionAlgorythm _cryptoAlgorythm;

        /// <summary>
        /// Enums go through MvxEnumJsonConverter, dates use ISO format and null members are left
        /// out. Type names are written only where a runtime type differs from the declared one.
        /// </summary>
        private static readonly JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings
        {
            Converters = new List<JsonConverter> { new MvxEnumJsonConverter() },
            DateFormatHandling = DateFormatHandling.IsoDateFormat,
            TypeNameHandling = TypeNameHandling.Auto,
            NullValueHandling = NullValueHandling.Ignore
        };

        public EncryptedSettingsStore(IEncryptionAlgorythm cryptoAlgorythm)
        {
            _cryptoAlgorythm = cryptoAlgorythm;
        }

        /// <inheritdoc />
        public async Task<SettingsContent> LoadSettingsAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException(Error.Argument_NullOrEmpty);

            string decryptedText;
            // FileMode.Open throws when the file is missing, so absent settings reach the caller
            // as an exception rather than as empty content.
            using (var stream = new FileStream(filePath, FileMode.Open))
            using (var streamReader = new StreamReader(stream))
            {
                var text = await streamReader.ReadToEndAsync().ConfigureAwait(false);
                // The whole file is decrypted as one string before any JSON parsing.
                decryptedText = _cryptoAlgorythm.Decrypt(text);
            }

            var storageContent = JsonConvert.DeserializeObject<SettingsContent>(decryptedText, jsonSerializerSettings);
            return storageContent;
        }

        public async Task SaveSettingsAsync(SettingsContent settings, string filePath)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException(Error.Argument_NullOrEmpty);

            var updatedContent = JsonConvert.SerializeObject(settings, Formatting.Indented,
                jsonSerializerSettings);
            var encryptedUpdatedContent = _cryptoAlgorythm.Encrypt(updatedContent);

            using (var fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write))
            using (var streamWriter = new StreamWriter(fileStream))
            {
                // OpenOrCreate keeps the old bytes, so the file is emptied first. Otherwise a
                // shorter payload would leave the tail of the older ciphertext behind.
                fileStream.SetLength(0);
                await streamWriter.WriteAsync(encryptedUpdatedContent).ConfigureAwait(false);
            }
        }
    }
}
