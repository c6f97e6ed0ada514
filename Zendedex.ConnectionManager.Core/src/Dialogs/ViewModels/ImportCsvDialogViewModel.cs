/*
 * Runs a two-step CSV import wizard as a dialog view model. Step one collects the file, delimiter,
 * header flag and secret type. Moving on opens the file through a CsvCachedReader, builds the list
 * of CSV columns, creates one mapping row per importable property from a static table, and
 * pre-assigns columns by position or by header name. On step two the user browses rows, and each
 * change rebuilds a trial secret from the current row so that field errors can be flagged.
 * Finishing returns a CsvFile describing the property-to-column mapping; cancelling returns an
 * empty response, and both close the reader first.
 */
using AutoMapper;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ImportCsvDialogViewModel : DialogWithValidationViewModelBase<DummyRequest, ImportCsvResponse>
    {
        #region For setup
        /// <summary>
        /// Importable properties per secret type, with their display text key and whether a column
        /// must be mapped. The keys form the SecretTypes choice list. Entry order is the order of
        /// the mapping rows, and without headers CSV column i is paired with entry i, so for Rdp
        /// column 0 goes to Name and column 1 to ComputerName. The Generic list starts with
        /// Secret.Type and mixes Rdp and Ssh properties.
        /// </summary>
        private static readonly Dictionary<SecretType, StepInfo[]> _MappingDisplayProps = new Dictionary<SecretType, StepInfo[]>
        {
            {
                SecretType.Rdp, new[]
                {
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.Name), Constants.Pages.ImportCsv.Common.Name, true),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.ComputerName), Constants.Pages.ImportCsv.Common.Server, true),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.Port), Constants.Pages.ImportCsv.Common.Port, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.Description), Constants.Pages.ImportCsv.Common.Description, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.UserName), Constants.Pages.ImportCsv.Rdp.Username, false),
                    new StepInfo(typeof(Secret), nameof(Secret.Tags), Constants.Pages.ImportCsv.Common.Tags, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.Password), Constants.Pages.ImportCsv.Rdp.Password, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.Domain), Constants.Pages.ImportCsv.Rdp.Domain, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.LogonUserName), Constants.Pages.ImportCsv.Rdp.LogonUserName, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.LogonType), Constants.Pages.ImportCsv.Rdp.LogonType, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.AutoLogin), Constants.Pages.ImportCsv.Rdp.AutoLogin, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalClipboardEnabled), Constants.Pages.ImportCsv.Rdp.RedirectClipboard, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalPrinterEnabled), Constants.Pages.ImportCsv.Rdp.RedirectPrinter, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.RedirectPorts), Constants.Pages.ImportCsv.Rdp.RedirectPorts, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalSmartCardsEnabled), Constants.Pages.ImportCsv.Rdp.RedirectSmartCards, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalDrivesEnabled), Constants.Pages.ImportCsv.Rdp.RedirectDrives, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.UseRestrictedAdmin), Constants.Pages.ImportCsv.Rdp.UseRestrictedAdmin, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.RemoteRestrictedAdminMode), Constants.Pages.ImportCsv.Rdp.RemoteRestrictedAdminMode, false)
                }
            },
            {
                SecretType.Ssh, new[]
                {
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Name), Constants.Pages.ImportCsv.Common.Name, true),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.ComputerName), Constants.Pages.ImportCsv.Common.Server, true),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Port), Constants.Pages.ImportCsv.Common.Port, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Description), Constants.Pages.ImportCsv.Common.Description, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.UserName), Constants.Pages.ImportCsv.Ssh.Username, false),
                    new StepInfo(typeof(Secret), nameof(Secret.Tags), Constants.Pages.ImportCsv.Common.Tags, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Password), Constants.Pages.ImportCsv.Ssh.Password, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.CredentialTypeId), Constants.Pages.ImportCsv.Ssh.CredentialTypeId, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.PrivateKeyFile), Constants.Pages.ImportCsv.Ssh.PrivateKey, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Passphrase), Constants.Pages.ImportCsv.Ssh.Passphrase, false)
                }
            },
            {
                SecretType.Generic, new[]
                {
                    new StepInfo(typeof(Secret), nameof(Secret.Type), Constants.Pages.ImportCsv.Common.SecretType, true),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Name), Constants.Pages.ImportCsv.Common.Name, true),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.ComputerName), Constants.Pages.ImportCsv.Common.Server, true),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Port), Constants.Pages.ImportCsv.Common.Port, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Description), Constants.Pages.ImportCsv.Common.Description, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.UserName), Constants.Pages.ImportCsv.Ssh.Username, false),
                    new StepInfo(typeof(Secret), nameof(Secret.Tags), Constants.Pages.ImportCsv.Common.Tags, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Password), Constants.Pages.ImportCsv.Ssh.Password, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.Domain), Constants.Pages.ImportCsv.Rdp.Domain, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.LogonUserName), Constants.Pages.ImportCsv.Rdp.LogonUserName, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.LogonType), Constants.Pages.ImportCsv.Rdp.LogonType, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.AutoLogin), Constants.Pages.ImportCsv.Rdp.AutoLogin, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalClipboardEnabled), Constants.Pages.ImportCsv.Rdp.RedirectClipboard, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalPrinterEnabled), Constants.Pages.ImportCsv.Rdp.RedirectPrinter, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.RedirectPorts), Constants.Pages.ImportCsv.Rdp.RedirectPorts, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalSmartCardsEnabled), Constants.Pages.ImportCsv.Rdp.RedirectSmartCards, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.IsLocalDrivesEnabled), Constants.Pages.ImportCsv.Rdp.RedirectDrives, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.UseRestrictedAdmin), Constants.Pages.ImportCsv.Rdp.UseRestrictedAdmin, false),
                    new StepInfo(typeof(RdpSecret), nameof(RdpSecret.RemoteRestrictedAdminMode), Constants.Pages.ImportCsv.Rdp.RemoteRestrictedAdminMode, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.CredentialTypeId), Constants.Pages.ImportCsv.Ssh.CredentialTypeId, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.PrivateKeyFile), Constants.Pages.ImportCsv.Ssh.PrivateKey, false),
                    new StepInfo(typeof(SshSecret), nameof(SshSecret.Passphrase), Constants.Pages.ImportCsv.Ssh.Passphrase, false)
                }
            }
        };

        
        #endregion

        /// <summary>
        /// Raw path chosen by the user; LoadData opens it directly with a StreamReader.
        /// </summary>
        private string _file;
        private SecretType _secretType;
        private bool _hasHeaders;
        private string _delimeter;
        private List<CsvPropertyMappingViewModel> _mappings;
        private readonly IValidation _validation;
        /// <summary>
        /// Wizard page: Prepare starts at 1, NextStepAction moves to 2 once validation passes, and
        /// PreviousStepAction returns to 1.
        /// </summary>
        private int _currentStep;
        /// <summary>
        /// Starts empty so that building mappings before any file is loaded finds no "not mapped"
        /// column and leaves every TargetProperty null.
        /// </summary>
        private List<CsvColumnViewModel> _targetColumns = new List<CsvColumnViewModel>();
        /// <summary>
        /// The stream and the reader over it are owned here and replaced together by LoadData.
        /// CloseStreams releases both.
        /// </summary>
        private StreamReader _streamReader;
        private CsvCachedReader _csvReader;
        /// <summary>
        /// Dirty flags read by NextStepAction. A file, delimiter or header change sets both flags.
        /// A secret type change sets only _needPopulateBoxes, because the parsed columns stay
        /// valid.
        /// </summary>
        private bool _needPopulateBoxes = true;
        private bool _needLoadPreviewData = true;
        /// <summary>
        /// Holds the exception message from the last failed LoadData. ValidateModel reports it
        /// against File, and NextStepAction clears it after validating.
        /// </summary>
        private string _fileValidationError;
        private readonly IMvxLog _mvxLog;
        private readonly IMapper _mapper;
        private readonly IPropertyMappingProvider _propertyMappingProvider;

        /// <summary>
        /// Wires each command to its action and, where one exists, its can-execute check.
        /// BackCommand gets no predicate, so it can always run.
        /// </summary>
        public ImportCsvDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IAppWaitStateManager appWaitStateManager, IMapper mapper, IMvxLogProvider logProvider, IPropertyMappingProvider propertyMappingProvider) : base(navigationService, localization, validation, appWaitStateManager)
        {
            _mvxLog = logProvider.GetLogFor<ImportCsvDialogViewModel>();
            _mapper = mapper;
            _validation = validation;
            _propertyMappingProvider = propertyMappingProvider;
            CancelCommand = new MvxCommand(CancelAction);
            NextCommand = new MvxCommand(NextStepAction, CanNextStepAction);
            BackCommand = new MvxCommand(PreviousStepAction);
            FinishCommand = new MvxCommand(FinishAction, CanFinishAction);
            NextValueCommand = new MvxCommand(NextValueAction, CanNextValueAction);
            PreviousValueCommand = new MvxCommand(PreviousValueAction, CanPreviousValueAction);
        }

        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand NextCommand { get; private set; }
        public IMvxCommand BackCommand { get; private set; }
        public IMvxCommand FinishCommand { get; private set; }
        public IMvxCommand NextValueCommand { get; private set; }
        public IMvxCommand PreviousValueCommand { get; private set; }

        public int CurrentStep
        {
            get => _currentStep;
            set
            {
                _currentStep = value;
                RaisePropertyChanged(()=>CurrentStep);
            }
        }

        /// <summary>
        /// A new path invalidates both the parsed preview and the mapping rows, so the next step
        /// reloads the file.
        /// </summary>
        public string File
        {
            get => _file;
            set
            {
                _file = value;
                _needPopulateBoxes = true;
                _needLoadPreviewData = true;
                RaisePropertyChanged(() => File);
            }
        }

        public SecretType[] SecretTypes => _MappingDisplayProps.Keys.ToArray();

        /// <summary>
        /// Switching type only rebuilds mapping rows from the table; the already parsed columns are
        /// reused.
        /// </summary>
        public SecretType SecretType
        {
            get => _secretType;

            set
            {
                _secretType = value;
                _needPopulateBoxes = true;
                RaisePropertyChanged(() => SecretType);
            }
        }

        /// <summary>
        /// Besides marking both caches dirty, setting this runs NextStepAction at once, so the file
        /// is reparsed with the new header setting and the wizard tries to advance when validation
        /// passes.
        /// </summary>
        public bool HasHeaders
        {
            get => _hasHeaders;

            set
            {
                _hasHeaders = value;
                _needPopulateBoxes = true;
                _needLoadPreviewData = true;
                NextStepAction();
                RaisePropertyChanged(() => HasHeaders);
            }
        }

        public string Delimeter
        {
            get => _delimeter;

            set
            {
                _delimeter = value;
                _needPopulateBoxes = true;
                _needLoadPreviewData = true;
                RaisePropertyChanged(() => Delimeter);
            }
        }

        public List<CsvPropertyMappingViewModel> Mappings
        {
            get => _mappings;

            set
            {
                _mappings = value;
                RaisePropertyChanged(() => Mappings);
            }
        }

        public List<CsvColumnViewModel> TargetColumns 
        {
            get => _targetColumns;
            set
            {
                _targetColumns = value;
                RaisePropertyChanged(() => TargetColumns);
            }
        }

        /// <summary>
        /// Sets the first-page defaults. _hasHeaders is written to the field, not the property, so
        /// the setter's NextStepAction does not run before any file is chosen.
        /// </summary>
        public override void Prepare(DummyRequest request)
        {
            base.Prepare(request);
            CurrentStep = 1;
            Delimeter = ",";
            _hasHeaders = true;
            SecretType = SecretType.Rdp;
        }

        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        /// <summary>
        /// A file error always wins and is reported against File. On step two, when every mapping
        /// is free of IsError, a trial secret is built from the current row's sample values. Its
        /// type is converted from the sample of whichever mapping targets CSV column 0. Any
        /// failure, including no mapping on column 0, an unconvertible value or a type other than
        /// Ssh or Rdp, turns into a single type error. Field errors only set IsValidationError on
        /// the matching mappings; the method then returns an empty result.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation)
        {
            if (!string.IsNullOrEmpty(_fileValidationError))
            {
                return new ValidationResult(new List<ValidationFailure>
                {
                    new ValidationFailure(nameof(File), _fileValidationError)
                });
            }

            if (CurrentStep == 2 && AreAllRequiredPropsMapped())
            {
                try
                {
                    // First throws when no mapping targets column 0; the catch below turns that
                    // into the type error.
                    var type = SecretType.Convert(Mappings.Where(t => t.TargetProperty?.Order == 0).First().SampleValue);
                    // Only mapped rows with a non-empty sample are included, keyed by property
                    // name with the value trimmed. For example, Name on a column holding " web01 "
                    // gives {"Name": "web01"}.
                    var entity = new ExternalSecret
                    {
                        Type = type,
                        WrongValues = new List<string>(),
                        DefaultValues = new List<string>(),
                        PropertyValues = Mappings.Where(t => t.TargetProperty != null && t.TargetProperty.Order != -1 && !string.IsNullOrEmpty(t.SampleValue))
                            .ToDictionary(t => t.SourceProperty, t => t.SampleValue.Trim() as object)
                    };

                    ValidationResult validationResult = null;
                    var secret = _mapper.Map<Secret>(entity);
                    // A fresh repository id is set on the trial secret before it is validated; the
                    // secret is discarded afterwards.
                    secret.SecretRepositoryId = Guid.NewGuid().ToString();
                    switch (type)
                    {
                        case SecretType.Ssh:
                            validationResult = validation.Validate<SshSecret>(secret as SshSecret);
                            break;
                        case SecretType.Rdp:
                            validationResult = validation.Validate<RdpSecret>(secret as RdpSecret);
                            break;
                        default:
                            // Generic and any other converted type end here and are reported
                            // through the catch as an undeterminable type.
                            throw new InvalidOperationException();
                    }

                    // Flags are only ever OR-ed in here, so this method never clears a mapping's
                    // existing error.
                    Mappings.ForEach(t =>
                    {
                        t.IsValidationError =
                            t.IsValidationError ||
                            validationResult.Errors?.FirstOrDefault(x => x.PropertyName == t.SourceProperty) != null;
                    });
                }
                catch (Exception e)
                {
                    MvxLogExtensions.Debug(_mvxLog, "Type cannot be determined due to: {0}", e);
                    return new ValidationResult(new List<ValidationFailure>
                    {
                        new ValidationFailure("", "Type cannot be determined. Validate \"Hostname/IP Address\" field.")
                    });
                }
            }

            return new ValidationResult();
        }

        #region Navigation

        /// <summary>
        /// Both row-browsing commands are enabled only while a reader is open, which is false after
        /// CloseStreams or a failed load.
        /// </summary>
        private bool CanPreviousValueAction() => _csvReader != null;

        /// <summary>
        /// Steps the cached reader back one row, then refreshes every sample and revalidates
        /// against that row.
        /// </summary>
        private void PreviousValueAction()
        {
            var result = _csvReader.ReadPrevious();
            LoadMappingForCurrentValues();
        }

        private bool CanNextValueAction()
        {
            return _csvReader != null;
        }

        /// <summary>
        /// Reads the following row from the file or cache, then refreshes samples and validation
        /// the same way as going back.
        /// </summary>
        private async void NextValueAction()
        {
            await _csvReader.ReadNext();

            LoadMappingForCurrentValues();
        }

        /// <summary>
        /// Finish requires step two, no pending file error and no mapping with IsError.
        /// </summary>
        private bool CanFinishAction()
        {
            return CurrentStep == 2 && string.IsNullOrEmpty(_fileValidationError) && AreAllRequiredPropsMapped();
        }

        private bool AreAllRequiredPropsMapped()
        {
            return Mappings.All(x => !x.IsError);
        }


        /// <summary>
        /// Streams are closed before the response is produced. Mappings become property name to
        /// zero-based column index, and "not mapped" rows (Order -1) are dropped. For example, Name
        /// on column 2 and ComputerName on column 0 give {"Name": 2, "ComputerName": 0}. Header
        /// names are sent only when the file has headers.
        /// </summary>
        private async void FinishAction()
        {
            CloseStreams();
            await FinishDialog(new ImportCsvResponse()
            {
                Result = true,
                CsvFile = new CsvFile()
                {
                    Files = new List<string> { File },
                    SecretType = SecretType,
                    HasHeader = HasHeaders,
                    Delimeter = Delimeter,
                    Mappings = Mappings.Where(t => t.TargetProperty != null && t.TargetProperty.Order != -1).ToDictionary(t => t.SourceProperty, t => t.TargetProperty.Order),
                    Header = HasHeaders ? TargetColumns.Select(t => t.Name).ToArray() : null
                }
            });
        }

        private bool CanPreviousStepAction()
        {
            return CurrentStep == 2;
        }

        private void PreviousStepAction()
        {
            CurrentStep = 1;
        }

        /// <summary>
        /// Next needs page one and a non-blank path; the file itself is only checked when the step
        /// runs.
        /// </summary>
        private bool CanNextStepAction()
        {
            return CurrentStep == 1 && !string.IsNullOrWhiteSpace(File);
        }

        /// <summary>
        /// Reloads the file only when the dirty flag is set. LoadData returns true on success, so
        /// after a failure the flag stays set and the next attempt reloads. A reload always
        /// rebuilds the mapping rows, because the columns may have changed. The page changes only
        /// when forced validation finds no errors. For example, with a missing file LoadData stores
        /// the message, ValidateModel reports it against File, and the wizard stays on page one.
        /// </summary>
        private async void NextStepAction()
        {
            if (_needLoadPreviewData)
            {
                _needLoadPreviewData = !await LoadData();
                _needPopulateBoxes = true;
            }

            if (_needPopulateBoxes)
            {
                PopulateTargetProperties();
                _needPopulateBoxes = false;
            }

            ForseValidation();
            if (!HasErrors)
            {
                CurrentStep = 2;
                LoadMappingForCurrentValues();
            }

            // Cleared after validation so a stale load message does not block later validations;
            // the dirty flag already makes the next attempt reload.
            _fileValidationError = null;
            UpdateCommands();
        }

        private async void CancelAction()
        {
            CloseStreams();
            await FinishDialog(new ImportCsvResponse());
        }

        /// <summary>
        /// Builds one mapping row per table entry for the selected type, each starting on the "not
        /// mapped" column when one exists and sharing the current reader and mapper. The handlers
        /// are attached before auto-assignment, so each automatic assignment below also refreshes
        /// samples and commands.
        /// </summary>
        private void PopulateTargetProperties()
        {
            var secretType = _MappingDisplayProps[SecretType];
            Mappings = secretType.Select(x => new CsvPropertyMappingViewModel
            {
                SourceProperty = x.Name,
                IsRequired = x.IsRequired,
                SourcePropertyDisplayName = TextSource.GetText(x.LocalizationKey),
                CsvReader = _csvReader,
                Mapper = _mapper,
                TargetProperty = TargetColumns.FirstOrDefault(t => t.Order == -1),
                Type = x.Type
            }).ToList();

            Mappings.ForEach(t => t.PropertyChanged += OnMappingValueChanged);

            PopulateTargetColumns();
        }

        /// <summary>
        /// Pre-assigns columns to mapping rows. Without headers, column i goes to row i and columns
        /// beyond the row count stay unmapped. With headers, the provider resolves each header text
        /// to a property name, and unknown or unmatched names are skipped.
        /// </summary>
        private void PopulateTargetColumns()
        {
            TargetColumns.ForEach(t =>
           {
               if (!HasHeaders)
               {
                   if (t.Order != -1 && t.Order < Mappings.Count)
                   {
                       Mappings[t.Order].TargetProperty = t;
                   }
               }
               else
               {
                   var sourcePropertyName = _propertyMappingProvider.GetSecretProperty(t.Name);
                   if (sourcePropertyName != null)
                   {
                       var mapping = Mappings.FirstOrDefault(x => x.SourceProperty == sourcePropertyName);
                       if(mapping != null)
                       {
                           mapping.TargetProperty = t;
                       }
                   }
               }
           });

        }

        /// <summary>
        /// Only a change of the chosen column triggers a refresh; other property changes on a
        /// mapping row are ignored.
        /// </summary>
        private void OnMappingValueChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender is CsvPropertyMappingViewModel)
            {
                if (e.PropertyName == nameof(CsvPropertyMappingViewModel.TargetProperty))
                {
                    LoadMappingForCurrentValues();
                    UpdateCommands();
                }
            }
        }

        /// <summary>
        /// Pulls each row's sample from the reader's current record and revalidates, which updates
        /// IsValidationError on the rows. Reassigning Mappings to itself raises PropertyChanged so
        /// bound views redraw the rows.
        /// </summary>
        private void LoadMappingForCurrentValues()
        {
            Mappings.ForEach(x => x.UpdateSampleValue());

            var result = ValidateModel(_validation);

            Mappings = Mappings;
        }

        /// <summary>
        /// Any earlier reader is closed first. The reader is created with the current delimiter and
        /// header flag, and the first record is read to learn the column count. An empty file
        /// leaves no columns at all, not even "not mapped". Any exception, such as a bad path or
        /// unreadable file, is kept as the file error and reported as false.
        /// </summary>
        private async Task<bool> LoadData()
        {
            try
            {
                CloseStreams();

                _streamReader = new StreamReader(File);

                _csvReader = new CsvCachedReader(_streamReader, Delimeter, HasHeaders);

                if (await _csvReader.ReadNext())
                {
                    PopulateColumns();
                }
                else
                {
                    TargetColumns = new List<CsvColumnViewModel>();
                }
                return true;
            }
            catch (Exception e)
            {
                _fileValidationError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// The list always begins with the "not mapped" entry (Order -1), followed by one entry per
        /// CSV column with a zero-based Order. Without headers the name is built from the Column
        /// format with i + 1, so for three columns the entries get 1, 2 and 3 while their Orders
        /// are 0, 1 and 2.
        /// </summary>
        private void PopulateColumns()
        {
            var targetColumns = new List<CsvColumnViewModel>
            {
                new CsvColumnViewModel
                {
                    Name = TextSource.GetText(Constants.Pages.ImportCsv.NotMapped),
                    Order = -1
                }
            };
            for (int i = 0; i < _csvReader.ColumnCount; i++)
            {
                targetColumns.Add(new CsvColumnViewModel
                {
                    Name = HasHeaders ? _csvReader.Header[i] : string.Format(Constants.Pages.ImportCsv.Column, i + 1),
                    Order = i
                });
            }
            TargetColumns = targetColumns;
        }

        /// <summary>
        /// The reader is disposed before the stream it wraps. Both fields are nulled so the
        /// row-browsing commands become disabled and a later LoadData starts clean.
        /// </summary>
        private void CloseStreams()
        {
            _csvReader?.Dispose();
            _csvReader = null;
            _streamReader?.Dispose();
            _streamReader = null;
        }

        /// <summary>
        /// Re-evaluates every wizard command's can-execute state after the base class refreshes its
        /// own.
        /// </summary>
        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            NextCommand.RaiseCanExecuteChanged();
            BackCommand.RaiseCanExecuteChanged();
            NextValueCommand.RaiseCanExecuteChanged();
            PreviousValueCommand.RaiseCanExecuteChanged();
            FinishCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every property change refreshes the commands. Returning NotIntercepted lets the
        /// notification still reach the view.
        /// </summary>
        protected override MvvmCross.ViewModels.MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvvmCross.ViewModels.MvxInpcInterceptionResult.NotIntercepted;
        }

        #endregion

        #region For setup
        /// <summary>
        /// Describes one importable property and resolves its CLR type by reflection, which is then
        /// given to each mapping row as Type.
        /// </summary>
        internal sealed class StepInfo
        {
            public StepInfo(Type type, string name, string localizationKey, bool isRequired)
            {
                Name = name;
                LocalizationKey = localizationKey;
                IsRequired = isRequired;
                try
                {
                    // If the name is not found, GetProperty returns null and the dereference
                    // throws; a missing or ambiguous property therefore falls back to string.
                    Type = type.GetProperty(name).PropertyType;
                }
                catch
                {
                    Type = typeof(string);
                }
            }

            public string Name { get; private set; }

            public string LocalizationKey { get; private set; }

            public bool IsRequired { get; private set; }

            public Type Type { get; private set; }
        }
        #endregion
    }
}
