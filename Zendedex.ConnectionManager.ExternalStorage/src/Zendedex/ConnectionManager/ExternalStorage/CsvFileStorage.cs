/*
 * Reads rows from a delimited text file and turns each one into a secret entity for an import
 * preview. Open checks the settings, opens the first listed file and builds the parser. For files
 * flagged IsDevolutionCsv it also validates the header and writes mappings and a secret type back
 * onto the caller's settings object. ReadAllContent must run after Open: it streams the remaining
 * rows through AutoMapper and reports which rows became secrets and which failed. Dispose releases
 * the parser and the reader.
 */
using App.Import;
using AutoMapper;
using CsvHelper;
using CsvHelper.Configuration;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    internal sealed class CsvFileStorage : ExternalStorageBase<CsvFile>
    {
        private readonly IMapper _mapper;
        private readonly IMvxLog _logger;
        private StreamReader _streamReader;
        private CsvParser _parser;
        /// <summary>
        /// Settings given to Open, which writes Header, Mappings and SecretType into them;
        /// ReadAllContent later reads Mappings and SecretType from here.
        /// </summary>
        private CsvFile _csvFile;

        public CsvFileStorage(IMvxLogProvider logProvider, IMapper mapper)
        {
            _mapper = mapper;
            _logger = logProvider.GetLogFor<CsvFileStorage>();
        }

        //header expected when importing a devolution csv file
        private static readonly string[] DevolutionCsvFileHeaderExpected = new[]
        {
            "RESOURCE",
            "RESOURCE TYPE",
            "RESOURCE DESCRIPTION",
            "COMPUTER",
            "PERSON",
            "FOLDER",
            "ROLE",
            "USER NAME",
            "DOMAIN",
            "PASSWORD",
            "PRIVATE KEY FILE PATH",
            "PROTOCOL",
            "PORT",
            "API KEY",
            "API SECRET",
            "EXPIRATION DATE",
            "DATA TYPE"
        };

        public override void Dispose()
        {
            // The parser goes before the reader it reads from. The null-conditional calls let
            // Dispose run even when Open stopped before creating them.
            _parser?.Dispose();
            _streamReader?.Dispose();
        }

        public override void Open(CsvFile csvFile)
        {
            if (csvFile == null)
                throw new ArgumentNullException("csvFile");

            if (csvFile.Files == null || csvFile.Files.Count == 0)
                throw new ArgumentException("Secret File");

            // Only the first path in Files is checked and read; any further entries are ignored.
            if (!File.Exists(csvFile.Files[0]))
                throw new ArgumentException("Secret File");

            _csvFile = csvFile;

            _streamReader = new StreamReader(_csvFile.Files[0]);

            //setup csv config
            var csvConfg = new CsvConfiguration(CultureInfo.InvariantCulture);

            // Known exports always have a header, and use the parser's default delimiter unless
            // one is set (a .tsv export); the header flag applies only to other files.
            if (_csvFile.IsDevolutionCsv)
            {
                csvConfg.HasHeaderRecord = true;
                if (!string.IsNullOrEmpty(_csvFile.Delimeter))
                    csvConfg.Delimiter = _csvFile.Delimeter;
            }
            else
            {
                csvConfg.Delimiter = _csvFile.Delimeter;
                csvConfg.HasHeaderRecord = _csvFile.HasHeader;
            }

            // When HasHeader is set, the explicit Read below consumes the header row, so
            // ReadAllContent starts at the first data row and its rowId 0 refers to that row.
            _parser = new CsvParser(_streamReader, csvConfg);

            // Read the header row to see if valid
            var header = _csvFile.HasHeader ? _parser.Read() : null;

            if (csvFile.IsDevolutionCsv)
            {
                // The header is only read when HasHeader is set, so this branch relies on it.
                // RESOURCE is prefixed, so a 16-column file header starting with RESOURCE TYPE
                // becomes the 17-entry list checked below.
                var headerCols = header.ToList();
                // add the "resource" name
                headerCols.Insert(0, "RESOURCE");
                _csvFile.Header = headerCols.ToArray();

                // SequenceEqual is an exact, case-sensitive, in-order match against all 17 names,
                // so an extra, missing or reordered column makes Open throw. The mapping names set
                // here become the keys GeneratePropertyValues emits.
                if (ValidDevolutionCsvHeader(csvFile))
                {
                    //set mappings for devolution csv
                    _csvFile.Mappings = new Dictionary<string, int>
                    {
                        {"SecretName", 0},
                        {"PERSON", 3},
                        {"Pasword", 9},
                        {"PROTOCOL", 10},
                        {"UserName", 11},
                        {"Domain", 12},
                        {"ApiKey", 13}
                    };

                    _csvFile.SecretType = SecretType.Any;
                }
                else
                {
                    throw new Exception("CSV headers are invalid");
                }
            }
        }

        public override async Task<IExternalStorageContent> ReadAllContent()
        {
            // Both dictionaries are keyed by zero-based data row index: errors holds a failed
            // row's WrongValues, and defVal holds the DefaultValues of a converted row.
            var errors = new Dictionary<int, List<string>>();
            var defVal = new Dictionary<int, List<string>>();
            var secrets = new List<SecretRepositoryEntity>();
            // Maps a row index to its secret's position in secrets: if rows 0 and 2 convert and
            // row 1 fails, this holds {0:0, 2:1}.
            var validRows = new Dictionary<int, int>();

            //holder for raw data
            var rows = new List<string[]>();
            var failedToConvert = 0;

            int rowId = 0;
            string[] row;
            
            // ReadAsync returns null at end of file, which ends the loop.
            while ((row = await _parser.ReadAsync()) != null)
            {
                //create External secret model
                SecretRepositoryEntity secretModel = null;
                var externalSecret = new ExternalSecret
                {
                    Type = _csvFile.SecretType,
                    WrongValues = new List<string>(),
                    DefaultValues = new List<string>(),
                    PropertyValues = GeneratePropertyValues(row)
                };

                try
                {
                    // A throw from the mapper is only logged at debug level, so secretModel stays
                    // null and the row counts as failed.
                    secretModel = _mapper.Map<Secret>(externalSecret);
                }
                catch (Exception ex)
                {
                    _logger.Debug($"Convert to Secret failed: {ex}");
                }

                // A row converts only when mapping gave a secret and recorded no wrong values; a
                // secret returned together with wrong values is dropped.
                if (secretModel != null && externalSecret.WrongValues.Count == 0)
                {
                    if (_csvFile.IsDevolutionCsv)
                    {
                        // domain name prefix   
                        var domainNameResult = (string.IsNullOrWhiteSpace(externalSecret.PropertyValues["Domain"] as string)) ? string.Empty : (externalSecret.PropertyValues["Domain"] as string) + @"\";

                        // The domain becomes a backslash prefix: Domain "CORP" and UserName "jdoe"
                        // give "CORP\jdoe", and a blank Domain gives "jdoe". A blank UserName
                        // leaves the mapped name as it was, and only RDP and SSH secrets are
                        // changed.
                        if (secretModel as RdpSecret != null)
                        {
                            // add the domain too if it was given
                            if (!string.IsNullOrWhiteSpace(externalSecret.PropertyValues["UserName"] as string))
                            {
                                ((((secretModel as RdpSecret).Credentials) as EmbededCredentials).UserName) = domainNameResult + (externalSecret.PropertyValues["UserName"] as string);
                            }
                        }
                        else if (secretModel as SshSecret != null)
                        {
                            // add the domain too if it was given
                            if (!string.IsNullOrWhiteSpace(externalSecret.PropertyValues["UserName"] as string))
                            {
                                (((secretModel as SshSecret).Credentials as EmbededCredentials).UserName) = domainNameResult + (externalSecret.PropertyValues["UserName"] as string);
                            }
                        }
                    }
                    secrets.Add(secretModel);
                    validRows[rowId] = secrets.Count - 1;

                    if (externalSecret.DefaultValues.Count > 0)
                    {
                        defVal[rowId] = externalSecret.DefaultValues;
                    }
                }
                else
                {
                    failedToConvert++;
                    // A row whose mapping threw still gets an entry, holding whatever WrongValues
                    // had, possibly nothing.
                    errors[rowId] = externalSecret.WrongValues;
                }

                //record the raw data for the preview
                rows.Add(row);

                secretModel = null;
                externalSecret = null;

                // rowId advances for every row, converted or not, so it matches the row's index in
                // rows and the preview lines up with ValidRows and InvalidRows.
                rowId++;
            }

            return new ConversionReport
            {
                //preview data
                Rows = rows,
                //imported secrets
                Entities = secrets,
                //row number (by index) that was converted, with its secret index
                ValidRows = validRows,
                //row number (by index) that failed to convert, with its wrong values
                InvalidRows = errors,
                DefaultsApplied = defVal,
                FailedToConvertRecordsCount = failedToConvert
            };
        }

        /// <summary>
        /// Files without a header, or with no stored header, fail validation before any comparison.
        /// </summary>
        private bool ValidDevolutionCsvHeader(CsvFile csvFile)
        {
            if (csvFile.HasHeader)
            {
                var header = csvFile.Header;
                if (header != null && header.Count() > 0)
                {
                    return (Enumerable.SequenceEqual(DevolutionCsvFileHeaderExpected, header));
                }
            }

            return false;
        }

        /// <summary>
        /// Mappings must be set before ReadAllContent runs. Open fills them only for
        /// IsDevolutionCsv files, so other files need them supplied in advance.
        /// </summary>
        private Dictionary<string, object> GeneratePropertyValues(string[] row)
        {
            // Each mapped column is trimmed. A mapped column missing from a short row reads as an
            // empty cell, as CsvFolderProvider reads it.
            return _csvFile.Mappings.ToDictionary(m => m.Key,
                m => (object)(m.Value < row.Length ? row[m.Value].Trim() : string.Empty));
        }
    }
}
