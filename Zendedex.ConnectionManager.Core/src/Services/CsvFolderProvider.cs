/*
 * Each data row of a CSV file becomes a secret in the given folder, and a record of what happened
 * to every row is kept for the import reports. BuildAsync reads the rows one at a time and hands
 * each to Convert for mapping. It then sets the repository and folder ids and the default user,
 * and runs the validators; only rows that gather no messages are added. The CsvFolderContent
 * instance links every row index either to its entity index or to its messages, and both reports
 * receive it after the file is closed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.DTO;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Services
{
    /// <summary>
    /// Builds a CSV folder: reads the rows of the CSV file with its column mappings, converts each
    /// row to a connection (the import's mapping, as CsvFileStorage does), gives it the folder and
    /// the default user, checks it with the options' validations and adds the valid ones to the
    /// folder's secrets. Rejected rows and their messages go to the import reports.
    /// </summary>
    internal sealed class CsvFolderProvider
    {
        private readonly IMapper _mapper;
        private readonly CsvFolderOptions _options;

        public CsvFolderProvider(IMapper mapper, CsvFolderOptions options)
        {
            _mapper = mapper;
            _options = options;
        }

        public async Task BuildAsync<T>(CsvFolderRequest request, T storageInfo) where T : StorageSettings
        {
            // A CsvFile in the request takes priority, and storageInfo counts only when it is
            // itself a CsvFile. Without column mappings nothing can convert, so the call fails
            // before the file is opened.
            var csvFile = request.CsvFile ?? storageInfo as CsvFile;
            if (csvFile?.Mappings == null)
                throw new ArgumentException("The CSV settings with their column mappings are missing.", nameof(request));

            // The path is the request's CsvPath if set, else the first file of the CSV settings,
            // else the first file of the storage settings.
            var path = request.CsvPath ?? csvFile.Files?.FirstOrDefault() ?? storageInfo.Files?.FirstOrDefault();
            var folder = request.Folder;
            var content = new CsvFolderContent();
            var result = new ImportResult { Entities = new List<SecretRepositoryEntity>(), ImportResults = new List<List<string>>() };

            // Each secret already in the folder is passed to IsDuplicate before any row is read.
            // This is the same validator the rows are checked with below.
            foreach (var existing in folder.Secrets)
                _options.DuplicateSecretValidation.IsDuplicate(existing);

            // An empty Delimeter falls back to a comma, and fields are read with the invariant
            // culture.
            using (var reader = new StreamReader(path))
            using (var parser = new CsvParser(reader, new CsvConfiguration(CultureInfo.InvariantCulture)
                   {
                       Delimiter = string.IsNullOrEmpty(csvFile.Delimeter) ? "," : csvFile.Delimeter,
                       HasHeaderRecord = csvFile.HasHeader
                   }))
            {
                // The header row is read and dropped before the loop, so row index 0 is always the
                // first data row.
                if (csvFile.HasHeader)
                    await parser.ReadAsync().ConfigureAwait(false);

                string[] row;
                while ((row = await parser.ReadAsync().ConfigureAwait(false)) != null)
                {
                    // rowId is the zero-based index in Rows, taken before this row is added.
                    // ValidRows, InvalidRows and DefaultsApplied are all keyed on it.
                    var rowId = content.Rows.Count;
                    content.Rows.Add(row);
                    var messages = new List<string>();
                    var secret = Convert(csvFile, row, messages, out var defaults);

                    if (secret != null)
                    {
                        secret.SecretRepositoryId = folder.SecretRepositoryId;
                        secret.ParentFolderId = folder.Id;
                        // The default user replaces the credentials only when there are none, or
                        // when they are embedded with a null or empty UserName. A named user from
                        // the row is kept.
                        if (request.DefaultUser != null &&
                            (secret.Credentials == null || secret.Credentials is EmbededCredentials { UserName: null or "" }))
                        {
                            secret.Credentials = request.DefaultUser;
                        }

                        messages.AddRange(_options.SecretValidation.Validate(secret).Errors.Select(e => e.ErrorMessage));
                        messages.AddRange(_options.TemplateValidation.Validate(secret).Errors.Select(e => e.ErrorMessage));
                        messages.AddRange(_options.FieldValidation.Validate(secret).Errors.Select(e => e.ErrorMessage));
                        // The duplicate check runs only when the three validations found nothing,
                        // so a rejected row never reaches IsDuplicate.
                        if (messages.Count == 0 && _options.DuplicateSecretValidation.IsDuplicate(secret))
                            messages.Add($"Duplicate of an entry named '{secret.Name}'.");
                    }

                    if (secret != null && messages.Count == 0)
                    {
                        folder.Secrets.Add(secret);
                        content.Entities.Add(secret);
                        // This maps the row to its entity's index. Example: if row 0 is rejected
                        // and row 1 accepted, the result is ValidRows[1] = 0 and InvalidRows[0]
                        // holding row 0's messages.
                        content.ValidRows[rowId] = content.Entities.Count - 1;
                        if (defaults.Count > 0)
                            content.DefaultsApplied[rowId] = defaults;
                    }
                    else
                    {
                        // A secret that converted but failed validation also lands here, with the
                        // validator messages. A row that did not convert carries Convert's
                        // messages.
                        content.InvalidRows[rowId] = messages;
                        content.FailedToConvertRecordsCount++;
                    }
                }
            }

            result.Entities.AddRange(content.Entities);
            result.SuccessConvertedRecordsCount = content.Entities.Count;
            result.FailedToConvertRecordsCount = content.FailedToConvertRecordsCount;

            // Reports are written only when the request supplies ImportReports. The counts in
            // result are set either way.
            if (request.ImportReports != null)
            {
                await request.ImportReports.CreateDefaultsReport(path, csvFile, content, result).ConfigureAwait(false);
                await request.ImportReports.CreateFailedImportReport(path, csvFile, content, result).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Converts one row with the import's mapping; null (and the wrong values in messages) when
        /// the row does not convert.
        /// </summary>
        private Secret Convert(CsvFile csvFile, string[] row, List<string> messages, out List<string> defaults)
        {
            // Each mapping pairs a property name with a column index, and an index past the row's
            // end yields an empty string. A short row is therefore mapped with blanks rather than
            // failing here. Example: a mapping to column 4 on a three-column row gives "".
            var externalSecret = new ExternalSecret
            {
                Type = csvFile.SecretType,
                WrongValues = new List<string>(),
                DefaultValues = new List<string>(),
                PropertyValues = csvFile.Mappings.ToDictionary(m => m.Key,
                    m => (object)(m.Value < row.Length ? row[m.Value].Trim() : string.Empty))
            };
            // defaults is bound to the list instance given to ExternalSecret before the mapping
            // runs, so the out value is set on every return path, including the failures.
            defaults = externalSecret.DefaultValues;

            Secret secret;
            try
            {
                secret = _mapper.Map<Secret>(externalSecret);
            }
            catch (Exception ex)
            {
                messages.Add(ex.Message);
                return null;
            }

            // The mapping can succeed yet record wrong values. Those become the row's messages,
            // and the row is rejected.
            if (externalSecret.WrongValues.Count > 0)
            {
                messages.AddRange(externalSecret.WrongValues);
                return null;
            }

            return secret;
        }

        /// <summary>
        /// The rows read and what became of each, in the form the import reports read.
        /// </summary>
        private sealed class CsvFolderContent : IExternalStorageContent, IConversionReport
        {
            public List<SecretRepositoryEntity> Entities { get; set; } = new List<SecretRepositoryEntity>();
            public int FailedToConvertRecordsCount { get; set; }
            public List<string[]> Rows { get; set; } = new List<string[]>();
            public Dictionary<int, int> ValidRows { get; set; } = new Dictionary<int, int>();
            public Dictionary<int, List<string>> InvalidRows { get; set; } = new Dictionary<int, List<string>>();
            public Dictionary<int, List<string>> DefaultsApplied { get; set; } = new Dictionary<int, List<string>>();
        }
    }
}
