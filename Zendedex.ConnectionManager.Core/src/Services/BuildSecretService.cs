using System;
using System.Threading.Tasks;
using AutoMapper;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Core.DTO;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Zendedex.ConnectionManager.Core.Services
{
    /// <summary>
    ///     The service used to build a secret repository entity
    /// </summary>
    internal partial class BuildSecretService : IBuildSecretService
    {
        /// <summary>
        ///     Builds a folder using the specified folder by parsing the csv file.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <param name="storageInfo">The storage information.</param>
        /// <param name="csvPath">The CSV path.</param>
        /// <param name="fileLocation">Location of the file.</param>
        /// <param name="importReportsProvider">The import reports provider object.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException">Secret Server objects are incompatible - CSV</exception>
        private async Task BuildFromCsvFileAsync<T>(SecretFolder folder, T storageInfo, string? csvPath = null,
            CsvFile? fileLocation = null, IImportReportsProvider? importReportsProvider = null)
            where T : StorageSettings
        {
            if (folder is CsvSecretFolder csvSecretFolder)
            {
                // When no reports provider is given, a new storage collects the import reports.
                // That storage also supplies the password protection used to make the access key
                // below.
                var builder = importReportsProvider ?? new ImportReportsStorage();
                // The folder's repository id serves as the password key and also seeds the access
                // key. Entries imported into one repository therefore all share a single key.
                var request = new CsvFolderRequest()
                {
                    CsvPath = csvPath,
                    CsvFile = fileLocation,
                    Folder = csvSecretFolder,
                    Access = storageInfo.ProfileCredentials.AccessType,
                    ImportReports = builder,
                    PasswordKey = folder.SecretRepositoryId.ToString(),
                    AccessKey = builder.PasswordProtection.CreateAccessKey(folder.SecretRepositoryId),
                    DefaultUser = storageInfo.ProfileCredentials.Credentials
                };
                // Every import gets new validators for secrets, templates, fields and duplicates,
                // so no validation state is carried from one import to the next.
                var options = new CsvFolderOptions
                {
                    SecretValidation = new SecretValidation(),
                    TemplateValidation = new TemplateValidation(),
                    FieldValidation = new FieldValidation(),
                    DuplicateSecretValidation = new DuplicateSecretValidation()
                };
                await new CsvFolderProvider(_mapper, options).BuildAsync(request, storageInfo);
            }
            else
            {
                // Only CSV folders can be built from a spreadsheet file. Any other folder type is
                // rejected before anything is read.
                throw new NotSupportedException(nameof(Constants.ExceptionMessages.IncompatibleFolder));
            }
        }

        /// <summary>
        ///     Gets the secrets using the repository information.
        /// </summary>
        /// <param name="repositoryAdapter">The repository adapter.</param>
        /// <param name="secret">The secret.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        private async Task<Credentials> GetSecrets(ISecretRepositoryAdapter repositoryAdapter, Secret secret)
        {
            if (secret.Credentials is EmbededCredentials credentials)
            {
                // The secret type has to agree with its runtime class. An Rdp type on an object
                // that is not an RdpSecret makes the cast return null, and the assignment below
                // then throws NullReferenceException.
                switch (secret.Type)
                {
                    case Common.Constants.SecretType.Rdp:
                        var rdpSecret = secret as RdpSecret;
                        rdpSecret!.UserName = credentials.UserName;
                        rdpSecret.Password = credentials.Password;
                        break;
                    case Common.Constants.SecretType.Ssh:
                        var sshSecret = secret as SshSecret;
                        sshSecret!.UserName = credentials.UserName;
                        sshSecret.Password = credentials.Password;
                        break;
                    default:
                        // Only RDP and SSH entries can carry embedded user names and passwords.
                        // Any other type that has embedded credentials throws instead of being
                        // skipped.
                        throw new NotSupportedException();
                }
            }

            // The credentials object is returned as it was found, so the caller can store it on
            // the secret again and decide by its type what to do next.
            return secret.Credentials;
        }

        /// <summary>
        ///     Gathers a repository entity using the specified secret.
        /// </summary>
        /// <param name="repositoryAdapter">The repository adapter.</param>
        /// <param name="entity">The secret info.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">secretInfo</exception>
        private async Task<SecretFolder?> BuildSecretRepositoryEntity(
            ISecretRepositoryAdapter repositoryAdapter, SecretRepositoryEntity entity)
        {
            if (entity is null)
                throw new ArgumentNullException(nameof(entity));

            // Only repositories that use integrated sign-in get a folder tree. Every other
            // credential type, including no credentials at all, returns null rather than throwing.
            if (entity.Credentials is not {CredentialsType: CredentialsType.Integrated})
                return null;

            // The adapter is created from the entity's own repository id so that the tree is read
            // from the repository the entity points to.
            var repository = await _secretServiceFactories
                .CreateRepositoryAdapter(entity.SecretRepositoryId);
            var result = await TraverseSecretRepositoryEntity(repository, entity);
            return result;
        }

        /// <summary>
        ///     Gathers the secret using the repository.
        /// </summary>
        /// <param name="repositoryAdapter">The repository adapter.</param>
        /// <param name="secret">The secret.</param>
        /// <returns></returns>
        public async Task<Secret> BuildSecretAsync(ISecretRepositoryAdapter repositoryAdapter, Secret secret)
        {
            // A fresh adapter is created from the secret's own repository id, and the secret is
            // loaded again by id. The copy passed in is used only for these two ids, and its
            // fields are not carried over.
            var repository = await _secretServiceFactories.CreateRepositoryAdapter(secret.SecretRepositoryId)
                .ConfigureAwait(false);
            var recentSecret = await repository.GetSecret(secret.Id);
            var credentials = await GetSecrets(repository, recentSecret);
            recentSecret.Credentials = credentials;
            // Only embedded credentials are copied again here. Integrated or other credential
            // types leave the user name and password that came back from the repository unchanged.
            if (credentials?.CredentialsType == CredentialsType.Embedded)
            {
                SetEmbeddedCredentials(recentSecret,
                    credentials as EmbededCredentials);
            }

            return recentSecret;
        }

        /// <summary>
        ///     Sets the embedded credentials for the user name and password for a secret.
        /// </summary>
        /// <param name="secret">The secret.</param>
        /// <param name="credentials">The credentials.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        private void SetEmbeddedCredentials(Secret secret, EmbededCredentials? credentials)
        {
            // This relies on the same type-to-class match as GetSecrets. It also expects
            // credentials to be non-null, which the caller makes sure of by checking the type
            // first.
            switch (secret.Type)
            {
                case Common.Constants.SecretType.Rdp:
                    var rdpSecret = secret as RdpSecret;
                    rdpSecret!.UserName = credentials.UserName;
                    rdpSecret.Password = credentials.Password;
                    break;
                case Common.Constants.SecretType.Ssh:
                    var sshSecret = secret as SshSecret;
                    sshSecret!.UserName = credentials.UserName;
                    sshSecret.Password = credentials.Password;
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
