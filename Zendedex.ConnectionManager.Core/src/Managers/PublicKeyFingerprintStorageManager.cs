using System.Collections.Concurrent;
using System.IO;
using MvvmCross;
using MvvmCross.Base;
using Zendedex.ConnectionManager.Common.Interfaces;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Keeps a key-to-fingerprint map in a JSON file under the app data folder, loaded lazily on
    /// first Get or Set and written back in full after every Set.
    /// </summary>
    internal class PublicKeyFingerprintStorageManager : IPublicKeyFingerprintStorageManager
    {
        /// <summary>
        /// Static, so every instance shares one lock around file writes; loading and dictionary
        /// updates are not covered by it.
        /// </summary>
        private static object lockObject = new object();
        private readonly IAppSettings _appSettings;
        private readonly IMvxJsonConverter _jsonConverter;
        private string storageFile { get => Path.Combine(_appSettings.AppDataFolder, _appSettings.PublicKeyFingerprintStorageFileName); }

        private ConcurrentDictionary<string, string> _fingerprints;
        private bool _loadFailed;

        public PublicKeyFingerprintStorageManager(IAppSettings appSettings, IMvxJsonConverter jsonConverter)
        {
            _appSettings = appSettings;
            _jsonConverter = jsonConverter;
        }

        public string Get(string key)
        {
            // The first call reads the file; later calls reuse the cached dictionary until Unload
            // clears it.
            Load(); //make sure it's loaded
            if (_fingerprints.TryGetValue(key, out var result))
            {
                return result;
            }
            return null;
        }

        public void Set(string key, string value)
        {
            Load(); //make sure it's loaded
            // Adds or replaces the entry for the key, so the same key stored twice keeps only the
            // last value.
            _fingerprints[key] = value;
            Save();
        }

        private void Save()
        {
            //lock file access before we try to make changes
            lock (lockObject)
            {
                try
                {
                    //save json to file
                    if (_loadFailed) return;
                    var json = _jsonConverter.SerializeObject(_fingerprints);
                    // Rewrites the whole file each time, and a failed write is swallowed, leaving
                    // the entry only in memory.
                    File.WriteAllText(storageFile, json);
                }
                catch { }
            }
        }

        public void Load()
        {
            // Runs only while nothing is cached or an existing file could not be read, so file
            // changes made after loading are not seen until Unload.
            if (_fingerprints == null || _loadFailed)
            {
                //make sure our folder exists
                try
                {
                    if (!File.Exists(storageFile))
                    {
                        // Creating the folder first means the later file write has somewhere to
                        // go; the read below then throws and falls through to an empty map.
                        Directory.CreateDirectory(_appSettings.AppDataFolder);
                    }
                    //read file
                    var json = File.ReadAllText(storageFile);
                    //load dictionary from json read from file
                    _fingerprints = _jsonConverter.DeserializeObject<ConcurrentDictionary<string, string>>(json);
                    _loadFailed = false;
                }
                catch (System.Exception ex) //if we can't load the known fingerprints from app storage - start a new list
                {
                    // A missing or unreadable (corrupt) file starts with an empty map, which the next
                    // Set writes over; an existing file that cannot be read now (in use) is left
                    // untouched and loading is retried.
                    _loadFailed = ex is IOException && File.Exists(storageFile);
                    _fingerprints = new ConcurrentDictionary<string, string>();
                }
            }
        }

        public void Unload()
        {
            _fingerprints = null;
        }
    }
}
