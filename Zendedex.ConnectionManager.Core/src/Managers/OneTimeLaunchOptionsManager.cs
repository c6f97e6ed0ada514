/*
 * Manages files that carry one-time launch options between runs: a JSON-serialized repository in
 * the app data folder, an empty marker file that disables the local vault, and two logo images
 * copied into an Assets subfolder of the shared data folder. The repository path is fixed at
 * construction, while the other paths are combined from IAppSettings folders on each call. IO and
 * parse exceptions are caught inside each method, and the check methods then return false. A
 * caller can write the repository with CreateNewRepositoryFile, read it back with
 * CheckNewRepositoryFile, and remove it with DeleteNewRepositoryFile.
 */
using A;
using System;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models.Security;
using Zendedex.ConnectionManager.Common.Interfaces;
using System.IO;
using MvvmCross.Logging;
using MvvmCross.Base;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal sealed class OneTimeLaunchOptionsManager : IOneTimeLaunchOptionsManager
    {
        #region Constants
        private const string LogoFilename = "logo.png";
        private const string RepositoryFilename = "repository.dat";
        private const string LogoCollapsedFilename = "logo_collapsed.png";
        private const string DisableVaultFilename = "disablelocalvault.dat";
        #endregion

        #region Fields
        private readonly IMvxLog _logger;
        /// <summary>
        /// Full path of the repository file, built once in the constructor, so later changes to
        /// AppDataFolder do not move it.
        /// </summary>
        private readonly string _newRepositoryFile;
        private readonly IAppSettings _appSettings;
        private readonly IMvxJsonConverter _jsonConverter;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public OneTimeLaunchOptionsManager(IAppSettings appSettings, IMvxJsonConverter jsonConverter, IMvxLogProvider logProvider)
        {
            _appSettings = appSettings;
            _jsonConverter = jsonConverter;
            _logger = logProvider.GetLogFor<OneTimeLaunchOptionsManager>();
            // For example, an AppDataFolder of C:\Data gives C:\Data\repository.dat.
            _newRepositoryFile = Path.Combine(appSettings.AppDataFolder, RepositoryFilename);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Check if a new repository file exists
        /// </summary>
        public bool CheckNewRepositoryFile(out SecretServerRepository repository)
        {
            // The out parameter must be assigned before any return, so callers see null whenever
            // the method returns false.
            repository = null;
            try
            {
                if (!File.Exists(_newRepositoryFile))
                    return false;

                //Deserialize new repository
                var contents = File.ReadAllText(_newRepositoryFile);
                // If reading or parsing throws, the assignment never happens, repository stays
                // null and control falls through to the catch and the final return false.
                repository = _jsonConverter.DeserializeObject<SecretServerRepository>(contents);

                // The file is left in place after a successful read; removing it is the job of
                // DeleteNewRepositoryFile.
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error($"Error getting repository file ({ex})");
            }
            return false;
        }

        /// <summary>
        /// Create new repository file
        /// </summary>
        public void CreateNewRepositoryFile(SecretServerRepository repository)
        {
            // This check sits outside the try block, so a null argument reaches the caller as an
            // exception rather than being logged and swallowed like IO errors.
            if (repository == null)
                throw new ArgumentNullException(nameof(repository));

            try
            {
                // The folder is created first because File.WriteAllText does not create missing
                // directories.
                if (!Directory.Exists(_appSettings.AppDataFolder))
                {
                    Directory.CreateDirectory(_appSettings.AppDataFolder);
                }

                //Write new repository to file
                var json = _jsonConverter.SerializeObject(repository);
                // Any existing repository file is overwritten with the new JSON.
                File.WriteAllText(_newRepositoryFile, json);
                _logger.Error("Created new repository file: " + _newRepositoryFile);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error getting repository file ({ex})");
            }
        }

        /// <summary>
        /// Create disable local vault file
        /// </summary>
        public void CreateDisableLocalVaultFile()
        {
            try
            {
                if (!Directory.Exists(_appSettings.AppSharedDataFolder))
                {
                    Directory.CreateDirectory(_appSettings.AppSharedDataFolder);
                }

                // Only the file's existence matters to CheckDisableLocalVaultFile, so it is
                // written with empty content.
                var file = Path.Combine(_appSettings.AppSharedDataFolder, DisableVaultFilename);

                //No need to add anything
                File.WriteAllText(file, string.Empty);
                _logger.Error("Created disable vault file: " + file);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error creating disable vault file ({ex})");
            }
        }

        /// <summary>
        /// Create logo file
        /// </summary>
        public void CreateLogoFile(string newLogo)
        {
            try
            {
                // Logos go into an Assets subfolder of the shared data folder, which is created
                // when missing.
                var path = Path.Combine(_appSettings.AppSharedDataFolder, "Assets");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // A source path that does not exist is skipped without an error, so nothing is
                // copied, but the log line below is still written.
                if (File.Exists(newLogo))
                {
                    var file = Path.Combine(path, LogoFilename);
                    // The final true argument lets the copy replace a logo that is already there.
                    File.Copy(newLogo, file, true);
                }
                _logger.Error("Created new repository file: " + newLogo);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error creating new repository file ({ex})");
            }
        }

        /// <summary>
        /// Create collapsed logo file
        /// </summary>
        public void CreateLogoCollapsedFile(string newLogo)
        {
            try
            {
                var path = Path.Combine(_appSettings.AppSharedDataFolder, "Assets");

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                if (File.Exists(newLogo))
                {
                    // Same steps as CreateLogoFile, but the destination name is
                    // logo_collapsed.png, so the two logos never overwrite each other.
                    var file = Path.Combine(path, LogoCollapsedFilename);
                    File.Copy(newLogo, file, true);
                }
                _logger.Error("Created new repository file: " + newLogo);
            }
            catch (Exception ex)
            {
                _logger.Error($"Error creating new repository file ({ex})");
            }
        }

        /// <summary>
        /// Check if a disable local vault file exists
        /// </summary>
        public bool CheckDisableLocalVaultFile()
        {
            try
            {
                var file = Path.Combine(_appSettings.AppSharedDataFolder, DisableVaultFilename);

                // Uses the same folder and file name as CreateDisableLocalVaultFile, so a file
                // created there makes this return true.
                return File.Exists(file);
            }
            catch
            {
            }
            // Reached only when building the path threw, which the empty catch swallows without
            // logging.
            return false;
        }

        /// <summary>
        /// Delete new repository file
        /// </summary>
        public void DeleteNewRepositoryFile()
        {
            try
            {
                // The existence check makes deleting an absent repository file a no-op.
                if (File.Exists(_newRepositoryFile))
                {
                    File.Delete(_newRepositoryFile);
                }
            }
            catch (Exception ex)
            {
                _logger.Error($"Error deleting new repository file ({ex})");
            }
        }

        #endregion
    }
}
