using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    public interface IExternalStorageContent
    {
        /// <summary>
        /// Secrets converted successfully from the source.
        /// </summary>
        List<SecretRepositoryEntity> Entities { get; set; }
        /// <summary>
        /// Number of records which failed to convert into a valid secrets
        /// </summary>
        int FailedToConvertRecordsCount { get; set; }
    }
}
