/*
 * Exports secrets and folders from the loaded local storage to an export file, and imports such
 * files or in-memory entities back into it. Export builds one ExportContent and fills it through
 * SetSource, which reloads each entity from storage, walks folder subtrees with a stack and strips
 * passwords unless the options allow them. Import loads and maps the file, validates every record,
 * recreates folders top-down through a map from old to new ids, attaches secrets to their remapped
 * parents and then saves storage. Each Export and Import method throws InvalidOperationException
 * unless the local storage reports it is loaded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using FluentValidation.Results;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Import;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Common.Utils;
using Zendedex.ConnectionManager.LocalStorage;
using Zendedex.ConnectionManager.LocalStorage.Models;

// ReSharper disable once CheckNamespace
namespace App.LocalStorage
{
    internal partial class LocalStorageExporter : IExportImportLocalStorage
    {
        private readonly ILocalStorage _localStorage;
        private readonly IExportContentStore _exportContentStore;
        private readonly IMapper _mapper;
        private readonly IValidation _validation;
        private readonly IMvxLog _log;
        /// <summary>
        /// Used whenever a caller passes null options, so by default no passwords are written; the
        /// one static instance is shared by every call.
        /// </summary>
        private static readonly ExportOptions DefaultOptions = new ExportOptions { ExportPassword = false };
        public string LocalRepositoryId => _localStorage.LocalRepositoryId;

        public LocalStorageExporter(
            ILocalStorage localStorage,
            IExportContentStore exportContentStore,
            IMapper mapper,
            IValidation validation,
            IMvxLogProvider logProvider)
        {
            _localStorage = localStorage;
            _exportContentStore = exportContentStore;
            _validation = validation;
            _mapper = mapper;
            _log = logProvider.GetLogFor<LocalStorageExporter>();
        }

        public async Task Export(string fileName, SecretRepositoryEntity source, ExportOptions options)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            // A null options argument is replaced here, so ExportSecret and ExportFolder never see
            // null options.
            options = options ?? DefaultOptions;

            // Starts with empty lists because SetSource only appends to them.
            var _export = new ExportContent()
            {
                SchemaVersion = AppConstants.FormatSchemaVersion,
                Folders = new List<ExportFolder>(),
                Secrets = new List<ExportSecret>()
            };

            SetSource(_export, options, source);

            await _exportContentStore.SaveExportContentAsync(_export, fileName).ConfigureAwait(false);
        }

        /// <summary>
        /// All sources go into one content object, and nothing removes duplicates: passing a folder
        /// together with a secret inside it writes that secret twice.
        /// </summary>
        public async Task Export(string fileName, IEnumerable<SecretRepositoryEntity> source, ExportOptions options)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            options = options ?? DefaultOptions;

            var _export = new ExportContent()
            {
                SchemaVersion = AppConstants.FormatSchemaVersion,
                Folders = new List<ExportFolder>(),
                Secrets = new List<ExportSecret>()
            };

            foreach (var s in source)
            {
                SetSource(_export, options, s);
            }

            await _exportContentStore.SaveExportContentAsync(_export, fileName).ConfigureAwait(false);
        }

        /// <summary>
        /// Picks one of three cases by runtime type; any other entity type, and also a null source,
        /// falls to the last branch and exports the whole store.
        /// </summary>
        private void SetSource(ExportContent exportContent, ExportOptions exportOptions, SecretRepositoryEntity source)
        {
            //get all the secret or folders
            if (source is Secret secret)
            {
                // The secret is fetched again by id, so the changes below apply to the object
                // storage returns, not to the one passed in.
                secret = _localStorage.GetSecret(secret.Id);
                //remove the parent folder, to prevent parent folder doesn't exist when import
                secret.ParentFolderId = null;
                exportContent.Secrets.Add(_mapper.Map<ExportSecret>(ExportSecret(secret, exportOptions)));
            }
            else if (source is SecretFolder folder)
            {
                folder = _localStorage.GetFolder(folder.Id);
                //remove the parent folder, to prevent parent folder doesn't exist when import
                folder.ParentFolderId = null;
                // Only the top folder loses its parent id; descendants keep theirs so Import can
                // rebuild the tree under it. Each folder is added before its children are pushed,
                // so a parent always comes before its descendants in Folders.
                Stack<SecretFolder> folderStack = new Stack<SecretFolder>();
                folderStack.Push(folder);
                while (folderStack.Count > 0)
                {
                    folder = folderStack.Pop();
                    exportContent.Folders.Add(_mapper.Map<ExportFolder>(ExportFolder(folder, exportOptions)));
                    // Select is lazy, so ExportSecret runs while the mapper enumerates; a secret
                    // that is neither RDP nor SSH throws at that point.
                    var secrets = _localStorage.GetChildSecrets(folder).Select(s => ExportSecret(s, exportOptions));
                    exportContent.Secrets.AddRange(_mapper.Map<IEnumerable<ExportSecret>>(secrets));
                    _localStorage.GetChildFolders(folder).ToList().ForEach(f => folderStack.Push(f));
                }
            }
            else
            {
                // Whole-store export keeps every parent id as it is, so the file mirrors the full
                // tree.
                var folders = _localStorage.GetFolders().Select((f) => ExportFolder(f, exportOptions));
                var secrets = _localStorage.GetSecrets().Select(s => ExportSecret(s, exportOptions));
                exportContent.Folders.AddRange(_mapper.Map<IEnumerable<ExportFolder>>(folders));
                exportContent.Secrets.AddRange(_mapper.Map<IEnumerable<ExportSecret>>(secrets));
            }
        }

        /// <summary>
        /// Clears passwords on the given object and returns that same object rather than a copy;
        /// both the secret's own password and any embedded credential password are nulled. Any type
        /// other than RDP or SSH throws.
        /// </summary>
        private Secret ExportSecret(Secret secret, ExportOptions exportOptions)
        {
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    var rdpSecret = secret as RdpSecret;
                    if (!exportOptions.ExportPassword)
                    {
                        rdpSecret.Password = null;
                        if (rdpSecret.Credentials is EmbededCredentials credentials)
                        {
                            credentials.Password = null;
                        }
                    }

                    break;
                case SecretType.Ssh:
                    var sshSecret = secret as SshSecret;
                    if (!exportOptions.ExportPassword)
                    {
                        sshSecret.Password = null;
                        if (sshSecret.Credentials is EmbededCredentials embededCredentials)
                        {
                            embededCredentials.Password = null;
                        }
                    }

                    break;
                default:
                    throw new InvalidOperationException();
            }

            return secret;
        }

        /// <summary>
        /// Folders have only embedded credentials to clear; other credential kinds are returned
        /// unchanged.
        /// </summary>
        private SecretFolder ExportFolder(SecretFolder folder, ExportOptions exportOptions)
        {
            if (!exportOptions.ExportPassword)
            {
                if (folder.Credentials is EmbededCredentials embededCredentials)
                {
                    embededCredentials.Password = null;
                }
            }

            return folder;
        }

        /// <summary>
        /// Import from a file always passes append as true, so ImportResults lists only the secrets
        /// that failed validation.
        /// </summary>
        public async Task<ImportResult> Import(string fileName, SecretFolder target, ImportOptions options)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            ExportContent exportData = await _exportContentStore.LoadExportContentAsync(fileName).ConfigureAwait(false);
            // For schema versions 2 to 5 the value read into SecretTempleteName is copied into
            // SecretTemplateName before mapping; files with any other schema version are not
            // touched here.
            if (exportData.SchemaVersion == AppConstants.FormatSchemaVersion2
                || exportData.SchemaVersion == AppConstants.FormatSchemaVersion3
                || exportData.SchemaVersion == AppConstants.FormatSchemaVersion4
                || exportData.SchemaVersion == AppConstants.FormatSchemaVersion5)
            {
                exportData.Secrets.ForEach(s =>
                {
                    SetCredentialsTemplate(s.Credentials);
                });
                exportData.Folders.ForEach(s =>
                {
                    SetCredentialsTemplate(s.Credentials);
                });
            }

            //parse the file into secrets or folders
            var newSecrets = _mapper.Map<List<Secret>>(exportData.Secrets);
            var newFolders = _mapper.Map<List<SecretFolder>>(exportData.Folders);

            var result = await Import(newSecrets, newFolders, target, true);

            return result;
        }

        /// <summary>
        /// Records without credentials are skipped.
        /// </summary>
        private void SetCredentialsTemplate(ExportCredentials credentials)
        {
            if (credentials != null)
            {
                credentials.SecretTemplateName = credentials.SecretTempleteName;
            }
        }

        /// <summary>
        /// Secrets must not be null, but folders may be, and are then treated as an empty list.
        /// Entities in the result holds only the top-level items that were added or reused.
        /// </summary>
        public async Task<ImportResult> Import(IEnumerable<Secret> newSecrets, IEnumerable<SecretFolder> newFolders, SecretFolder target, bool append = false)
        {
            if (!_localStorage.IsLoaded)
            {
                throw new InvalidOperationException();
            }

            if (newSecrets == null)
            {
                throw new ArgumentException("import object cannot be null");
            }

            var result = new ImportResult()
            {
                Entities = new List<SecretRepositoryEntity>(),
                ImportResults = new List<List<string>>(),
                FailedToConvertRecordsCount = 0,
                SuccessConvertedRecordsCount = 0
            };

            if (target != null)
            {
                // The target is fetched again by id so later lookups use the stored folder.
                target = _localStorage.GetFolder(target.Id);
            }

            //Validate
            var validatedSecrets = ValidateSecrets(newSecrets.ToList(), ref result, append);
            var newValidatedFolders = ValidateFolders(newFolders?.ToList(), ref result);

            //create a dictionary with <parentId, child ids>
            Dictionary<string, string> oldNewIds = new Dictionary<string, string>();
            // Groups folders by their old parent id, with top-level folders under the empty key.
            // oldNewIds maps each old folder id to its id in storage, and the empty key maps to
            // the target's id, which is null when importing at the top level.
            var foldersGroups = newValidatedFolders
                .GroupBy(f => f.ParentFolderId ?? string.Empty)
                .ToDictionary(group => group.Key, folders => folders.ToList());
            oldNewIds[string.Empty] = target?.Id;

            //Top down approach folder created based on the parents information, either existing parent folders, or folders created
            if (foldersGroups.TryGetValue(string.Empty, out List<SecretFolder> rootSources))
            {
                Stack<SecretFolder> folderQueue = new Stack<SecretFolder>();
                rootSources.ForEach(folderQueue.Push);
                while (folderQueue.Count > 0)
                {
                    var f = folderQueue.Pop();

                    SecretFolder newFolder;
                    var appendToResults = f.ParentFolderId == null;

                    // This lookup cannot miss, because a folder is pushed only after its parent's
                    // new id was recorded.
                    var newParentId = oldNewIds[f.ParentFolderId ?? string.Empty];
                    SecretFolder oldParent = newParentId == null ? null : _localStorage.GetFolder(newParentId);
                    var existingFolders = _localStorage.GetChildFolders(oldParent);
                    // A same-named child of the destination is reused instead of creating a
                    // duplicate, comparing case-insensitively: importing "Servers" where "servers"
                    // already exists maps its id to the existing folder, and its children are then
                    // merged into it.
                    SecretFolder existingNewFolder = existingFolders.FirstOrDefault((FolderEquals) => string.Compare(FolderEquals.Name, f.Name, CultureInfo.InvariantCulture, CompareOptions.IgnoreCase) == 0);
                    if (existingNewFolder != null)
                    {
                        oldNewIds[f.Id] = existingNewFolder.Id;
                        if (appendToResults)
                        {
                            result.Entities.Add(existingNewFolder);
                        }
                    }
                    else
                    {
                        // The folder is changed in place before it is added, moving it into the
                        // local repository under its remapped parent.
                        f.SecretRepositoryId = _localStorage.LocalRepositoryId;//import all the folders/secrets as 'my computer'
                        f.ParentFolderId = newParentId;
                        newFolder = _localStorage.AddFolder(f);
                        // Recorded after AddFolder so that children popped later resolve to the id
                        // storage assigned.
                        oldNewIds[f.Id] = newFolder.Id;
                        if (appendToResults)
                        {
                            result.Entities.Add(newFolder);
                        }
                    }

                    if (foldersGroups.TryGetValue(f.Id, out List<SecretFolder> childFolders))
                    {
                        childFolders.ForEach(folderQueue.Push);
                    }
                }
            }

            //make sure all the import secrets with parentId exist in the new folder dictionary
            validatedSecrets.ForEach(s =>
            {
                s.SecretRepositoryId = _localStorage.LocalRepositoryId;
                var appendToResults = s.ParentFolderId == null;//only append the secrets has no parent id
                // A null parent resolves to the target. A parent id that matches no imported
                // folder leaves importToParentId null, so the secret lands at the top level and is
                // not added to Entities.
                oldNewIds.TryGetValue(s.ParentFolderId ?? string.Empty, out string importToParentId);
                s.ParentFolderId = importToParentId;
                var importedSecret = _localStorage.AddSecret(s);
                if (appendToResults)
                {
                    result.Entities.Add(importedSecret);
                }
            });

            //run the save in background
            await Task.Run(() => _localStorage.Save()).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// Only valid secrets are returned, and each secret increments exactly one of the two
        /// counters. With append false every secret gets an entry in ImportResults, which is an
        /// empty list when it is valid. With append true only failures get one, prefixed by name,
        /// type description, computer name, port, user name and password.
        /// </summary>
        private List<Secret> ValidateSecrets(List<Secret> newSecrets, ref ImportResult result, bool append)
        {
            var validSecrets = new List<Secret>();
            foreach (var newSecret in newSecrets)
            {
                ValidationResult validationResult = SecretValidation(newSecret);
                List<string> messages = validationResult.Errors.Select(v => v.ErrorMessage).ToList();
                if (append && messages.Count > 0)
                {
                    if (newSecret is RdpSecret rdpSecret)
                    {
                        messages.InsertRange(0, new[] { rdpSecret.Name, SecretType.Rdp.Description(), rdpSecret.ComputerName, rdpSecret.Port, rdpSecret.UserName, rdpSecret.Password });
                    }
                    if (newSecret is SshSecret sshSecret)
                    {
                        messages.InsertRange(0, new[] { sshSecret.Name, SecretType.Ssh.Description(), sshSecret.ComputerName, sshSecret.Port, sshSecret.UserName, sshSecret.Password });
                    }
                }
                if (!append || messages.Count > 0)
                {
                    result.ImportResults.Add(messages);
                }
                if (validationResult.IsValid)
                {
                    result.SuccessConvertedRecordsCount++;
                    validSecrets.Add(newSecret);
                }
                else
                {
                    result.FailedToConvertRecordsCount++;
                    _log.Debug($"Validation Failed: {newSecret.Name}");
                }
            };

            return validSecrets;
        }

        /// <summary>
        /// Folders add nothing to ImportResults and only update the counters; a null list yields an
        /// empty result.
        /// </summary>
        private List<SecretFolder> ValidateFolders(List<SecretFolder> newFolders, ref ImportResult result)
        {
            var validFolders = new List<SecretFolder>();
            if (newFolders != null)
            {
                foreach (var newFolder in newFolders)
                {
                    var validationResult = FolderValidation(newFolder);
                    if (validationResult.IsValid)
                    {
                        result.SuccessConvertedRecordsCount++;
                        validFolders.Add(newFolder);
                    }
                    else
                    {
                        result.FailedToConvertRecordsCount++;
                        _log.Debug($"Validation Failed: {newFolder.Name}");
                    }
                };
            }

            return validFolders;
        }

        private ValidationResult FolderValidation(SecretFolder secret)
        {
            // Sets the local repository id on the input before validating, so validation sees the
            // folder as it will be stored; this change remains on the folder afterwards.
            secret.SecretRepositoryId = _localStorage.LocalRepositoryId;

            return _validation.Validate(secret);
        }

        /// <summary>
        /// Types other than SSH and RDP fail with a single "Not Supported" error, so they are
        /// counted as failed and never imported.
        /// </summary>
        private ValidationResult SecretValidation(Secret secret)
        {
            secret.SecretRepositoryId = _localStorage.LocalRepositoryId;

            switch (secret)
            {
                case SshSecret sshSecret:
                    return _validation.Validate(sshSecret);

                case RdpSecret rdpSecret:
                    return _validation.Validate(rdpSecret);

                default:
                    return new ValidationResult(new List<ValidationFailure>
                {
                    new ValidationFailure("", "Not Supported")
                });
            }
        }
    }
}
