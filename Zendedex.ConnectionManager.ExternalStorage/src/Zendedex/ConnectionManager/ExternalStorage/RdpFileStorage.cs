/*
 * Imports Windows .rdp connection files as Rdp secrets and reports how each file fared. Open
 * checks that every given path exists and queues it. ReadAllContent then parses each queued file
 * into one RdpConnectionRecord, turns it into a property dictionary with MapRdpFileToRecord, maps
 * that to a Secret with AutoMapper and sorts the outcome into valid or invalid rows. GetRowData
 * builds a matching string row for each file, and both the dictionary and the row use GetPlayAudio
 * for the audio setting. The password is decrypted only when the app is not running on Mac,
 * because no decrypter is resolved there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using App.Import;
using AutoMapper;
using Autofac;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Exceptions;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.ExternalStorage
{
    internal sealed class RdpFileStorage : ExternalStorageBase<RdpFiles>
    {
        /// <summary>
        /// Holds the reader for the file being read, so Dispose only reaches the last reader
        /// assigned.
        /// </summary>
        private StreamReader _streamReader;

        private readonly IMapper _mapper;
        private readonly IWinRdpDecryptPassword _decrypter;

        private readonly ITextRecordReader<RdpConnectionRecord> _dataParser;
        private readonly IAppSettings _appSettings;
        private readonly IMvxLog _logger;

        /// <summary>
        /// Holds the paths queued by Open in request order, and ReadAllContent walks them in that
        /// order. Open appends, so calling it twice keeps the earlier paths.
        /// </summary>
        private readonly List<string> _files;

        public RdpFileStorage(ILifetimeScope scope, IMvxLogProvider logProvider, IMapper mapper
            , ITextRecordReader<RdpConnectionRecord> parser, IAppSettings appSettings)
        {
            _mapper = mapper;
            _dataParser = parser;
            _appSettings = appSettings;

            // On Mac _decrypter stays null, so every use of it has to sit behind the same IsMacApp
            // test, as it does in MapRdpFileToRecord.
            if (!appSettings.IsMacApp)
            {
                _decrypter = scope.Resolve<IWinRdpDecryptPassword>();
            }

            _logger = logProvider.GetLogFor<RdpFileStorage>();

            _files = new List<string>();
        }

        public override void Dispose()
        {
            if (_streamReader != null)
            {
                _streamReader.Dispose();
            }
        }

        public override void Open(RdpFiles request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            // A null or empty list is rejected before any path is queued.
            if (request.Files == null || request.Files.Count == 0)
            {
                throw new ArgumentException("No rdp files provided");
            }

            // Checking stops at the first missing path, but the paths checked before it are
            // already in _files.
            foreach (var filePath in request.Files)
            {
                if (!File.Exists(filePath))
                {
                    throw new ArgumentException("Please ensure the import file path is entered correctly");
                }

                _files.Add(filePath);
            }
        }

        public override Task<IExternalStorageContent> ReadAllContent()
        {
            //index + error message
            var invalidRows = new Dictionary<int, List<string>>();
            //index+ default values used
            var defaultsApplied = new Dictionary<int, List<string>>();
            //secret
            var entities = new List<SecretRepositoryEntity>();
            //only valid rows index from file
            var validRows = new Dictionary<int, int>();
            //all rows from files
            var rows = new List<string[]>();

            // Counts both the rows that failed mapping and the files that threw while being read,
            // so it can be larger than InvalidRows.Count.
            var failedCount = 0;
            // Row index: it advances only after a row is added, so each key in validRows and
            // invalidRows is that file's position in rows. With three files where the second
            // throws, the surviving rows get indexes 0 and 1.
            var i = 0;
            
            foreach (var file in _files)
            {
                try
                {
                    using (_streamReader = new StreamReader(file))
                    {
                        _dataParser.Load(_streamReader);
                    }

                    // Each file yields a single record.
                    var success = _dataParser.TryRead(out var data);
                    SecretRepositoryEntity entity = null;

                    // Both lists start empty, so the Count checks after mapping never meet null.
                    var propertyValue = new ExternalSecret
                    {
                        WrongValues = new List<string>(),
                        DefaultValues = new List<string>(),
                        Type = SecretType.Rdp,
                        PropertyValues = MapRdpFileToRecord(data, out var rdpPassword)
                    };

                    // A mapping exception is logged and leaves entity null, which marks this row
                    // invalid and lets the import go on with the next file.
                    try
                    {
                        entity = _mapper.Map<Secret>(propertyValue);
                    }                    
                    catch (Exception ex)
                    {
                        _logger.Error(string.Format(Messages.Import_ImportingRowError, ex));
                    }

                    // A row is invalid when mapping failed or any wrong value was recorded. After
                    // a mapping exception its message list in invalidRows can be empty.
                    if (entity is null || propertyValue.WrongValues.Count > 0)
                    {
                        invalidRows[i] = propertyValue.WrongValues;
                        failedCount++;
                    }
                    else
                    {
                        entities.Add(entity);

                        // Maps row index to entity index. If files 0 and 2 are valid and file 1 is
                        // invalid, the result is {0:0, 2:1}.
                        validRows[i] = entities.Count - 1;

                        // Only rows that used defaults get an entry in defaultsApplied.
                        if (propertyValue.DefaultValues.Count > 0)
                        {
                            defaultsApplied[i] = propertyValue.DefaultValues;
                        }
                    }

                    // The display row is added for valid and invalid rows alike, which keeps i
                    // equal to its position.
                    rows.Add(GetRowData(data, rdpPassword));
                    
                    i++;
                }
                catch (Exception e)
                {
                    // A file that cannot be read or turned into a dictionary ends here. It is
                    // counted and logged, but it gets no row, no index and no entry in
                    // invalidRows.
                    failedCount++;
                    _logger.Error(string.Format(Messages.Import_ImportingRowError, e));
                }
            }

            // The work is synchronous, so the report is returned as an already completed task.
            Task<IExternalStorageContent> task = Task.FromResult<IExternalStorageContent>(new ConversionReport
            {
                Rows = rows,
                Entities = entities,
                ValidRows = validRows,
                InvalidRows = invalidRows,
                DefaultsApplied = defaultsApplied,
                FailedToConvertRecordsCount = failedCount
            });

            return task;
        }


        /// <summary>
        /// Builds the property bag keyed by RdpConnectionSettings member names, and also returns
        /// the password so that GetRowData can put it in the display row.
        /// </summary>
        private Dictionary<string, object> MapRdpFileToRecord(RdpConnectionRecord data, out string rdpPassword)
        {
            // Starts empty so that the Mac path, which never calls the decrypter, still returns a
            // defined value.
            rdpPassword = "";
            var record = new Dictionary<string, object>();
            // IsMacApp is tested first, so the short-circuit keeps the null decrypter on Mac from
            // being touched.
            if (!_appSettings.IsMacApp && _decrypter.TryDecryptRdpPassword(data.Password, out rdpPassword))
            {
                // nameof gives the key "rdpPassword", and the entry is added only when decryption
                // succeeds.
                record.Add(nameof(rdpPassword), rdpPassword);
            }

            // Host and Name both take the full address.
            record.Add(nameof(RdpConnectionSettings.Host),
                data.FullAddress);
            record.Add(nameof(RdpConnectionSettings.Name),
                data.FullAddress);
            record.Add(nameof(RdpConnectionSettings.UserName),
                data.Username);
            record.Add(nameof(RdpConnectionSettings.Description), "exported");
            record.Add(nameof(RdpConnectionSettings.DesktopWidth),
                data.DesktopWidth);
            record.Add(nameof(RdpConnectionSettings.DesktopHeight),
                data.DesktopHeight);
            // The bits-per-pixel value is stored as its integer.
            record.Add(nameof(RdpConnectionSettings.ColorDepth),
                (int)data.SessionBPP);
            // The redirect and record-audio values are stored raw here, while GetRowData turns
            // them into "True" or "False" by comparing them with zero.
            record.Add(nameof(RdpConnectionSettings.RedirectClipboard),
                data.RedirectClipboards);
            record.Add(nameof(RdpConnectionSettings.RedirectDrives),
                data.RedirectDrives);
            record.Add(nameof(RdpConnectionSettings.RedirectPrinters),
                data.RedirectPrinters);
            record.Add(nameof(RdpConnectionSettings.RedirectSmartCards),
                data.RedirectSmartCards);
            record.Add(nameof(RdpConnectionSettings.PlayAudio),
                GetPlayAudio(data.AudioMode));
            record.Add(nameof(RdpConnectionSettings.RecordAudio),
                data.AudioCaptureMode);

            return record;
        }

        /// <summary>
        /// Builds the 16-column display row in a fixed order: the address twice, "exported", user,
        /// password, width, height, an empty column, colour depth, another empty column, the four
        /// redirect flags, play audio and record audio. On Mac the password column is empty.
        /// </summary>
        private string[] GetRowData(RdpConnectionRecord data, string rdpPassword)
        {
            return new[]
            {
                    data.FullAddress,
                    data.FullAddress,
                    "exported",
                    data.Username,
                    rdpPassword,
                    data.DesktopWidth.ToString(),
                    data.DesktopHeight.ToString(),
                    "",
                    ((int)data.SessionBPP).ToString(),
                    "",
                    (data.RedirectClipboards!=0).ToString(),
                    (data.RedirectDrives!=0).ToString(),
                    (data.RedirectPrinters!=0).ToString(),
                    (data.RedirectSmartCards!=0).ToString(),
                    GetPlayAudio(data.AudioMode),
                    (data.AudioCaptureMode!=0).ToString()
                };
        }

        /// <summary>
        /// Turns the audio mode into the text code used for PlayAudio. DoNotPlay and any value not
        /// listed fall through to "NOT".
        /// </summary>
        private string GetPlayAudio(RdpConnectionRecord.AudioModeOption data)
        {
            switch (data)
            {
                case RdpConnectionRecord.AudioModeOption.PlayLocally:
                    return "LOCAL";
                // This mapping is used in both the record and the row.
                case RdpConnectionRecord.AudioModeOption.PlayOnServer:
                    return "REMOTE";
                case RdpConnectionRecord.AudioModeOption.DoNotPlay:
                default:
                    return "NOT";
            }
        }
    }
}
