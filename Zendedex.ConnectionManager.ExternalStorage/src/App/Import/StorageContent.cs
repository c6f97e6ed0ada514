/*
 * Carries the secret entities an import converted and the number of records that could not be
 * converted.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage;

namespace App.Import
{
    internal class StorageContent : IExternalStorageContent
    {
        public List<SecretRepositoryEntity> Entities { get; set; }
        public int FailedToConvertRecordsCount { get; set; }
    }
}
