/*
 * Imports connection entries from an RDCMan file and turns each one into a row of a conversion
 * report. Open must run first: it checks that the first path in the request exists and hands a
 * stream of it to the injected parser's Load method, which keeps the parsed entries.
 * ReadAllContent then drains the parser with TryRead. For each entry it builds a property bag,
 * maps it to a Secret with AutoMapper, sorts the row into valid or invalid, and records a display
 * row. The Windows password decryptor is resolved only outside the Mac app, and every use of it is
 * guarded by the same setting.
 */
#region

using App.Import;
using Autofac;
using AutoMapper;
using MvvmCross.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.ExternalStorage.Models;

#endregion

namespace Zendedex.ConnectionManager.ExternalStorage
{
    /// <summary>
    /// Import file storage manager for RDCMan files.
    /// </summary>
    internal sealed class RdcManFileStorage : ExternalStorageBase<RdcManFile>
    {
        /// <summary>
        /// Assigned in Open and disposed by the using block there; Dispose disposes it again if
        /// Open ever ran.
        /// </summary>
        private StreamReader _textReader;
        private readonly IMvxLog _log;
        private readonly IMapper _mapper;
        private readonly ITextRecordReader<ConnectionEntry> _parser;
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Stays null in the Mac app, so any use must first check IsMacApp, as InitializeProperties
        /// does.
        /// </summary>
        private IWinDecryptPassword _decryptor;

        /// <summary>
        /// Initializes a new instance of the <see cref="RdcManFileStorage" /> class.
        /// </summary>
        public RdcManFileStorage(ILifetimeScope scope, IMvxLogProvider logProvider, IMapper mapper, ITextRecordReader<ConnectionEntry> parser, IAppSettings appSettings)
        {
            _mapper = mapper;
            _parser = parser;
            _appSettings = appSettings;

            if (!appSettings.IsMacApp)
            {
                _decryptor = scope.Resolve<IWinDecryptPassword>();
            }
            _log = logProvider.GetLogFor<RdcManFileStorage>();
        }

        /// <summary>
        /// Dispose of all unmanaged resources.
        /// </summary>
        public override void Dispose()
        {
            _textReader?.Dispose();
        }

        /// <summary>
        /// Open the specified file.
        /// </summary>
        /// <param name="request">Object containing data required to open the file.</param>
        /// <exception cref="System.Exception">Thrown when the file cannot be read.</exception>
        public override void Open(RdcManFile request)
        {
            // Only the first path is read, and Files must hold at least one element. This indexing
            // sits outside the try, so a failure here is not wrapped in the generic exception
            // below.
            string filePath = request.Files[0];

            if (!File.Exists(filePath))
            {
                throw new ArgumentException(StringTable.GetString(1227));
            }
            try
            {
                // The stream is closed as soon as Load returns, so entries must later come from
                // the parser, not from the stream.
                using (_textReader = new StreamReader(filePath))
                {
                    _parser.Load(_textReader);
                }
            }
            catch (Exception ex)
            {
                // The full exception goes to the log only; the caller receives a new exception
                // with a string-table message and no inner exception.
                _log.Error(string.Format(StringTable.GetString(1236), ex));
                throw new Exception(StringTable.GetString(1285));
            }
        }

        /// <summary>
        /// Converts all content read from the buffer.
        /// </summary>
        /// <returns>Content converted from the file.</returns>
        public override Task<IExternalStorageContent> ReadAllContent()
        {
            // All dictionaries are keyed by the zero-based position of the entry in the parser's
            // output, which matches its position in rows.
            var invalidRows = new Dictionary<int, List<string>>();
            var defaultsApplied = new Dictionary<int, List<string>>();

            var entities = new List<SecretRepositoryEntity>();
            var validRows = new Dictionary<int, int>();
            var rows = new List<string[]>();
            ConnectionEntry context;
            var index = 0;
            var failedToConvertRecordsCount = 0;

            // Each TryRead yields the next parsed entry until the parser reports none left;
            // without a prior Open, nothing is read.
            while (_parser.TryRead(out context))
            {
                SecretRepositoryEntity secret = null;

                var model = new ExternalSecret
                {
                    Type = SecretType.Rdp,
                    WrongValues = new List<string>(),
                    DefaultValues = new List<string>(),
                    PropertyValues = InitializeProperties(context, out string password)
                };

                // A mapping failure is logged rather than thrown, leaving secret null so the row
                // is counted as invalid.
                try
                {
                    secret = _mapper.Map<Secret>(model);
                }
                catch (Exception ex)
                {
                    _log.Error(string.Format(StringTable.GetString(1326), ex));
                }

                //Determine if row is valid
                if (secret != null && model.WrongValues.Count == 0)
                {
                    entities.Add(secret);
                    // Maps row position to entity position. For example, if rows 0 and 2 convert
                    // and row 1 fails, validRows becomes {0:0, 2:1}.
                    validRows[index] = entities.Count - 1;

                    if (model.DefaultValues.Count != 0)
                    {
                        // Defaults are recorded only for rows that converted.
                        defaultsApplied[index] = model.DefaultValues;
                    }
                }
                else
                {
                    ++failedToConvertRecordsCount;
                    // WrongValues may be empty here when the row failed only because mapping
                    // threw.
                    invalidRows[index] = model.WrongValues;
                }

                // Every entry, valid or not, gets a display row, which keeps index aligned with
                // rows.
                rows.Add(GetDisplayInfo(context, password));
                ++index;
            }

            var externalInfo = new ConversionReport()
            {
                Rows = rows,
                Entities = entities,
                ValidRows = validRows,
                InvalidRows = invalidRows,
                DefaultsApplied = defaultsApplied,
                FailedToConvertRecordsCount = failedToConvertRecordsCount
            };

            // The work is synchronous; the result is wrapped in an already completed task.
            return Task.FromResult<IExternalStorageContent>(externalInfo);
        }

        private Dictionary<string, object> InitializeProperties(ConnectionEntry model, out string password)
        {
            // Falls back to Name when DisplayName is null, empty or whitespace.
            string name = string.IsNullOrWhiteSpace(model.DisplayName) ? model.Name : model.DisplayName;
            Dictionary<string, object> propertyBag = new Dictionary<string, object>();
            // Stays empty in the Mac app, and the password key is added to the bag only when
            // decryption reports success.
            password = string.Empty;
            if (!_appSettings.IsMacApp && _decryptor.TryDecryptRdcMan(model.Password, out password))
            {
                propertyBag.Add(StringTable.GetString(126), password);
            }
            // The color depth key is left out entirely when the entry has no value, rather than
            // being stored as null.
            if (model.ColorDepth != null) propertyBag.Add(StringTable.GetString(1403), model.ColorDepth);
            propertyBag.Add(StringTable.GetString(53), name);
            propertyBag.Add(StringTable.GetString(62), model.Name);
            propertyBag.Add(StringTable.GetString(96), model.UserName);
            propertyBag.Add(StringTable.GetString(87), model.Port);
            propertyBag.Add(StringTable.GetString(1424), model.Height);
            propertyBag.Add(StringTable.GetString(1449), model.Width);
            propertyBag.Add(StringTable.GetString(1472), model.RedirectPrinters);
            propertyBag.Add(StringTable.GetString(1515), model.RedirectDrives);
            propertyBag.Add(StringTable.GetString(1556), model.RedirectClipboard);
            propertyBag.Add(StringTable.GetString(1603), model.RedirectSmartCards);
            // Audio and capture settings are stored as converted strings, not as their raw entry
            // values.
            propertyBag.Add(StringTable.GetString(956), getAudioRedirectionValue(model.AudioRedirection));
            propertyBag.Add(StringTable.GetString(1652), model.SameSizeAsClientArea);
            propertyBag.Add(StringTable.GetString(1673), getcaptureRedirectionValue(model.AudioCaptureRedirection));
            propertyBag.Add(StringTable.GetString(1700), model.ConnectToConsole);

            return propertyBag;
        }

        /// <summary>
        /// Column order is fixed and must match the consumer of ConversionReport.Rows; the final
        /// two columns are always the same string-table value.
        /// </summary>
        private string[] GetDisplayInfo(ConnectionEntry model, string password)
        {
            string name = string.IsNullOrWhiteSpace(model.DisplayName) ? model.Name : model.DisplayName;
            return new string[] {
                name,
                model.Name,
                model.Port,
                model.UserName,
                password,
                model.Width,
                model.Height,
                model.SameSizeAsClientArea,
                model.ColorDepth!=null? model.ColorDepth : "",
                model.RedirectClipboard,
                model.RedirectDrives,
                model.RedirectSmartCards,
                model.RedirectPrinters,
                getAudioRedirectionValue(model.AudioRedirection),
                StringTable.GetString(1721), StringTable.GetString(1721)

            };
        }

        /// <summary>
        /// Null or whitespace input yields the first string-table value. Otherwise the result
        /// depends on whether the input contains a particular substring.
        /// </summary>
        private string getcaptureRedirectionValue(string captureMode)
        {
            string retVal = StringTable.GetString(1721);
            if (!string.IsNullOrWhiteSpace(captureMode))
            {
                retVal = captureMode.Contains(StringTable.GetString(1732))
                    ? StringTable.GetString(1721)
                    : StringTable.GetString(1755);
            }

            return retVal;
        }
        /// <summary>
        /// Only two exact input values have their own result; any other value, including null, gets
        /// the third.
        /// </summary>
        private string getAudioRedirectionValue(string audioMode)
        {
            if (audioMode == StringTable.GetString(1764))
            {
                return StringTable.GetString(1805);
            }
            if (audioMode == StringTable.GetString(1777))
            {
                return StringTable.GetString(1808);
            }
            return StringTable.GetString(1811);
        }
    }
}
