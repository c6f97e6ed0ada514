/*
 * Lets the user edit global session settings for RDP, the SSH terminal and tab naming, and writes
 * them back only when the user saves. Prepare must run first. It maps the request's settings into
 * _settings, fills in default terminal colors if they are missing, and builds the color wrappers,
 * font sizes and tab preview. Property setters write straight into _settings. Each change
 * notification is intercepted to re-check whether Save can run, comparing _settings with the
 * original and checking the wrapped values and the platform flag. Save validates, commits the
 * wrapped values, persists the settings under a wait state and ends the dialog with true, while
 * cancel and window close end it with false.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;

#endregion

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class GlobalSessionsSettingsDialogViewModel :
        DialogWithValidationViewModelBase<GlobalUserSettingsDialogRequest, DialogResultResponse>, IValueContainer
    {
        /// <summary>
        /// Upper bound of the font size list: InitFontSizes produces the sizes 1 through 72.
        /// </summary>
        internal const int MaxFontSize = 72;
        private readonly IAppSettings _appSettings;
        private readonly IMapper _mapper;
        private readonly ISessionManager _sessionManager;
        private readonly IUserSettingsProvider _userSettingsProvider;
        private int[] _fontSizes;
        /// <summary>
        /// Settings as received in the request. SaveCanExecute compares them with _settings through
        /// Equals to detect edits.
        /// </summary>
        private UserSettings _request;
        /// <summary>
        /// Settings mapped from _request that every bound property reads and writes. It stays null
        /// until Prepare runs, so no bound property may be read before then.
        /// </summary>
        private UserSettings _settings;
        private string[] _characterSets;

        public GlobalSessionsSettingsDialogViewModel(IMvxNavigationService navigationService, ILocalization localization,
            IValidation validation, ISecretRepositoriesProvider secretRepositoriesProvider,
            IMapper mapper, IConfigurationManager configurationManager,
            IAppSettings appSettings, IAppWaitStateManager appWaitStateManager,
            IUserSettingsProvider userSettingsProvider, ISessionManager sessionManager) : base(navigationService,
            localization, validation, appWaitStateManager)
        {
            _userSettingsProvider = userSettingsProvider;
            _appSettings = appSettings;
            _mapper = mapper;
            _sessionManager = sessionManager;
            CustomizeDrivesCommand = new MvxCommand(CustomizeDrivesCommandV1);
            // The can-execute check is re-run through UpdateCommands, which
            // InterceptRaisePropertyChanged calls on every property notification.
            SaveCommand = new MvxCommand(async () => await OnSave(), () => SaveCanExecute());
            CancelCommand = new MvxCommand(async () => await OnCancel());
            ExitCommand = new MvxCommand(OnExit);
            CloseWindowInteraction = new MvxInteraction<CloseWindowRequest>();
            CancelCloseWindowInteraction = new MvxInteraction<CloseWindowRequest>();
            // The bool argument becomes PlatformDependentSettingsChanged, which alone is enough to
            // enable Save.
            ChangePlatformSpecificSettings = new MvxCommand<bool>(ChangePlatformSpecificSettingsV1);
        }

        /// <summary>
        /// Values whose HasChanges feeds SaveCanExecute and whose Save is called in OnSave. This
        /// class never adds to it directly; the value wrappers are given this view model as a
        /// constructor argument.
        /// </summary>
        public List<IValue> Container { get; } = new List<IValue>();

        public IMvxCommand SaveCommand { get; set; }

        public IMvxCommand CancelCommand { get; set; }

        public IMvxCommand CustomizeDrivesCommand { get; set; }

        public IMvxCommand ExitCommand { get; private set; }

        public IMvxCommand ChangePlatformSpecificSettings { get; set; }

        public MvxInteraction<CloseWindowRequest> CloseWindowInteraction { get; private set; }

        public MvxInteraction<CloseWindowRequest> CancelCloseWindowInteraction { get; private set; }

        #region RDP

        /// <summary>
        /// Each RDP property passes through to _settings.RdpSettings. Its setter's notification
        /// also refreshes the Save command through InterceptRaisePropertyChanged.
        /// </summary>
        public bool RunAsAdmin
        {
            get => _settings.RdpSettings.RunAsAdmin;
            set
            {
                _settings.RdpSettings.RunAsAdmin = value;
                RaisePropertyChanged(() => RunAsAdmin);
            }
        }

        public bool IsLocalClipboardEnabled
        {
            get => _settings.RdpSettings.IsLocalClipboardEnabled;
            set
            {
                _settings.RdpSettings.IsLocalClipboardEnabled = value;
                RaisePropertyChanged(() => IsLocalClipboardEnabled);
            }
        }

        public bool IsLocalPrinterEnabled
        {
            get => _settings.RdpSettings.IsLocalPrinterEnabled;
            set
            {
                _settings.RdpSettings.IsLocalPrinterEnabled = value;
                RaisePropertyChanged(() => IsLocalPrinterEnabled);
            }
        }

        public bool IsLocalSmartCardsEnabled
        {
            get => _settings.RdpSettings.IsLocalSmartCardsEnabled;
            set
            {
                _settings.RdpSettings.IsLocalSmartCardsEnabled = value;
                RaisePropertyChanged(() => IsLocalSmartCardsEnabled);
            }
        }

        public bool IsAutoExpand
        {
            get => _settings.RdpSettings.AutoExpand;
            set
            {
                _settings.RdpSettings.AutoExpand = value;
                RaisePropertyChanged(() => IsAutoExpand);
            }
        }

        /// <summary>
        /// Tri-state view of drive sharing. It returns false when sharing is off and null when
        /// sharing is on with a non-empty drive list. It returns true when sharing is on and the
        /// list is null or empty. For example, enabled with one listed drive gives null.
        /// </summary>
        public bool? IsLocalDrivesEnabled
        {
            get
            {
                if (!_settings.RdpSettings.IsLocalDrivesEnabled)
                {
                    return false;
                }

                if (_settings.RdpSettings.SharedLocalDrives?.Length > 0)
                {
                    return null;
                }

                return true;
            }
            set
            {
                // Both true and null enable sharing. Clearing the drive list afterwards means the
                // getter can then only return true or false.
                _settings.RdpSettings.IsLocalDrivesEnabled = value != false;
                _settings.RdpSettings.SharedLocalDrives = null;
                RaisePropertyChanged(() => IsLocalDrivesEnabled);
            }
        }

        public WindowsShortcutsMode ShortcutsMode
        {
            get => _settings.RdpSettings.ShortcutsMode;
            set
            {
                _settings.RdpSettings.ShortcutsMode = value;
                RaisePropertyChanged(() => ShortcutsMode);
            }
        }

        public AudioResources Audio
        {
            get => _settings.RdpSettings.Audio;
            set
            {
                _settings.RdpSettings.Audio = value;
                RaisePropertyChanged(() => Audio);
            }
        }

        public bool IsRecordAudio
        {
            get => _settings.RdpSettings.IsRecordAudio;
            set
            {
                _settings.RdpSettings.IsRecordAudio = value;
                RaisePropertyChanged(() => IsRecordAudio);
            }
        }

        public DesktopSize SelectedDesktopSize
        {
            get => _settings.RdpSettings.DesktopSize;
            set
            {
                _settings.RdpSettings.DesktopSize = value;
                RaisePropertyChanged(() => SelectedDesktopSize);
            }
        }

        /// <summary>
        /// Builds a new list from every DesktopSize enum value on each read.
        /// </summary>
        public IList<DesktopSize> DesktopSizes => System.Enum.GetValues(typeof(DesktopSize)).Cast<DesktopSize>()
            .ToList();

        public ColorDepth SelectedColorDepth
        {
            get => _settings.RdpSettings.ColorDepth;
            set
            {
                _settings.RdpSettings.ColorDepth = value;
                RaisePropertyChanged(() => SelectedColorDepth);
            }
        }

        public IList<ColorDepth> ColorDepths => System.Enum.GetValues(typeof(ColorDepth)).Cast<ColorDepth>().ToList();

        /// <summary>
        /// Opens the local drives dialog with the current sharing flag and drive list. It copies
        /// the result back only when the dialog reports true. Because of ConfigureAwait(false), the
        /// code after the await is not forced back onto the calling context.
        /// </summary>
        private async void CustomizeDrivesCommandV1()
        {
            var drivesRequest = new LocalDrivesRequest
            {
                ShareDrives = _settings.RdpSettings.IsLocalDrivesEnabled,
                Drives = _settings.RdpSettings.SharedLocalDrives?.ToList()
            };
            var response = await navigationService
                .Navigate<LocalDrivesDialogViewModel, LocalDrivesRequest, LocalDrivesResponse>(drivesRequest)
                .ConfigureAwait(false);
            // Any result other than true leaves the drive settings untouched.
            if (response.Result == true)
            {
                _settings.RdpSettings.IsLocalDrivesEnabled = response.ShareDrives;
                _settings.RdpSettings.SharedLocalDrives = response.Drives?.ToArray();
                // Only IsLocalDrivesEnabled is notified, since its getter is derived from both
                // fields changed above.
                await RaisePropertyChanged(() => IsLocalDrivesEnabled);
            }
        }

        #endregion

        #region SSH

        /// <summary>
        /// Filled once in Prepare with the display names of all encodings that
        /// Encoding.GetEncodings reports, sorted.
        /// </summary>
        public string[] CharacterSets
        {
            get => _characterSets;
            set
            {
                _characterSets = value;
                RaisePropertyChanged(() => CharacterSets);
            }
        }

        public int[] FontSizes
        {
            get => _fontSizes;
            set
            {
                _fontSizes = value;
                RaisePropertyChanged(() => FontSizes);
            }
        }

        /// <summary>
        /// The SSH properties pass through to _settings.SshSettings the same way the RDP ones do.
        /// </summary>
        public string SelectedFont
        {
            get => _settings.SshSettings.Font;
            set
            {
                _settings.SshSettings.Font = value;
                RaisePropertyChanged(() => SelectedFont);
            }
        }

        public string SelectedCharacterSet
        {
            get => _settings.SshSettings.CharacterSet;
            set
            {
                _settings.SshSettings.CharacterSet = value;
                RaisePropertyChanged(() => SelectedCharacterSet);
            }
        }

        public int SelectedFontSize
        {
            get => _settings.SshSettings.FontSize;
            set
            {
                _settings.SshSettings.FontSize = value;
                RaisePropertyChanged(() => SelectedFontSize);
            }
        }

        /// <summary>
        /// Preset selector over the terminal colors. Choosing index n above 0 copies Presets[n - 1]
        /// into the four color values, so index 1 applies Presets[0]. Index 0 applies nothing.
        /// </summary>
        public ContainerValue<SshTerminalColors, string> PresetColors { get; private set; }

        public Value<SshTerminalColors, string> BackgroundColor { get; private set; }
        public Value<SshTerminalColors, string> ForegroundColor { get; private set; }
        public Value<SshTerminalColors, string> BoldColor { get; private set; }
        public Value<SshTerminalColors, string> UnderlinedColor { get; private set; }

        #region TabNaming

        /// <summary>
        /// Both tab naming setters rebuild the preview through ChangeTabExample after notifying.
        /// </summary>
        public bool DisplayServerNameBeforeSecretName
        {
            get => _settings.TabNamingSettings.DisplayServerNameBeforeSecretName;
            set
            {
                _settings.TabNamingSettings.DisplayServerNameBeforeSecretName = value;
                RaisePropertyChanged(() => DisplayServerNameBeforeSecretName);
                ChangeTabExample();
            }
        }

        public bool ReplaceLocalSecretNameWithMapped
        {
            get => _settings.TabNamingSettings.ReplaceLocalSecretNameWithMapped;
            set
            {
                _settings.TabNamingSettings.ReplaceLocalSecretNameWithMapped = value;
                RaisePropertyChanged(() => ReplaceLocalSecretNameWithMapped);
                ChangeTabExample();
            }
        }

        #endregion

        public string ExampleTabContent
        {
            get => _exampleTabContent;
            set
            {
                _exampleTabContent = value;
                RaisePropertyChanged(() => ExampleTabContent);
            }
        }

        /// <summary>
        /// Three preview strings that ChangeTabExample overwrites element by element. Those writes
        /// bypass the ExampleTabContents setter, so on an update the notification for
        /// ExampleTabContent fires and no notification for this array does.
        /// </summary>
        private string[] _exampleTabContents = new string[3];
        private string _exampleTabContent;

        public string[] ExampleTabContents
        {
            get => _exampleTabContents;
            set
            {
                _exampleTabContents = value;
                RaisePropertyChanged(() => ExampleTabContents);
            }
        }

        #endregion

        /// <summary>
        /// Set through the ChangePlatformSpecificSettings command. It counts toward SaveCanExecute
        /// even when _settings itself equals _request.
        /// </summary>
        private bool _platformDependentSettingsChanged;

        public bool PlatformDependentSettingsChanged 
        { 
            get => _platformDependentSettingsChanged;
            set
            {
                _platformDependentSettingsChanged = value;
                RaisePropertyChanged(() => PlatformDependentSettingsChanged);
            }
        }

        /// <summary>
        /// The order matters here. _settings must be mapped before anything reads it, and the
        /// terminal colors must be non-null before the color wrappers receive them.
        /// </summary>
        public override void Prepare(GlobalUserSettingsDialogRequest request)
        {
            base.Prepare(request);
            _request = request.UserSettings;
            _settings = _mapper.Map<UserSettings>(_request);
            CharacterSets = Encoding.GetEncodings().Select(_ => _.DisplayName).OrderBy(_ => _).ToArray();
            // Mapped settings without terminal colors take the colors object from the app's
            // default user settings.
            if(_settings.SshSettings.TerminalColors == null)
            {
                _settings.SshSettings.TerminalColors = _appSettings.DefaultUserSettings.SshSettings.TerminalColors;
            }
            PresetColors = new ContainerValue<SshTerminalColors, string>(_appSettings.IsMacApp, this,
                nameof(PresetColors), _settings.SshSettings.TerminalColors, 
                SshTerminalColors.PresetNames.ToList(), true, index =>
            {
                // The suppress flag keeps the four assignments below from triggering
                // _backgroundColorValueChanged, which would reset the selection to index 0. It is
                // cleared again once all four colors are set.
                if (index > 0)
                {
                    _suppressBackgroundColorChange = true;
                    var selectedPresetColors = SshTerminalColors.Presets[index - 1];
                    BackgroundColor.V = selectedPresetColors.BackgroundColor;
                    ForegroundColor.V = selectedPresetColors.ForegroundColor;
                    UnderlinedColor.V = selectedPresetColors.UnderlinedColor;
                    BoldColor.V = selectedPresetColors.BoldColor;
                    _suppressBackgroundColorChange = false;
                }
            }, null);

            // All four color wrappers share _backgroundColorValueChanged, so a manual edit of any
            // one of them switches the preset selector back to index 0.
            BackgroundColor = new Value<SshTerminalColors, string>(this, 
                nameof(BackgroundColor), _settings.SshSettings.TerminalColors, 
                _ => _backgroundColorValueChanged(_));
            ForegroundColor = new Value<SshTerminalColors, string>(this, 
                nameof(ForegroundColor), _settings.SshSettings.TerminalColors, 
                _ => _backgroundColorValueChanged(_));
            UnderlinedColor = new Value<SshTerminalColors, string>(this,
                nameof(UnderlinedColor), _settings.SshSettings.TerminalColors, _ => _backgroundColorValueChanged(_));
            BoldColor = new Value<SshTerminalColors, string>(this, 
                nameof(BoldColor), _settings.SshSettings.TerminalColors, _ => _backgroundColorValueChanged(_));
            InitFontSizes();
            ChangeTabExample();
        }

        private bool _suppressBackgroundColorChange;


        /// <summary>
        /// Resets the preset selector to index 0 on a color change, unless the change comes from
        /// applying a preset.
        /// </summary>
        private void _backgroundColorValueChanged(string o)
        {
            if(!_suppressBackgroundColorChange)
            {
                PresetColors.Index = 0;
            }
        }

        /// <summary>
        /// Closing the dialog window behaves exactly like Cancel and finishes with a false result.
        /// </summary>
        protected override async void CloseDialogAction()
        {
            await OnCancel();
        }

        /// <summary>
        /// Save is enabled if the platform flag is set, any container value has changes, or
        /// _request no longer equals _settings. Because | binds tighter than ||, the first two are
        /// combined before the Equals check.
        /// </summary>
        private bool SaveCanExecute()
        {
            var dataChanged = false;
            foreach (var value in Container)
            {
                dataChanged |= value.HasChanges;
            }

            return PlatformDependentSettingsChanged | dataChanged || !_request.Equals(_settings);
        }

        private void ChangePlatformSpecificSettingsV1(bool changed)
        {
            PlatformDependentSettingsChanged = changed;
        }

        /// <summary>
        /// With no active sessions, the main window closes at once. Otherwise a confirmation is
        /// shown, with its wording depending on whether external applications are running.
        /// Confirming closes all sessions and then the main window; declining raises
        /// CancelCloseWindowInteraction.
        /// </summary>
        private async void OnExit()
        {
            if (!_sessionManager.CheckActiveSessionsRunning())
            {
                CloseWindowInteraction.Raise(new CloseWindowRequest {IsMainWindow = true});
            }
            else
            {
                var externalSessionsWarning = _sessionManager.CheckExternalApplicationsRunning();

                // The confirmation dialog's response is used directly as the yes/no decision in
                // the branch below.
                var showWarning = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest(externalSessionsWarning
                    ? Strings.I18n(nameof(Strings.ConfirmationDialogExitCommandWarningText))
                    : Strings.I18n(nameof(Strings.ConfirmationDialogExitCommandText)), null, null, null));  

                if (showWarning)
                {
                    await _sessionManager.CloseAllSessions();
                    CloseWindowInteraction.Raise(new CloseWindowRequest {IsMainWindow = true});
                }
                else
                {
                    CancelCloseWindowInteraction.Raise(new CloseWindowRequest {IsMainWindow = true});
                }
            }
        }

        private async Task OnCancel()
        {
            await FinishDialog(new DialogResultResponse
            {
                Result = false
            });
        }

        /// <summary>
        /// Validation errors stop the save before anything is written, and the dialog stays open.
        /// The container values are committed before the settings are persisted. The wait state is
        /// disposed as soon as the save completes.
        /// </summary>
        private async Task OnSave()
        {
            ForseValidation();
            if (HasErrors)
            {
                return;
            }

            foreach (var value in Container)
            {
                value.Save();
            }

            using (var appWaitStateCard = await AppWaitState.CreateWaitState(appWaitStateManager))
            {
                await _userSettingsProvider.SaveUserSettings(_settings);
            }

            await FinishDialog(new DialogResultResponse
            {
                Result = true
            });
        }

        /// <summary>
        /// Assigning through FontSizes raises its notification with the new array, and the loop
        /// then fills it in place. Index 0 holds 1 and index 71 holds 72.
        /// </summary>
        private void InitFontSizes()
        {
            FontSizes = new int[MaxFontSize];
            for (var i = 0; i < MaxFontSize; i++)
            {
                _fontSizes[i] = i + 1;
            }
        }

        /// <summary>
        /// Validation always checks the edited _settings, never _request.
        /// </summary>
        protected override FluentValidation.Results.ValidationResult ValidateModel(IValidation validation)
        {
            return validation.Validate(_settings);
        }

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every property notification refreshes the command states and is then passed on
        /// unchanged, because the result is NotIntercepted.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
     
        /// <summary>
        /// Rebuilds the three tab previews from the two tab naming flags. The secret name text is
        /// looked up by a key chosen by ReplaceLocalSecretNameWithMapped. For example, with the
        /// server name shown first, entry 0 becomes the server name, then " - ", then the secret
        /// name, then " [SSh]". With the flag off, the order of the two names is reversed.
        /// </summary>
        private void ChangeTabExample()
        {
            var secretName = TextSource.GetText(ReplaceLocalSecretNameWithMapped ? "SampleMappedName" : "SampleLocalName");
            var serverName = TextSource.GetText("SampleServerName");

            var secretNameWithConnectionType = ReplaceLocalSecretNameWithMapped ? " [SSh]" : "";
            ExampleTabContents[2] = DisplayServerNameBeforeSecretName
                ? "[SSh " + secretNameWithConnectionType + "]"
                : secretNameWithConnectionType + " SampleLocalAndServerName";
            ExampleTabContents[1] = DisplayServerNameBeforeSecretName
                ? "[SSh " + secretNameWithConnectionType + "]"
                : secretNameWithConnectionType + " SampleMappedName";
            // Entry 0 is also assigned to ExampleTabContent, so its setter raises the notification
            // that updates the displayed preview.
            ExampleTabContents[0] = ExampleTabContent = DisplayServerNameBeforeSecretName
                ? serverName + " - " + secretName + " [SSh]"
                : secretName + " - " + serverName + " [SSh]";
        }
    }
}
