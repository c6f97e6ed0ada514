/*
 * Stores a Content object in a password-protected file using two layers of JSON. On save, Content
 * is serialized and wrapped with AppVersion in an EncryptedContent container. That container is
 * serialized again and encrypted with the password before it is written to disk. Loading reverses
 * these steps: it reads the text, decrypts it, deserializes the container and then the inner JSON.
 */
using System;
using MvvmCross.Base;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    partial class EncryptedSettingsStore2 : IEncryptedContentStore
    {
        private readonly IMvxJsonConverter _jsonConverter;
        private readonly IEncryptStringAlgorithm _encryptStringAlgorithm;

        public EncryptedSettingsStore2(IMvxJsonConverter jsonConverter, IEncryptStringAlgorithm encryptStringAlgorithm)
        {
            _jsonConverter = jsonConverter;
            _encryptStringAlgorithm = encryptStringAlgorithm;
        }

        public Content LoadEncryptedContent(string filePath, string password)
        {
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentException(nameof(filePath));
            if (string.IsNullOrEmpty(password)) throw new ArgumentException(nameof(password));

            var fileText = SettingsFile.ReadAllText(filePath);

            // Decryption gives back the serialized EncryptedContent container, not the Content
            // itself.
            var encryptedJsonText = _encryptStringAlgorithm.DecryptWithPassword(fileText, password);

            Content content = null;
            var container = _jsonConverter.DeserializeObject<EncryptedContent>(encryptedJsonText);
            content = _jsonConverter.DeserializeObject<Content>(container.Content);

            // The version is taken from the container, so any Version stored inside the inner JSON
            // is overwritten.
            content.Version = container.Version;
           
            return content;
        }

        public void SaveEncryptedContent(Content content, string filePath, string password)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            if (string.IsNullOrEmpty(filePath)) throw new ArgumentException(nameof(filePath));
            if (string.IsNullOrEmpty(password)) throw new ArgumentException(nameof(password));

            // Content is serialized on its own first so that it sits as a JSON string inside the
            // container, which is why loading has to deserialize twice in the same order.
            var container = new EncryptedContent
            {
                Version = AppVersion,
                Content = _jsonConverter.SerializeObject(content)
            };

            var encryptedJsonText = _jsonConverter.SerializeObject(container);
            var encryptedPassword = _encryptStringAlgorithm.EncryptWithPassword(encryptedJsonText, password);

            SettingsFile.WriteAllText(filePath, encryptedPassword);
        }
    }
}
