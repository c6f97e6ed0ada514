/*
 * Routes loading and saving of Content to one of three injected stores, picked by DataFormatType
 * on each call. Serializable and Base64 go to the two encrypted stores together with FileName and
 * Password, while Json goes to the IContentStore with the file name alone, so Password is ignored
 * there. The three properties are mutable state that callers set before LoadContent or
 * SaveContent, and nothing resets them between calls.
 */
using System;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.LocalStorage.Models;

namespace App.LocalStorage
{
    internal sealed class FormatContentStore : IContentFileStore
    {
        private readonly IEncryptedContentStore encryptedContentStore;
        private readonly IEncryptedContentVault encryptedContentVault;
        private readonly IContentStore contentStore;

        public FormatContentStore(IEncryptedContentStore encryptedContentStore,
                                  IEncryptedContentVault encryptedContentVault,
                                  IContentStore contentStore)
        {
            this.encryptedContentStore = encryptedContentStore;
            this.encryptedContentVault = encryptedContentVault;
            this.contentStore = contentStore;
        }

        /// <summary>
        /// Read on every call, so changing it switches the target store for the next load or save;
        /// a value outside the three handled cases makes both methods throw
        /// InvalidOperationException.
        /// </summary>
        public DataFormatType DataFormatType { get; set; }
        /// <summary>
        /// Passed only to the Serializable and Base64 stores.
        /// </summary>
        public string Password { get; set; }
        public string FileName { get; set; }

        public Zendedex.ConnectionManager.LocalStorage.Models.Content LoadContent()
        {
            Content databaseContent;

            // FileName is not checked here, unlike in SaveContent, so an empty name is left to
            // whichever store is chosen.
            switch (DataFormatType)
            {
                case DataFormatType.Serializable:
                    databaseContent = encryptedContentStore.LoadEncryptedContent(FileName, Password);
                    break;
                case DataFormatType.Base64:
                    databaseContent = encryptedContentVault.LoadEncryptedContent(FileName, Password);
                    break;
                case DataFormatType.Json:
                    databaseContent = contentStore.LoadContent(FileName);
                    break;
                default:
                    throw new InvalidOperationException(string.Format(Messages.InvalidDataFormatTypef, DataFormatType));
            }

            return databaseContent;
        }

        public void SaveContent(Content content)
        {
            // Checked before the format switch, so an empty name fails even when DataFormatType is
            // invalid.
            if (string.IsNullOrEmpty(FileName))
            {
                throw new InvalidOperationException(Messages.SerializerFileNameNotSpecified);
            }

            switch (DataFormatType)
            {
                case DataFormatType.Serializable:
                    encryptedContentStore.SaveEncryptedContent(content, FileName, Password);
                    break;
                case DataFormatType.Base64:
                    encryptedContentVault.SaveEncryptedContent(content, FileName, Password);
                    break;
                case DataFormatType.Json:
                    contentStore.SaveContent(content, FileName);
                    break;
                default:
                    throw new InvalidOperationException(string.Format(Messages.InvalidDataFormatTypef, DataFormatType));
            }
        }
    }
}
