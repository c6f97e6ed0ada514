/*
 * Backs the dialog that creates an RDP connection secret. Prepare seeds private fields either from
 * the request's existing Secret (when Edit is true) or from the user's default RdpSettings, and
 * the bound properties then edit those fields. Each property notification passes through
 * InterceptRaisePropertyChanged, which calls UpdateCommands to copy every field back into Secret
 * and re-evaluate SaveCommand. SaveCommand validates that Secret, attaches credentials and closes
 * the dialog with it. CancelCommand, and closing the window, return Result false.
 * CustomizeDrivesCommand opens a nested drive-selection dialog and folds its answer into the
 * tri-state drive-sharing flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CreateRdpSecretDialogViewModel : RepositoryEntityDialogViewModel<RdpSecretRequest, RdpSecretResponse>
    {
        private string _connectionName = "";
        private string _computerName = "";
        private bool _isLocalClipboardEnabled;
        /// <summary>
        /// Tri-state drive sharing: false shares no drives, true shares with no specific drive
        /// list, and null shares the list held in _localDrives.
        /// </summary>
        private bool? _isLocalDrivesEnabled;
        private bool _isLocalSmartCardsEnabled;
        private bool _isLocalPrinterEnabled;
        private WindowsShortcutsMode _shortcutsMode;
        private DesktopSize _desktopSize;
        private ColorDepth _colorDepth;
        private bool _autoExpand;
        private string[] _localDrives;
        private AudioResources _audio;

        /// <summary>
        /// The entity being built or edited. It is assigned in Prepare and overwritten field by
        /// field in UpdateCommands, so it is null until Prepare runs.
        /// </summary>
        protected RdpSecret Secret;
        private IList<DesktopSize> _desktopSizes;
        private bool _recordAudio;
        private IList<ColorDepth> _colorDepths;
        private bool _runAsAdmin;
        private string _port = "";


        public CreateRdpSecretDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings)
            : base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            CustomizeDrivesCommand = new MvxCommand(async () =>
            {
                // Any state other than false counts as sharing when the nested dialog opens, so
                // both true and null open it with sharing switched on.
                var request = new LocalDrivesRequest
                {
                    Drives = _localDrives?.ToList(),
                    ShareDrives = _isLocalDrivesEnabled != false
                };

                var response = await this.navigationService.Navigate<LocalDrivesDialogViewModel, LocalDrivesRequest, LocalDrivesResponse>(request).ConfigureAwait(false);
                // A false Result means the nested dialog was dismissed, so the current drive
                // settings stay untouched.
                if (!response.Result)
                {
                    return;
                }

                _localDrives = response.Drives?.ToArray();
                // Re-derives the tri-state. Sharing with Drives ["C:", "D:"] gives null, sharing
                // with a null or empty list gives true, and not sharing gives false.
                _isLocalDrivesEnabled = response.ShareDrives
                    ? (_localDrives == null || _localDrives.Length == 0 ? (bool?)true : null)
                    : false;
                // The fields are set directly rather than through IsLocalDrivesEnabled, whose
                // setter would discard the drive list just received. The notification still
                // triggers UpdateCommands, so Secret picks up the new drives.
                await RaisePropertyChanged(nameof(IsLocalDrivesEnabled));
            });


            // CanSave is this command's can-execute predicate. It is re-checked whenever
            // UpdateCommands calls RaiseCanExecuteChanged.
            SaveCommand = new MvxCommand(async () =>
            {
                // Validation runs over Secret, which UpdateCommands has kept in step with the
                // fields after each property change.
                ForseValidation();
                if (HasErrors)
                    return;

                // Credentials are attached only here, once validation has passed, rather than in
                // UpdateCommands.
                Secret.Credentials = GetCredentials();

                await FinishDialog(new RdpSecretResponse
                {
                    Secret = Secret,
                    Result = true
                });

            }, CanSave);

            CancelCommand = new MvxCommand(async () =>
            {
                // A cancelled dialog returns no Secret, only a false Result.
                await FinishDialog(new RdpSecretResponse
                {
                    Result = false
                });
            });
        }


        public IMvxCommand SaveCommand { get; set; }
        public IMvxCommand CancelCommand { get; set; }

        public IMvxCommand CustomizeDrivesCommand { get; set; }

        public override void Prepare(RdpSecretRequest request)
        {
            base.Prepare(request);

            Secret = request.Secret;

            // The pickers list every declared enum value. Their private setters raise no change
            // notification, so only bindings made after Prepare see these lists.
            ColorDepths = Enum.GetValues(typeof(ColorDepth)).Cast<ColorDepth>().ToList();
            DesktopSizes = Enum.GetValues(typeof(DesktopSize)).Cast<DesktopSize>().ToList();

            // In create mode the form starts from the user's default RDP settings; in edit mode it
            // starts from the secret being edited.
            var secretToUse = Edit ? Secret : request.UserSettings.RdpSettings;

            // Same mapping as the drives command: sharing on with no drive list gives true,
            // sharing on with a list gives null, and sharing off gives false.
            this._isLocalDrivesEnabled = secretToUse.IsLocalDrivesEnabled
                ? (secretToUse.SharedLocalDrives == null || secretToUse.SharedLocalDrives.Length == 0 ? (bool?)true : null)
                : false;

            // Backing fields are assigned directly, so no notifications fire and UpdateCommands
            // does not run while the form is being seeded.
            _isLocalSmartCardsEnabled = secretToUse.IsLocalSmartCardsEnabled;
            _isLocalClipboardEnabled = secretToUse.IsLocalClipboardEnabled;
            _isLocalPrinterEnabled = secretToUse.IsLocalPrinterEnabled;
            _localDrives = secretToUse.SharedLocalDrives;
            _desktopSize = secretToUse.DesktopSize;
            _colorDepth = secretToUse.ColorDepth;
            _shortcutsMode = secretToUse.ShortcutsMode;
            _recordAudio = secretToUse.IsRecordAudio;
            _computerName = secretToUse.ComputerName;
            _autoExpand = secretToUse.AutoExpand;
            _runAsAdmin = secretToUse.RunAsAdmin;
            _connectionName = secretToUse.Name;
            _audio = secretToUse.Audio;
            _port = secretToUse.Port;
        }

        /// <summary>
        /// Edit selects the seeding source in Prepare, and HasChanges is the last condition of
        /// CanSave. With these defaults the dialog works in create mode and never blocks saving for
        /// lack of changes; a derived class can override either.
        /// </summary>
        protected virtual bool Edit => false;

        protected virtual bool HasChanges => true;

        public string ConnectionName
        {
            get => _connectionName;
            set
            {
                _connectionName = value;
                // The Task returned by RaisePropertyChanged is discarded, so the setter does not
                // wait for it. Every setter below uses the same pattern.
                var _ = RaisePropertyChanged(nameof(ConnectionName));
            }
        }

        public string ComputerName
        {
            get => _computerName;
            set
            {
                _computerName = value;
                var _ = RaisePropertyChanged(nameof(ComputerName));
            }
        }

        public string Port
        {
            get => _port;
            set
            {
                _port = value;
                var _ = RaisePropertyChanged(nameof(Port));
            }
        }

        public IList<DesktopSize> DesktopSizes
        {
            get => _desktopSizes;
            private set => _desktopSizes = value;
        }

        public DesktopSize SelectedDesktopSize
        {
            get => _desktopSize;
            set
            {
                _desktopSize = value;
                var _ = RaisePropertyChanged(nameof(SelectedDesktopSize));
            }
        }

        public bool IsAutoExpand
        {
            get => _autoExpand;
            set
            {
                _autoExpand = value;
                var _ = RaisePropertyChanged(nameof(IsAutoExpand));
            }
        }


        public IList<ColorDepth> ColorDepths
        {
            get => _colorDepths;
            private set => _colorDepths = value;
        }

        public ColorDepth SelectedColorDepth
        {
            get => _colorDepth;
            set
            {
                _colorDepth = value;
                var _ = RaisePropertyChanged(nameof(SelectedColorDepth));
            }
        }

        public bool RunAsAdmin
        {
            get => _runAsAdmin;
            set
            {
                _runAsAdmin = value;
                var _ = RaisePropertyChanged(nameof(RunAsAdmin));
            }
        }

        public bool IsLocalClipboardEnabled
        {
            get => _isLocalClipboardEnabled;
            set
            {
                _isLocalClipboardEnabled = value;
                var _ = RaisePropertyChanged(nameof(IsLocalClipboardEnabled));
            }
        }


        /// <summary>
        /// Here null is a real state meaning "share a chosen drive list", not "unset".
        /// </summary>
        public bool? IsLocalDrivesEnabled
        {
            get => _isLocalDrivesEnabled;

            set
            {
                // Any direct change from the view drops the custom drive list. Picking true, false
                // or null by hand therefore never keeps drives chosen earlier through
                // CustomizeDrivesCommand.
                _localDrives = null;
                _isLocalDrivesEnabled = value;
                var _ = RaisePropertyChanged(nameof(IsLocalDrivesEnabled));
            }
        }

        public bool IsLocalSmartCardsEnabled
        {
            get => _isLocalSmartCardsEnabled;
            set
            {
                _isLocalSmartCardsEnabled = value;
                var _ = RaisePropertyChanged(nameof(IsLocalSmartCardsEnabled));
            }
        }

        public bool IsLocalPrinterEnabled
        {
            get => _isLocalPrinterEnabled;
            set
            {
                _isLocalPrinterEnabled = value;
                var _ = RaisePropertyChanged(nameof(IsLocalPrinterEnabled));
            }
        }

        public WindowsShortcutsMode ShortcutsMode
        {
            get => _shortcutsMode;
            set
            {
                _shortcutsMode = value;
                var _ = RaisePropertyChanged(nameof(ShortcutsMode));
            }
        }

        public AudioResources Audio
        {
            get => _audio;
            set
            {
                _audio = value;
                var _ = RaisePropertyChanged(nameof(Audio));
            }
        }

        public bool IsRecordAudio
        {
            get => _recordAudio;
            set
            {
                _recordAudio = value;
                var _ = RaisePropertyChanged(nameof(IsRecordAudio));
            }
        }

        /// <summary>
        /// Requires a non-blank connection name and computer name, credentials the base class
        /// accepts, and HasChanges. A whitespace-only name such as "  " disables Save.
        /// </summary>
        private bool CanSave()
        {
            return
                !string.IsNullOrWhiteSpace(ConnectionName) &&
                !string.IsNullOrWhiteSpace(ComputerName) &&
                CanSaveCredentials() &&
                HasChanges;
        }

        protected override void UpdateCommands()
        {
            // Guards property notifications that arrive before Prepare has assigned Secret; there
            // is nothing to sync yet.
            if (Secret == null)
            {
                return;
            }

            // Converts the base class's SecurePassword into plain text through NetworkCredential,
            // because Secret stores the password as a string.
            Secret.Password = new NetworkCredential(string.Empty, SecurePassword).Password;
            // Both true and null collapse to true here; the SharedLocalDrives list assigned below
            // tells the two cases apart.
            Secret.IsLocalDrivesEnabled = _isLocalDrivesEnabled != false;
            Secret.IsLocalSmartCardsEnabled = _isLocalSmartCardsEnabled;
            Secret.IsLocalClipboardEnabled = _isLocalClipboardEnabled;
            Secret.IsLocalPrinterEnabled = _isLocalPrinterEnabled;
            Secret.SharedLocalDrives = _localDrives;
            Secret.DesktopSize = _desktopSize;
            Secret.ColorDepth = _colorDepth;
            Secret.ShortcutsMode = _shortcutsMode;
            Secret.IsRecordAudio = _recordAudio;
            Secret.ComputerName = _computerName;
            Secret.AutoExpand = _autoExpand;
            Secret.RunAsAdmin = _runAsAdmin;
            Secret.Name = _connectionName;
            Secret.UserName = UserName;
            Secret.Audio = _audio;
            Secret.Port = _port;

            // The base refresh runs only after Secret is current, and then SaveCommand re-queries
            // CanSave against the updated state.
            base.UpdateCommands();

            this.SaveCommand.RaiseCanExecuteChanged();
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            return validation.Validate(Secret);
        }

        /// <summary>
        /// Every property notification raised on this instance re-syncs Secret and the commands.
        /// Returning NotIntercepted lets the notification proceed as usual.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>
        /// Closing the dialog by any other means is routed through Cancel, so the caller receives
        /// Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommand.Execute();
        }
    }
}
