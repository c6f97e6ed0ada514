/*
 * Reads and writes a password-protected settings file that holds a Content object. Saving
 * serializes Content to JSON, wraps it in an EncryptedContent envelope tagged StorageVersion.V2,
 * serializes that envelope, encrypts it with the injected algorithm, and writes it behind a
 * four-character marker through SettingsFile. Loading reads the file, base64-decodes it, checks
 * and strips the marker, decrypts, then deserializes the envelope and its inner Content. The
 * envelope's version is copied onto the returned object.
 */
using MvvmCross.Base;
using System;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Exceptions;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    class EncryptedContentStore : IEncryptedContentVault
    {
        /// <summary>
        /// Both the probe and the load compare the first EncriptionIndicator.Length characters of
        /// the decoded text against this marker, and the load strips them before decrypting.
        /// </summary>
        private const string EncriptionIndicator = "CMEF";
        private readonly IMvxJsonConverter _jsonSerializer;
        private readonly IEncryptStringAlgorithm _encryptStringAlgorithm;

        public EncryptedContentStore(IMvxJsonConverter jsonSerializer, IEncryptStringAlgorithm encryptStringAlgorithm)
        {
            _jsonSerializer = jsonSerializer;
            _encryptStringAlgorithm = encryptStringAlgorithm;
        }

        public bool ContainsEncryptedContent(string fileContents)
        {
            // Any failure is swallowed and reported as false, so this only answers whether the
            // file looks encrypted. That covers an unreadable file, text that is not base64, and
            // decoded text under four characters, where Substring throws.
            try
            {
                fileContents = SettingsFile.ReadAllText(fileContents).FromBase64Encoding(); // the callers pass the file's path
                var encryptedStringContentCheck = fileContents.Substring(0, EncriptionIndicator.Length);
                return encryptedStringContentCheck == EncriptionIndicator;
            }
            catch
            {
                return false;
            }
        }

        public Content LoadEncryptedContent(string fileContents, string password)
        {
            if (string.IsNullOrEmpty(fileContents))
                throw new ArgumentException("Empty or null contents");

            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("Empty or null password");

            fileContents = SettingsFile.ReadAllText(fileContents); // the callers pass the file's path
            var loadedContent = fileContents.FromBase64Encoding(); //decode the base 64 encoded string

            // Decoded text shorter than four characters makes Substring throw
            // ArgumentOutOfRangeException here, before the marker comparison below.
            var encryptedStringContentCheck = loadedContent.Substring(0, EncriptionIndicator.Length);

            if (encryptedStringContentCheck != EncriptionIndicator)  //Check that the indicator string is correct
            {
                throw new InvalidStorageFileOrPasswordException();
            }
            loadedContent = loadedContent.Substring(EncriptionIndicator.Length); //remove the indicator string

            // Only the text after the marker reaches the injected algorithm.
            var stringContent = _encryptStringAlgorithm.DecryptWithPassword(loadedContent, password);

            Content encryptedContent = null;

            var contentEncrypted = _jsonSerializer.DeserializeObject<EncryptedContent>(stringContent);
            // The envelope's Content field is itself a JSON string, so deserialization runs twice:
            // once for the envelope and once for the inner Content.
            encryptedContent = _jsonSerializer.DeserializeObject<Content>(contentEncrypted.Content);
            // The version comes from the envelope and replaces whatever the inner JSON carried.
            encryptedContent.Version = contentEncrypted.Version;

            return encryptedContent;
        }

        public void SaveEncryptedContent(Content content, string contentString, string password)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            if (string.IsNullOrEmpty(contentString))
                throw new ArgumentException(nameof(contentString));

            if (string.IsNullOrEmpty(password))
                throw new ArgumentException(nameof(password));

            // Every save writes V2, whatever version the content had when it was loaded.
            var contentToSave = new EncryptedContent()
            {
                Version = StorageVersion.V2,
                Content = _jsonSerializer.SerializeObject(content)
            };
            var jsonContents = _jsonSerializer.SerializeObject(contentToSave);
            var encryptedContent = _encryptStringAlgorithm.EncryptWithPassword(jsonContents, password);
            SettingsFile.WriteContent(contentString, EncriptionIndicator + encryptedContent);
        }
    }
}
