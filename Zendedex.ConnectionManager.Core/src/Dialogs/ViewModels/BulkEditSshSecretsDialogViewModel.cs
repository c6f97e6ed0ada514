/*
 * Runs a dialog that edits shared SSH connection settings across many secrets at once. Prepare
 * maps the request's secrets through AutoMapper into SshSecret objects and wraps each editable
 * setting in a BulkValue built from them. On non-Mac builds, picker container lists are built
 * whose selection setters push into the matching BulkValue. Every raised property change passes
 * through InterceptRaisePropertyChanged, which re-evaluates whether Save may run. SaveChanges
 * checks host name, port and key passphrase in that order and reports only the first failure; on
 * success it calls Save on each BulkValue and returns the secrets in the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Core.Validation;
using Zendedex.ConnectionManager.Core.Validation.Rules;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class BulkEditSshSecretsDialogViewModel : BulkItemsDialogViewModel<SshSecretRequest, SshSecretResponse>
    {
        private string[] characterSets;
        private int[] fontSizes;
        /// <summary>
        /// Null when the request carries no single Secret; otherwise mapped from request.Secret in
        /// Prepare.
        /// </summary>
        private SshSecret secret;
        /// <summary>
        /// Filled in Prepare from request.Secrets; each element's Credentials is replaced on save
        /// when credentials changed.
        /// </summary>
        private List<SshSecret> secrets;
        private readonly IMapper mapper;
        private SecureString securePassphrase;
        private IntContainer selectedFontSizeContainer;
        private StringContainer selectedFontFamilyContainer;
        private StringContainer selectedCharacterSetContainer;
        private readonly IPassphraseFitsPrivateKeyFile passphraseFitsPrivateKeyFile;

        public BulkEditSshSecretsDialogViewModel(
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
            // The validator is taken out of its Owned wrapper once here and kept for every
            // SaveChanges call.
            this.passphraseFitsPrivateKeyFile = passphraseFitsPrivateKeyFile.Value;
            SaveCommand = new MvxCommand(
                SaveChanges,
                () =>
                {
                    // Any changed general field or changed credentials counts as a change.
                    bool hasChanges = ComputerName.HasChanges || Port.HasChanges || SelectedCharacterSet.HasChanges ||
                                      SelectedFont.HasChanges || SelectedFontSize.HasChanges || CredentialsHasChanges;
                    // With key editing on, key and passphrase changes also count, but a non-empty
                    // passphrase needs a non-blank key file: passphrase "abc" with key file "  "
                    // disables Save even if other fields changed, while an empty passphrase leaves
                    // only the change test.
                    if (CanEditPrivateKey)
                    {
                        return (hasChanges || PrivateKeyFile.HasChanges || Passphrase.HasChanges) &&
                               (string.IsNullOrEmpty(Passphrase.Value) || !string.IsNullOrWhiteSpace(PrivateKeyFile.Value));
                    }
                    return hasChanges;
                }
                );
            // Cancel closes without validation and reports Result false.
            CancelCommand = new MvxCommand(CloseDialogAction);
            this.mapper = mapper;
        }

        public override void Prepare(SshSecretRequest request)
        {
            base.Prepare(request);
            // A missing single Secret stays null, so the BulkValues below receive null for it.
            secret = request.Secret == null ? null : mapper.Map<SshSecret>(request.Secret);
            secrets = request.Secrets.Select(s => mapper.Map<SshSecret>(s)).ToList();
            // Credentials are seeded from the same mapped objects the BulkValues use, so
            // GetCredentials later works on matching data.
            SetCredentials(secret?.Credentials, secrets.Select(secret => secret.Credentials).ToList());
            
            ComputerName = new BulkValue<SshSecret, string>(this, secret, secrets, nameof(ComputerName), false, true);
            Port = new BulkValue<SshSecret, string>(this, secret, secrets, nameof(Port), false);
            SelectedCharacterSet = new BulkValue<SshSecret, string>(this, secret, secrets, nameof(SelectedCharacterSet), false, false, false);
            SelectedFont = new BulkValue<SshSecret, string>(this, secret, secrets, nameof(SelectedFont), false, false, false);
            SelectedFontSize = new BulkValue<SshSecret, int?>(this, secret, secrets, nameof(SelectedFontSize), false);
            PrivateKeyFile = new BulkValue<SshSecret, string>(this, secret, secrets, nameof(PrivateKeyFile), true);
            // Passphrase is the only field built with allowNull set.
            Passphrase = new BulkValue<SshSecret, string>(this, secret, secrets, nameof(Passphrase), true, allowNull: true);
            SetPassphraseCommand = new MvxCommand<SecureString>(PassphraseChanged);

            // Character set names are the display names of the encodings known to the runtime,
            // sorted alphabetically.
            CharacterSets = Encoding.GetEncodings().Select((encoding) => encoding.DisplayName).OrderBy((x) => x).ToArray();
            // Sizes run 1 to 72: index i holds i + 1, so FontSizes[0] is 1 and FontSizes[71] is
            // 72.
            FontSizes = new int[72];
            for (int i = 0; i < 72; i++)
            {
                FontSizes[i] = i + 1;
            }

            // On Mac builds the container lists are never created and stay null.
            if (!appSettings.IsMacApp)
            {
                FetchRemoteFonts();
            }
        }

        /// <summary>
        /// Valid only after Prepare has filled secrets.
        /// </summary>
        public int ConnectionsCount => secrets.Count;
        public IMvxCommand SaveCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }
        public IMvxCommand<SecureString> SetPassphraseCommand { get; private set; }
        public BulkValue<SshSecret, string> ComputerName { get; private set; }
        public BulkValue<SshSecret, string> Port { get; private set; }
        public BulkValue<SshSecret, string> SelectedCharacterSet { get; private set; }
        public BulkValue<SshSecret, string> SelectedFont { get; private set; }
        public BulkValue<SshSecret, int?> SelectedFontSize { get; private set; }
        public BulkValue<SshSecret, string> PrivateKeyFile { get; private set; }
        public BulkValue<SshSecret, string> Passphrase { get; private set; }

        /// <summary>
        /// Set from outside; it widens the Save check and decides whether key file and passphrase
        /// are saved.
        /// </summary>
        public bool CanEditPrivateKey { get; set; }
        public IList<IntContainer> FontSizeContainers { get; private set; }
        public IList<StringContainer> CharacterSetContainers { get; private set; }
        public MvxObservableCollection<StringContainer> FontFamilyContainers { get; set; }

        /// <summary>
        /// Backs a picker on non-Mac builds: the chosen container's Field becomes the bulk font
        /// size, and a null container writes null.
        /// </summary>
        public IntContainer SelectedFontSizeContainer
        {
            get { return selectedFontSizeContainer; }
            set
            {
                selectedFontSizeContainer = value;
                // Raising the change below also refreshes SaveCommand through
                // InterceptRaisePropertyChanged.
                SelectedFontSize.Value = selectedFontSizeContainer?.Field;
                RaisePropertyChanged(nameof(SelectedFontSize));
            }
        }

        /// <summary>
        /// Same pattern as the font size picker, feeding SelectedFont.
        /// </summary>
        public StringContainer SelectedFontFamilyContainer
        {
            get { return selectedFontFamilyContainer; }
            set
            {
                selectedFontFamilyContainer = value;
                SelectedFont.Value = selectedFontFamilyContainer?.Field;
                RaisePropertyChanged(nameof(SelectedFont));
            }
        }
        
        /// <summary>
        /// Same pattern, feeding SelectedCharacterSet.
        /// </summary>
        public StringContainer SelectedCharacterSetContainer
        {
            get { return selectedCharacterSetContainer; }
            set
            {
                selectedCharacterSetContainer = value;
                SelectedCharacterSet.Value = selectedCharacterSetContainer?.Field;
                RaisePropertyChanged(nameof(SelectedCharacterSet));
            }
        }

        /// <summary>
        /// The getter always returns an empty string; the setter turns plain text into a
        /// SecureString and routes it through SecurePassphrase.
        /// </summary>
        public string PassphraseValue
        {
            get { return string.Empty; }
            set
            {
                SecurePassphrase = value.ToSecureString();
            }
        }

        public SecureString SecurePassphrase
        {
            get { return securePassphrase; }
            set
            {
                securePassphrase = value;
                // NetworkCredential unwraps the SecureString into a plain string so Passphrase can
                // track changes and be validated against the key file.
                Passphrase.Value = new System.Net.NetworkCredential(string.Empty, securePassphrase).Password;
                RaisePropertyChanged(nameof(SecurePassphrase));
            }
        }

        public string[] CharacterSets
        {
            get { return characterSets; }
            set
            {
                characterSets = value;
                RaisePropertyChanged(nameof(CharacterSets));
            }
        }

        public int[] FontSizes
        {
            get { return fontSizes; }
            set
            {
                fontSizes = value;
                RaisePropertyChanged(nameof(FontSizes));
            }
        }

        /// <summary>
        /// Builds the picker containers and preselects entries that match the current bulk values.
        /// </summary>
        private void FetchRemoteFonts()
        {
            FontSizeContainers = new List<IntContainer>();
            CharacterSetContainers = new List<StringContainer>();
            FontFamilyContainers = new MvxObservableCollection<StringContainer>();

            // Hooked before any font family is added, so each later change to the collection
            // reselects the entry whose Field equals SelectedFont.Value.
            FontFamilyContainers.CollectionChanged += (s, e) =>
            {
                SelectedFontFamilyContainer = FontFamilyContainers.FirstOrDefault(x => x.Field == SelectedFont.Value);
            };

            CharacterSets.ToList().ForEach(x => CharacterSetContainers.Add(new StringContainer(x)));
            // FirstOrDefault yields null when nothing matches, and the setter then writes null
            // into SelectedCharacterSet.
            SelectedCharacterSetContainer = CharacterSetContainers.FirstOrDefault(x => x.Field == SelectedCharacterSet.Value);

            FontSizes.ToList().ForEach(x => FontSizeContainers.Add(new IntContainer(x)));
            // Same for font size: no matching size sets SelectedFontSize.Value to null.
            SelectedFontSizeContainer = FontSizeContainers.FirstOrDefault(x => x.Field == SelectedFontSize.Value);
        }

        /// <summary>
        /// Target of SetPassphraseCommand, letting a view hand over the passphrase without exposing
        /// plain text in bindings.
        /// </summary>
        private void PassphraseChanged(SecureString securePassphrase)
        {
            SecurePassphrase = securePassphrase;
        }

        protected override async void CloseDialogAction()
        {
            await FinishDialog(new SshSecretResponse()
            {
                Result = false,
            });
        }

        /// <summary>
        /// Every property change refreshes command state; returning NotIntercepted lets the event
        /// still reach listeners.
        /// </summary>
        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(System.ComponentModel.PropertyChangedEventArgs changedArgs)
        {
            UpdateCommands();
            return MvxInpcInterceptionResult.NotIntercepted;
        }

        /// <summary>
        /// Base validation runs against the single mapped secret, which may be null.
        /// </summary>
        protected override ValidationResult ValidateModel(IValidation validation) => validation.Validate(secret);

        protected override void UpdateCommands()
        {
            base.UpdateCommands();
            SaveCommand.RaiseCanExecuteChanged();
        }

        private async void SaveChanges()
        {
            // Null fields skip the host and port checks, and only the first failing check fills
            // errors, so a bad host hides a bad port.
            if (ComputerName.Value != null && !RegexValidations.IsValidHostName(ComputerName.Value))
            {
                errors = new Dictionary<string, List<string>>
                    {
                        {
                            nameof(ComputerName),
                            new List<string>()
                            {
                                localization.GetValidationText("InvalidHostname")
                                    .Replace("{{PropertyName}}", nameof(ComputerName))
                            }
                        }
                    };
            }
            else if (Port.Value != null && RegexValidations.PortRegExpression.Matches(Port.Value).Count == 0)
            {
                // Port fails when the port pattern finds no match at all in the text.
                errors = new Dictionary<string, List<string>>
                    {
                        {
                            nameof(Port),
                            new List<string>()
                            {
                                localization.GetValidationText("MayONLYHaveNumbers")
                                    .Replace("{{PropertyName}}", nameof(Port))
                            }
                        }
                    };
            }
            else if (!passphraseFitsPrivateKeyFile.Validate(PrivateKeyFile.Value, Passphrase.Value))
            {
                // Reached only when host and port pass; checks the current key file and passphrase
                // values as a pair.
                errors = new Dictionary<string, List<string>>
                    {
                        {
                            nameof(Passphrase),
                            new List<string>()
                            {
                                localization.GetValidationText("InvalidPasswordKeyFile")
                            }
                        }
                    };
            }
            else
            {
                errors = null;
            }

            // Each branch stores one key with one message, so ErrorMessage shows that single
            // message.
            HasErrors = errors != null;
            ErrorMessage = HasErrors ? errors.Values.First()[0] : null;

            if (!HasErrors)
            {
                // Base Save runs first, then each BulkValue is saved; key fields are saved only
                // when key editing is enabled.
                Save();
                ComputerName.Save(false);
                Port.Save(false);
                SelectedCharacterSet.Save(false);
                SelectedFont.Save(false);
                SelectedFontSize.Save(false);
                if (CanEditPrivateKey)
                {
                    PrivateKeyFile.Save(false);
                    Passphrase.Save(false);
                }
                // Each secret receives credentials built from its own existing ones; the single
                // secret is used only when secrets is null.
                if (CredentialsHasChanges)
                {
                    if (secrets != null)
                    {
                        foreach (var s in secrets)
                        {
                            s.Credentials = GetCredentials(s.Credentials);
                        }
                    }
                    else
                    {
                        secret.Credentials = GetCredentials(secret.Credentials);
                    }
                }
                // The response returns the edited objects, with Result true marking a confirmed
                // save.
                await FinishDialog(new SshSecretResponse()
                {
                    Result = true,
                    Secret = secret,
                    Secrets = secrets,
                });
            }
        }
    }
}
