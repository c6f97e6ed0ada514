namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    using MvvmCross.Commands;
    using MvvmCross.Navigation;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Security;
    using Core.Localization;
    using Core.Managers;
    using Core.ViewModels.Navigation;
    using Common.Interfaces;
    using Common.Models;
    using Common.Models.Security;
    using Interactions;
    using Utils;

    /// <summary>
    /// Allows the editing of the fields of secrets and connections
    /// </summary>
    /// <typeparam name="TRequest">The secret servers folder contents</typeparam>
    public abstract class BulkItemsDialogViewModel<TRequest, TResponse> : DialogWithValidationViewModelBase<TRequest, TResponse> where TRequest : RepositoryEntityRequest
    {
        #region Fields

        /// <summary>
        /// The application settings.
        /// </summary>
        protected readonly IAppSettings appSettings;

        /// <summary>
        /// The local repository content manager
        /// </summary>
        private readonly ILocalRepositoryContentManager localSecretManager;

        /// <summary>
        /// Marks the credentials as edit-able.
        /// </summary>
        private bool editCredentials;

        /// <summary>
        /// The secure password.
        /// </summary>
        private SecureString securePassword;

        /// <summary>
        /// Defines whether saving secret server connection credentials for local secrets is allowed.
        /// </summary>
        private bool disableStoreCredentials;

        /// <summary>
        /// The current client credentials.
        /// </summary>
        private EmbededCredentials currentClientCredentials;

        /// <summary>
        /// The embeded credentials type.
        /// </summary>
        private EnumContainer<CredentialsType> embededCredentialsType;

        /// <summary>
        /// Connection for a secret via the secret server (explicit credentials).
        /// </summary>
        private BulkValue<SecretServerCredentials, string> secretRepositoryId;

        /// <summary>
        /// Inherited credentials from a parent.
        /// </summary>
        private InheritedCredentials inheritedCredentials = new InheritedCredentials();

        /// <summary>
        /// The selected credentials type.
        /// </summary>
        private BulkValue<Credentials, CredentialsType?> credentialType;

        /// <summary>
        /// The current secret credentials.
        /// </summary>
        private SecretServerCredentials currentSecretCredentials = new SecretServerCredentials();

        /// <summary>
        /// Connection for a secret via the secret server (explicit credentials).
        /// </summary>
        private BulkValue<SecretServerCredentials, string> secretName;

        /// <summary>
        /// Connection for a secret via the secret server (explicit credentials).
        /// </summary>
        private BulkValue<SecretServerCredentials, string> secretId;

        /// <summary>
        /// The embeded credentials.
        /// </summary>
        private BulkValue<EmbededCredentials, string> username;

        /// <summary>
        /// The embeded credentials.
        /// </summary>
        private BulkValue<EmbededCredentials, string> password;

        /// <summary>
        /// The set password command.
        /// </summary>
        private IMvxCommand<SecureString> setPasswordCommand;

        /// <summary>
        /// The select secret command.
        /// </summary>
        private IMvxCommand selectSecretCommand;

        /// <summary>
        /// The selected secret.
        /// </summary>
        private SecretViewModel selectedSecret;

        /// <summary>
        /// The parent folder connection credentials header.
        /// </summary>
        private string parentFolderCredentialsHeader;

        /// <summary>
        /// The parent folder connection credentials value.
        /// </summary>
        private string parentFolderCredentialsValue;

        /// <summary>
        /// The parent folder connection credentials path.
        /// </summary>
        private string parentFolderCredentialsPath;

        /// <summary>
        /// The secret repository id value.
        /// </summary>
        private string secretRepositoryIdValue;

        /// <summary>
        /// The connection credentials types collection.
        /// </summary>
        private IList<EnumContainer<CredentialsType>> connectionCredentials;

        #endregion

        #region Constructor

        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="localization">The localization.</param>
        /// <param name="validation">The validation.</param>
        /// <param name="appWaitStateManager">The application wait state manager.</param>
        /// <param name="localSecretManager">The local repository content manager.</param>
        /// <param name="appSettings">the application settings.</param>
        public BulkItemsDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings) : base(navigationService, localization, validation, appWaitStateManager)
        {
            this.appSettings = appSettings;
            this.localSecretManager = localSecretManager;
            // The command takes a bool reset flag: true clears the chosen secret without opening
            // the picker.
            SelectSecretCommand = new MvxCommand<bool>(UpdateSecretServerSecretCommand);
            SetPasswordCommand = new MvxCommand<SecureString>(position =>
            SecurePassword = position);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the secret repository id.
        /// </summary>
        public BulkValue<SecretServerCredentials, string> SecretRepositoryId
        {
            get => secretRepositoryId;
            private set => secretRepositoryId = value;
        }

        /// <summary>
        /// Gets the selected credentials type.
        /// </summary>
        public BulkValue<Credentials, CredentialsType?> CredentialType
        {
            get => credentialType;
            private set => credentialType = value;
        }

        /// <summary>
        /// The secret name.
        /// </summary>
        public BulkValue<SecretServerCredentials, string> SecretName
        {
            get => secretName;
            private set => secretName = value;
        }

        /// <summary>
        /// The secret id.
        /// </summary>
        public BulkValue<SecretServerCredentials, string> SecretId
        {
            get => secretId;
            private set => secretId = value;
        }

        /// <summary>
        /// The embeded credential username.
        /// </summary>
        public BulkValue<EmbededCredentials, string> UserName
        {
            get => username;
            private set => username = value;
        }


        /// <summary>
        /// Gets the embeded password.
        /// </summary>
        public BulkValue<EmbededCredentials, string> Password
        {
            get => password;
            private set => password = value;
        }

        /// <summary>
        /// Gets the set password command.
        /// </summary>
        /// <value>
        /// The set password command.
        /// </value>
        public IMvxCommand<SecureString> SetPasswordCommand
        {
            get => setPasswordCommand;
            private set => setPasswordCommand = value;
        }

        /// <summary>
        /// Gets the select secret command.
        /// </summary>
        /// <value>
        /// The select secret command.
        /// </value>
        public IMvxCommand SelectSecretCommand
        {
            get => selectSecretCommand;
            private set => selectSecretCommand = value;
        }

        /// <summary>
        /// The selected secret.
        /// </summary>
        public SecretViewModel SelectedSecret
        {
            get => selectedSecret;
            private set => selectedSecret = value;
        }

        /// <summary>
        /// The parent folder connection credentials header.
        /// </summary>
        public string ParentFolderCredentialsHeader
        {
            get => parentFolderCredentialsHeader;
            set => parentFolderCredentialsHeader = value;
        }

        /// <summary>
        /// The parent folder connection credentials value.
        /// </summary>
        public string ParentFolderCredentialsValue
        {
            get => parentFolderCredentialsValue;
            set => parentFolderCredentialsValue = value;
        }

        /// <summary>
        /// The parent folder connection credentials path.
        /// </summary>
        public string ParentFolderCredentialsPath
        {
            get => parentFolderCredentialsPath;
            set => parentFolderCredentialsPath = value;
        }

        /// <summary>
        /// The secret repository id value.
        /// </summary>
        public string SecretRepositoryIdValue
        {
            get => secretRepositoryIdValue;
            set => secretRepositoryIdValue = value;
        }

        /// <summary>
        /// Defines whether saving secret server connection credentials for local secrets is allowed.
        /// </summary>
        public bool DisableStoreCredentials
        {
            get => disableStoreCredentials;
            set => disableStoreCredentials = value;
        }

        /// <summary>
        /// Gets or sets the flag indicating whether the fields can be edited.
        /// </summary>
        public bool EditCredentials
        {
            get => editCredentials;
            set
            {
                editCredentials = value;
                RaisePropertyChanged(() => IsVisible);
                RaisePropertyChanged(() => IsEditable);
            }
        }

        /// <summary>
        /// The credential fields are shown while the credentials are being edited.
        /// </summary>
        public bool IsVisible => EditCredentials;

        /// <summary>
        /// The credential fields can be typed into while editing and the chosen type has fields
        /// (typed-in user and password, or a picked vault secret).
        /// </summary>
        public bool IsEditable => EditCredentials && (CredentialType?.Value == CredentialsType.Embeded || CredentialType?.Value == CredentialsType.Explicit);

        /// <summary>
        /// Where the chosen credentials come from: the parent folder's path when inherited, the
        /// picked vault secret's name when explicit.
        /// </summary>
        public string SelectedConnectionSecretPath =>
            CredentialType?.Value == CredentialsType.Inherited ? ParentFolderCredentialsPath
            : CredentialType?.Value == CredentialsType.Explicit ? SecretName?.Value : null;

        /// <summary>
        /// The secure password.
        /// </summary>
        public SecureString SecurePassword
        {
            get => securePassword;
            set
            {
                securePassword = value;
                // The secure string is converted to plain text for the bulk Password value, which
                // is what GetCredentials and Save read; Password must already exist, so
                // SetCredentials has to run first.
                Password.Value = new NetworkCredential(string.Empty, SecurePassword).Password;
                RaisePropertyChanged(() => PasswordValue);
            }
        }

        /// <summary>
        /// The connection credentials types collection.
        /// </summary>
        public IList<EnumContainer<CredentialsType>> ConnectionCredentials
        {
            get => connectionCredentials;
            set => connectionCredentials = value;
        }

        /// <summary>
        /// The selected credentials type.
        /// </summary>
        public EnumContainer<CredentialsType> SelectedCredentialsType
        {
            get => embededCredentialsType;
            set
            {
                embededCredentialsType = value;
                CredentialType.Value = embededCredentialsType?.Field;
                this.RaisePropertyChanged(() => IsEditable);
                RaisePropertyChanged(() => SelectedConnectionSecretPath);
            }
        }

        /// <summary>
        /// The password value
        /// </summary>
        public string PasswordValue
        {
            // The getter always returns an empty string so the plain password is never read back
            // into the view; only the setter carries the value.
            get => "";
            set => SecurePassword = value.ToSecureString();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Prepares the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        public override async void Prepare(TRequest request)
        {
            base.Prepare(request);

            // The appSettings flag is inverted here, so true means storing is disabled.
            DisableStoreCredentials = !appSettings.IsSavingCredentialsForLocalSecretsAllowed;
            
            //get the credentials of the parent folder, if any
            Credentials explicitCredentials = null;
            SecretFolder sourceFolder = null;

            if (request.ParentFolder != null)
            {
                //get inherited or embeded credentials 
                if (request.ParentFolder.Credentials == null || request.ParentFolder.Credentials.CredentialsType == CredentialsType.Inherited)
                {
                    var parent = await localSecretManager.GetParentCredentialsInheritedFrom(request.ParentFolder);
                    // An ancestor with no credentials leaves both locals null, which leads to the
                    // label branch below.
                    if (parent?.Credentials != null)
                    {
                        explicitCredentials = parent.Credentials;
                        sourceFolder = parent;
                    }
                }
                else
                {
                    explicitCredentials = request.ParentFolder.Credentials;
                    sourceFolder = request.ParentFolder;
                }
            }
            
                
            // sourceFolder is non-null whenever explicitCredentials is, because both are set
            // together; when neither the parent nor any ancestor supplied credentials, a label is
            // shown, chosen by whether the items sit in different parent folders.
            ParentFolderCredentialsPath = explicitCredentials != null ? sourceFolder.FullPath : TextSource.GetText(request.DifferentParentFolders ? "secret_editor_dialog.bulk_edit_items.source_parent__folder_credential.{0:root_label}" : "secret_editor_dialog.bulk_edit_items.source_parent__folder_credential.{0:multiple_folders_label}");

            if (explicitCredentials is EmbededCredentials embededCredentials)
            {
                ParentFolderCredentialsHeader = TextSource.GetText("secret_editor_dialog.bulk_edit_items.source_parent__folder_credential.type.{0:username_label}");
                ParentFolderCredentialsValue = embededCredentials.UserName;
            }
            else if (explicitCredentials is SecretServerCredentials secretServerCredentials)
            {
                ParentFolderCredentialsHeader = TextSource.GetText("secret_editor_dialog.bulk_edit_items.source_parent__folder_credential.type.{0:secret_label}");
                SecretRepositoryIdValue = secretServerCredentials.SecretRepositoryId;
                ParentFolderCredentialsValue = secretServerCredentials.SecretName;
            }
        }

        #endregion

        #region Secret Secret Server secret

        /// <summary>
        /// Sets the secret server connection credentials..
        /// </summary>
        private async void UpdateSecretServerSecretCommand(bool reset = false)
        {
            // With reset set, no dialog opens and the fields below are cleared to null; otherwise
            // the picker result is applied only when the user confirmed it.
            var response = reset ? null : await navigationService.Navigate<SelectSecretServerSecretDialogViewModel, DummyRequest, SelectSecretServerSecretResponse>(new DummyRequest());

            if ((response != null && response.Result) || reset)
            {
                SelectedSecret = response?.SelectedSecret;
                SecretId.Value = SelectedSecret?.Id;
                SecretName.Value = SelectedSecret?.Name;
                SecretRepositoryId.Value = SelectedSecret?.RepositoryId;
                // The vault address is written straight into the shared working copy, not through
                // a bulk value, so it applies to every item that receives
                // currentSecretCredentials.
                currentSecretCredentials.SecretServerUrl = response?.SelectedSecretSecretServerUrl;
            }

            // Runs even when the dialog was cancelled, so command states are refreshed in every
            // case.
            UpdateCommands();
        }
        
        #endregion

        #region Private Methods
        /// <summary>
        /// Sets the credentials.
        /// </summary>
        /// <param name="one">The one.</param>
        /// <param name="many">The many.</param>
        protected void SetCredentials(Credentials one, List<Credentials> many)
        {
            // The working copy for typed-in credentials is always non-null, so GetCredentials can
            // hand it back for items that were not embedded before; a fresh instance is used when
            // the single item holds another credentials type.
            currentClientCredentials = one as EmbededCredentials ?? new EmbededCredentials();
            // This local shadows the field: when the single item already holds vault credentials
            // those are bound, otherwise the shared field instance that Save and the secret picker
            // write into.
            SecretServerCredentials currentSecretCredentials = one as SecretServerCredentials ?? this.currentSecretCredentials;

            // CredentialType binds to the embedded working copy, not to the incoming credentials,
            // and falls back to CredentialsType.None; the list of many is still the source for the
            // bulk comparison.
            CredentialType = new BulkValue<Credentials, CredentialsType?>(this, currentClientCredentials, many, "Credential Type", true, false, true, false, CredentialsType.None);
            // Each item of many that is not of the matching subtype becomes a null entry here, so
            // the lists keep the same length and order as many.
            List<EmbededCredentials> embededCredentials = many.Select(c => c as EmbededCredentials).ToList();
            List<SecretServerCredentials> secretServerCredentials = many.Select(c => c as SecretServerCredentials).ToList();
            UserName = new BulkValue<EmbededCredentials, string>(this, currentClientCredentials, embededCredentials, "User Name", true, false, true, false, null);
            Password = new BulkValue<EmbededCredentials, string>(this, currentClientCredentials, embededCredentials, "Password", true, false, true, true, null);
            SecretName = new BulkValue<SecretServerCredentials, string>(this, currentSecretCredentials, secretServerCredentials, "Secret Name", true, false, true, false, null);
            SecretId = new BulkValue<SecretServerCredentials, string>(this, currentSecretCredentials, secretServerCredentials, "Secret Id", true, false, true, false, null);
            SecretRepositoryId = new BulkValue<SecretServerCredentials, string>(this, currentSecretCredentials, secretServerCredentials, "Secret Repository Id", true, false, true, false, null);
            // Prepare must run before this method, because it is the only place that fills
            // SecretRepositoryIdValue from a parent folder holding vault credentials; otherwise
            // null is written.
            SecretRepositoryId.Value = SecretRepositoryIdValue;

            ConnectionCredentials = new List<EnumContainer<CredentialsType>>();
            // Every CredentialsType member is offered, including None, in declaration order.
            Enum.GetValues(typeof(CredentialsType)).Cast<CredentialsType?>().ToList().ForEach(c => ConnectionCredentials.Add(new EnumContainer<CredentialsType>(c)));
            // This goes through the property setter, which also writes CredentialType.Value back
            // and raises IsEditable, so the selection and the bulk value stay in step; null when
            // no member matches.
            SelectedCredentialsType = ConnectionCredentials.FirstOrDefault(c => c.Field == CredentialType.Value);

            RaisePropertyChanged(() => SelectedConnectionSecretPath);
        }
        
        /// <summary>
        /// Sets the credentials back, according to provided credential type
        /// </summary>
        protected Credentials GetCredentials(Credentials credentials)
        {
            switch (CredentialType.Value)
            {
                case CredentialsType.Embeded:
                    // An item that was not embedded before receives the shared working copy, so
                    // every such item ends up with the same instance.
                    if (credentials == null || credentials.CredentialsType != CredentialsType.Embeded)
                    {
                        return currentClientCredentials;
                    }

                    //update credentials
                    if (UserName.HasChanges)
                    {
                        (credentials as EmbededCredentials).UserName = UserName.Value;
                    }

                    if (Password.HasChanges)
                    {
                        (credentials as EmbededCredentials).Password = Password.Value;
                    }

                    // Only the fields the user changed are written, so values that differed
                    // between items stay as they were.
                    return credentials;
                
                case CredentialsType.Inherited:
                    // Every item switched to inheritance gets the same shared InheritedCredentials
                    // instance.
                    return inheritedCredentials;
                    
                case CredentialsType.Explicit:
                    // The existing vault credentials are kept only when both the secret id and the
                    // repository id still match; any difference swaps in the shared working copy.
                    return credentials != null && credentials.CredentialsType == CredentialsType.Explicit
                        && SecretId.Value == (credentials as SecretServerCredentials).SecretId
                        && SecretRepositoryId.Value == (credentials as SecretServerCredentials).SecretRepositoryId
                        ? credentials : currentSecretCredentials;
            }

            // Reached for None and for a null type, so callers must handle a null result.
            return null;
        }

        /// <summary>
        /// Indicates whether connection credentials have been edited
        /// </summary>
        protected bool CredentialsHasChanges
        {
            get
            {
                // With editing off, nothing counts as changed, whatever the bulk values hold.
                if (!EditCredentials)
                {
                    return false;
                }

                if (CredentialType.HasChanges)
                {
                    switch (CredentialType.Value)
                    {
                        case CredentialsType.Explicit:
                            // Switching to vault credentials counts as a change only once a secret
                            // is chosen, so a type switch with no secret selected is not saved.
                            return !string.IsNullOrWhiteSpace(SecretId.Value);
                        default:
                            return true;
                    }
                }

                switch (CredentialType.Value)
                {
                    case CredentialsType.Embeded:
                        // Same type as before: only field edits count; for Inherited or None there
                        // is nothing further to compare.
                        return UserName.HasChanges || Password.HasChanges;
                    
                    case CredentialsType.Explicit:
                        // SecretName is left out, as the id and repository id identify the secret.
                        return SecretId.HasChanges || SecretRepositoryId.HasChanges;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Sets the current credentials back, according to provided credential type
        /// </summary>
        protected void Save()
        {
            // Save mirrors CredentialsHasChanges: nothing is written unless editing is on.
            if (!EditCredentials)
            { 
                return;
            }


            switch (CredentialType.Value)
            {
                case CredentialsType.Embeded:
                    // The true flag is passed for both fields alike; only the Embedded branch
                    // saves through the bulk values, while vault credentials are copied from
                    // SelectedSecret instead.
                    UserName.Save(true);
                    Password.Save(true);
                    break;
                
                case CredentialsType.Explicit:
                    // Without a picked secret the working copy keeps whatever it already held.
                    if (SelectedSecret == null)
                    {
                        return;
                    }

                    currentSecretCredentials.SecretId = SelectedSecret.Id;
                    currentSecretCredentials.SecretName = SelectedSecret.Name;
                    currentSecretCredentials.SecretRepositoryId = SelectedSecret.RepositoryId;
                    // This assumes the picked secret wraps a SecretServerSecret; any other type
                    // makes the cast null and the property access throws.
                    currentSecretCredentials.SecretTemplateName = (SelectedSecret.Secret as SecretServerSecret).TempleteName;
                    break;
            }
        }

        #endregion
    }
}
