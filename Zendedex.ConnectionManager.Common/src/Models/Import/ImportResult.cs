/*
 * Carries an import's outcome: the converted entities, per-record result rows as lists of strings,
 * success and failure counts, and two file paths. Both lists start null.
 */
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Common.Models.Import
{
    public sealed class ImportResult
    {
        public ImportResult()
        {
        }

        public List<SecretRepositoryEntity> Entities { get; set; }

        public List<List<string>> ImportResults { get; set; }

        public int SuccessConvertedRecordsCount { get; set; }

        public int FailedToConvertRecordsCount { get; set; }

        public string PathToDefaults { get; set; }

        public string PathToFailed { get; set; }
    }
}
