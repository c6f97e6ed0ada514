/*
 * Backs the dialog that creates or edits an SSH connection secret. Prepare loads the fields from
 * the request's secret when editing, or from the user's default SSH settings otherwise, and builds
 * the font size list, the character set list and the terminal color values. Each property change
 * is intercepted to copy the fields back into Secret and to refresh which commands may run, so
 * after Prepare, Secret mirrors the form. Saving first forces validation, which checks Secret and
 * then whether the passphrase fits the private key file, and then saves the container values and
 * returns the secret. Tunnels are added only after their own validation and a duplicate check, and
 * a text label tracks how many there are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using AutoMapper;
using Autofac.Features.OwnedInstances;
using FluentValidation.Results;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Validation.Rules;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class CreateSshSecretDialogViewModel : RepositoryEntityDialogViewModel<SshSecretRequest, SshSecretResponse>, IValueContainer
    {
        /// <summary>
        /// Sets how many font sizes are offered; Prepare fills FontSizes from 1 up to this value,
        /// so 72 gives sizes 1 through 72.
        /// </summary>
        private const int NumberOfValues = 72; //font size number

        private readonly IPassphraseFitsPrivateKeyFile passphraseFitsPrivateKeyFile;
        private readonly IValidation validation;
        /// <summary>
        /// True while a preset's four colors are being applied, so the color callbacks can tell a
        /// preset update from a manual edit and leave the preset index alone.
        /// </summary>
        private bool selectedPresetIndexChanging;

        protected SshSecret Secret;
        private int _fontsize;
        protected readonly IMapper mapper;
        SecureString securePassphrase;
        SshTerminalColors defaultPresetColors;
        SshTerminalColors presetColors;
        MvxObservableCollection<SshTunnel> tunnels;
        string privateKeyFile;
        string tunnelsCount;
        /// <summary>
        /// The tunnel input fields start as empty strings rather than null because
        /// AddTunnelCommand's can-execute reads their Length.
        /// </summary>
        string localPort = "";
        string computerName = "";
        string destinationServer = "";
        string port = "";
        string destinationPort = "";
        string id = "";
        string selectedCharacterSet = "";
        string selectedFont = "";

        /// <summary>
        /// Holds the IValue items exposed through IValueContainer; Save calls Save on each one, and
        /// can-execute counts any HasChanges among them as a change.
        /// </summary>
        List<IValue> container = new List<IValue>();

        public CreateSshSecretDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IMapper mapper,
            Owned<IPassphraseFitsPrivateKeyFile> passphraseFitsPrivateKeyFile,
            IAppWaitStateManager appWaitStateManager,
            ILocalRepositoryContentManager localSecretManager,
            IAppSettings appSettings) :
            base(navigationService, localization, validation, appWaitStateManager, localSecretManager, appSettings)
        {
            
            this.passphraseFitsPrivateKeyFile = passphraseFitsPrivateKeyFile.Value;
            this.validation = validation;            
            this.mapper = mapper;
            
            // Save runs the base validation first and stops if HasErrors is set; otherwise each
            // container value is saved, the base credentials are attached to Secret, and the
            // dialog finishes with Result true.
            SaveCommand = new MvxCommand(async () =>
            {
                ForseValidation();
                if (!HasErrors)
                {
                    foreach (var value in container)
                    {
                        value.Save();
                    }
                    Secret.Credentials = GetCredentials();
                    await FinishDialog(new SshSecretResponse() { Secret = Secret, Result = true });
                }
            }, () =>
                        {
                            // Can-execute is false when a passphrase is set without a key file,
                            // when ConnectionName or ComputerName is blank, or when the base says
                            // credentials can't be saved. Otherwise it is true if any container
                            // value changed or HasChanges holds, and HasChanges is true here
                            // unless a derived type overrides it.
                            bool dirty = false;
                            foreach (IValue value in container)
                            {
                                dirty |= value.HasChanges;
                            }
                            return ((SecurePassphrase?.Length > 0 && string.IsNullOrWhiteSpace(privateKeyFile)) ||
                            string.IsNullOrWhiteSpace(ConnectionName) ||
                            string.IsNullOrWhiteSpace(ComputerName) ||
                            !CanSaveCredentials())
                            ? false : 
                            (dirty || HasChanges);
                        }
            );

            // Cancel returns a response with no secret and Result false.
            CancelCommand = new MvxCommand(async () => { await FinishDialog(new SshSecretResponse() { Result = false }); });
            AddTunnelCommand = new MvxCommand(AddTunnel, () =>
            {
                // Adding a tunnel needs all three tunnel fields to be non-empty; UpdateCommands
                // re-evaluates this after every property change.
                return LocalPort.Length > 0 && DestinationPort.Length > 0 && DestinationServer.Length > 0;
            });
            RemoveTunnelCommand = new MvxCommand<SshTunnel>(RemoveTunnel);
            // The view hands over the passphrase as a SecureString; the setter raises a property
            // change, and that change copies the passphrase into Secret.
            SetPassphraseCommand = new MvxCommand<SecureString>((value) =>
            {
                SecurePassphrase = value;
            });
        }

        public IMvxCommand SaveCommand { get; private set; }

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand AddTunnelCommand { get; private set; }
        public IMvxCommand RemoveTunnelCommand { get; private set; }
        public IMvxCommand<SecureString> SetPassphraseCommand { get; private set; }

        public List<IValue> Container => container;

        public override void Prepare(SshSecretRequest request)
        {
            base.Prepare(request);
            Secret = request.Secret;
            // In edit mode the stored secret is the source; otherwise a new secret starts from the
            // user's default SSH settings.
            var effectiveSshSecret = Edit ? Secret : request.UserSettings.SshSettings;
            
            // AutoMapper builds a separate SshTerminalColors instance, so later changes to the
            // defaults here leave the user settings object untouched.
            defaultPresetColors = mapper.Map<SshTerminalColors>(request.UserSettings.SshSettings.TerminalColors);//used if custom colors are not used
            // Stored colors are used only when editing a secret that has its own; a new secret, or
            // one with null colors, starts from the defaults.
            this.presetColors = Edit && effectiveSshSecret.TerminalColors != null ? effectiveSshSecret.TerminalColors : defaultPresetColors;

            // Offers the display names of every encoding the runtime reports, sorted
            // alphabetically.
            CharacterSets = Encoding.GetEncodings().Select(info => info.DisplayName).OrderBy(characterSet => characterSet).ToArray();

            // Custom colors start switched on only for an edited secret that already has colors;
            // toggling them runs OnCustomColorsChanged.
            CustomColors = new Value<SshTerminalColors, bool>(this, nameof(CustomColors), Edit && effectiveSshSecret.TerminalColors != null, OnCustomColorsChanged);
            // Built on the default colors with no change callback; OnCustomColorsChanged reads its
            // Index to reset the visible preset.
            DefaultPresetColors = new ContainerValue<SshTerminalColors, string>(appSettings.IsMacApp, this, nameof(SshTerminalColors.PresetColors), defaultPresetColors, SshTerminalColors.PresetNames.ToList(), true, null, null);
            // Picking index 0 (custom) keeps the current colors. An index i above 0 applies
            // Presets[i - 1], so index 3 applies Presets[2], and a negative index applies the
            // defaults. The flag stops the color callbacks below from forcing the index back to 0
            // while the four colors are being set.
            PresetColors = new ContainerValue<SshTerminalColors, string>(appSettings.IsMacApp, this, nameof(SshTerminalColors.PresetColors), presetColors, SshTerminalColors.PresetNames.ToList(), true, new Action<int>(i =>
            {
                if (i != 0)
                {
                    selectedPresetIndexChanging = true;
                    var preset = (i > 0) ? SshTerminalColors.Presets[i - 1] : defaultPresetColors;
                    BackgroundColor.V = preset.BackgroundColor;
                    ForegroundColor.V = preset.ForegroundColor;
                    UnderlinedColor.V = preset.UnderlinedColor;
                    BoldColor.V = preset.BoldColor;
                    selectedPresetIndexChanging = false;
                }
            }), null);

            // Any change to this color that is not part of applying a preset switches the preset
            // list to custom (index 0); the other three colors follow the same rule.
            BackgroundColor = new Value<SshTerminalColors, string>(this, nameof(BackgroundColor), presetColors, c =>
            {
                if (!selectedPresetIndexChanging)//user is manuall changing value (not update from preset)
                    PresetColors.Index = 0;//set to custom
            }
            );

            ForegroundColor = new Value<SshTerminalColors, string>(this, nameof(ForegroundColor), presetColors, c =>
            {
                if (!selectedPresetIndexChanging)//user is manuall changing value (not update from preset)
                    PresetColors.Index = 0;//set to custom
            }
            );

            UnderlinedColor = new Value<SshTerminalColors, string>(this, nameof(UnderlinedColor), presetColors, c =>
            {
                if (!selectedPresetIndexChanging)//user is manuall changing value (not update from preset)
                    PresetColors.Index = 0;//set to custom
            }
            );

            BoldColor = new Value<SshTerminalColors, string>(this, nameof(BoldColor), presetColors, c =>
            {
                if (!selectedPresetIndexChanging)//user is manuall changing value (not update from preset)
                    PresetColors.Index = 0;//set to custom
            }
            );

            // Copies the source tunnels into a new observable collection, so adding or removing
            // tunnels in the dialog doesn't change the source list.
            tunnels = new MvxObservableCollection<SshTunnel>(effectiveSshSecret.Tunnels);
            // The passphrase is held only as a SecureString here and is turned back into plain
            // text in UpdateCommands.
            securePassphrase = effectiveSshSecret.Passphrase.ToSecureString();
            selectedCharacterSet = effectiveSshSecret.CharacterSet;
            privateKeyFile = effectiveSshSecret.PrivateKeyFile;
            _fontsize = effectiveSshSecret.FontSize;
            computerName = effectiveSshSecret.ComputerName;

            // Each FontSizes[i] is i + 1, so the list runs from 1 to NumberOfValues.
            FontSizes = new int[NumberOfValues];
            id = effectiveSshSecret.Name;
            selectedFont = effectiveSshSecret.Font;
            port = effectiveSshSecret.Port;
            for (int i = 0; i < NumberOfValues; i++)
            {
                FontSizes[i] = i + 1;
            }

            // The TunnelsCount setter ignores the value it gets and rebuilds the label from
            // Tunnels, so assigning null just refreshes it.
            TunnelsCount = null;
        }

        /// <summary>
        /// False here, so Prepare reads the user's default settings; a derived type that returns
        /// true loads and edits request.Secret instead.
        /// </summary>
        protected virtual bool Edit => false;

        protected virtual bool HasChanges => true;

        public string ConnectionName
        {
            get => id;
            set
            {
                id = value;
                RaisePropertyChanged(nameof(ConnectionName));
            }
        }
        public string ComputerName
        {
            get => computerName;
            set
            {
                computerName = value;
                var task = RaisePropertyChanged(nameof(ComputerName));
            }
        }

        public string Port
        {
            get => port;
            set
            {
                port = value;
                var task = RaisePropertyChanged(nameof(Port));
            }
        }

        public string[] CharacterSets { get; private set; }

        public string SelectedCharacterSet
        {
            get => selectedCharacterSet;
            set
            {
                selectedCharacterSet = value;
                var task = RaisePropertyChanged(nameof(SelectedCharacterSet));
            }
        }

        public string SelectedFont
        {
            get => selectedFont;
            set
            {
                selectedFont = value;
                RaisePropertyChanged(nameof(SelectedFont));
            }
        }

        public int[] FontSizes { get; private set; }

        public int SelectedFontSize
        {
            get => _fontsize;
            set
            {
                _fontsize = value;
                var task = RaisePropertyChanged(nameof(SelectedFontSize));
            }
        }

        public Value<SshTerminalColors, bool> CustomColors { get; private set; }
        private ContainerValue<SshTerminalColors, string> DefaultPresetColors { get; set; }
        public ContainerValue<SshTerminalColors, string> PresetColors { get; private set; }        
        public Value<SshTerminalColors, string> BackgroundColor { get; private set; }
        public Value<SshTerminalColors, string> ForegroundColor { get; private set; }
        public Value<SshTerminalColors, string> BoldColor { get; private set; }
        public Value<SshTerminalColors, string> UnderlinedColor { get; private set; }

        public string PrivateKeyFile
        {
            get => privateKeyFile;
            set
            {
                privateKeyFile = value;
                RaisePropertyChanged(nameof(PrivateKeyFile));
            }
        }

        public SecureString SecurePassphrase
        {
            get => securePassphrase;
            set
            {
                securePassphrase = value;
                RaisePropertyChanged(nameof(SecurePassphrase));
            }
        }

        /// <summary>
        /// Write-only in practice: the getter always returns an empty string, so the plain
        /// passphrase is never read back, and the setter stores the value as a SecureString. The
        /// passphrase validation failure is also keyed on this property's name.
        /// </summary>
        public string Passphrase
        {
            get { return ""; }
            set
            {
                SecurePassphrase = value.ToSecureString();
            }
        }

        public string TunnelsCount
        {
            get
            {
                return tunnelsCount;
            }
            set
            {
                // Builds the text as the count followed by a word, so 1 tunnel uses the SshTunnel
                // text while 0 or 2 tunnels use SshTunnels.
                tunnelsCount = $"{Tunnels.Count.ToString()} " +
                    $"{TextSource.GetText(Tunnels.Count != 1 ? $"{LanguageConstants.SshTunnels}" : $"{LanguageConstants.SshTunnel}")}";
                var task = RaisePropertyChanged(nameof(TunnelsCount));
            }
        }

        public MvxObservableCollection<SshTunnel> Tunnels
        {
            get => tunnels;
            set
            {
                tunnels = value;
                var task = RaisePropertyChanged(nameof(Tunnels));
            }
        }

        public string LocalPort
        {
            get => localPort;
            set
            {
                localPort = value;
                var task = RaisePropertyChanged(nameof(LocalPort));
            }
        }

        public string DestinationServer
        {
            get => destinationServer;
            set
            {
                destinationServer = value;
                var task = RaisePropertyChanged(nameof(DestinationServer));
            }
        }

        public string DestinationPort
        {
            get => destinationPort;
            set
            {
                destinationPort = value;
                var task = RaisePropertyChanged(nameof(DestinationPort));
            }
        }

        /// <summary>
        /// Does nothing until Prepare has set Secret, because property changes can be raised before
        /// that.
        /// </summary>
        protected override void UpdateCommands()
        {
            if (Secret == null)
            {
                return;
            }

            // NetworkCredential turns the SecureStrings back into plain strings for the secret.
            Secret.Passphrase = new NetworkCredential(string.Empty, securePassphrase).Password;
            Secret.Password = new NetworkCredential(string.Empty, SecurePassword).Password;
            Secret.CharacterSet = selectedCharacterSet;
            Secret.PrivateKeyFile = privateKeyFile;
            Secret.FontSize = _fontsize;
            Secret.ComputerName = computerName;
            // Takes a fresh list of the tunnels on each call, so Secret.Tunnels is replaced rather
            // than shared with the observable collection.
            Secret.Tunnels = tunnels.ToList();
            Secret.Name = id;
            Secret.Font = selectedFont;
            Secret.UserName = UserName;
            Secret.Port = port;

            // Command states are refreshed only after Secret has been updated, since the
            // validation and checks read from it.
            base.UpdateCommands();
            SaveCommand.RaiseCanExecuteChanged();
            AddTunnelCommand.RaiseCanExecuteChanged();
        }

        protected override ValidationResult ValidateModel(IValidation validation)
        {
            // The passphrase check runs only when the secret passes the general rules; if it
            // fails, its single failure keyed on Passphrase replaces the whole result.
            var result = validation.Validate(Secret);

            if (result.IsValid)
            {
                if (!passphraseFitsPrivateKeyFile.Validate(Secret.PrivateKeyFile, Secret.Passphrase))
                {                    
                        var failures = new List<ValidationFailure>
                        {
                           new ValidationFailure(nameof(Passphrase), TextSource.GetText(LanguageConstants.PassPhraseCorrect))
                        };
                        result = new ValidationResult(failures);  
                }

            }

            return result;
        }

        /// <summary>
        /// Every property change passes through here, which keeps Secret and the command states in
        /// step with the form; NotHandled lets the normal notification go ahead.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotHandled;
        }

        /// <summary>
        /// Closing the dialog any other way takes the cancel path and returns Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommand.Execute();
        }

        private void AddTunnel()
        {
            var newTunnel = new SshTunnel()
            {
                DestinationPort = DestinationPort,
                LocalPort = LocalPort,
                DestinationServer = DestinationServer
            };

            // Validation errors come first, and the first one becomes ErrorMessage. A valid tunnel
            // that the list already contains gets the duplicate message; otherwise ErrorMessage is
            // empty and the tunnel is added.
            var result = validation.Validate(newTunnel);

            ErrorMessage = !result.IsValid ? result.Errors[0].ErrorMessage :
                tunnels.Contains(newTunnel) ? localization.GetValidationText(LanguageConstants.TunnelExistMessage) : string.Empty;

            HasErrors = !string.IsNullOrEmpty(ErrorMessage);

            if (!HasErrors)
            {
                Tunnels.Add(newTunnel);
                TunnelsCount = null;
            }
        }

        private void RemoveTunnel(SshTunnel arg)
        {
            // Removes the given tunnel and refreshes the count label; a tunnel that is not in the
            // list leaves the collection unchanged.
            Tunnels.Remove(arg);
            TunnelsCount = null;
        }

        /// <summary>
        /// Applies the colors of the preset at the given index (0 is custom and keeps the current
        /// colors; a negative index gives the defaults), as choosing it in the list does.
        /// </summary>
        private void SelectedPresetIndexChanged(int i)
        {
            if (i == 0)
                return;
            selectedPresetIndexChanging = true;
            var preset = (i > 0) ? SshTerminalColors.Presets[i - 1] : defaultPresetColors;
            BackgroundColor.V = preset.BackgroundColor;
            ForegroundColor.V = preset.ForegroundColor;
            UnderlinedColor.V = preset.UnderlinedColor;
            BoldColor.V = preset.BoldColor;
            selectedPresetIndexChanging = false;
        }

        private void OnCustomColorsChanged(bool customColors)
        {
            // Sets the preset list to DefaultPresetColors' index and applies that preset's colors.
            // The secret then gets presetColors when custom colors are on, or null when they are
            // off.
            SelectedPresetIndexChanged(PresetColors.Index = DefaultPresetColors.Index);
            Secret.TerminalColors = customColors ? presetColors : null;
        }
    }
}
