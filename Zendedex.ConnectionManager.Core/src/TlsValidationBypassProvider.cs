/*
 * Stores, for each host and port, the certificate chain status flags the app has accepted. They
 * are kept in a dictionary that is loaded lazily from an encrypted JSON file in the app data
 * folder and rewritten after every change. Both public checks call Load first, so the file is read
 * once until Unload clears the cache. Saves run on the thread pool without being awaited. A
 * one-slot semaphore serializes them, and read or write failures are silently swallowed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Base;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.Security;
using Zendedex.ConnectionManager.Core.ProtocolHandler;

namespace Zendedex.ConnectionManager.Core
{
    internal class TlsValidationBypassProvider : ITlsValidationBypassProvider
    {
        private readonly IAppSettings _appSettings;
        private readonly IMvxJsonConverter _converter;
        private readonly IEncryptionAlgorythm _encryptionAlgorythm;
        /// <summary>
        /// Null until Load runs. Keys are lowercase host:port strings from GetKey.
        /// </summary>
        private ConcurrentDictionary<string, List<X509ChainStatusFlags>> _bypassedErrors;
        private string BypassedErrorsFileName => Path.Combine(_appSettings.AppDataFolder, _appSettings.TlsValidationBypassStorageFileName);
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);



        public TlsValidationBypassProvider(IAppSettings appSettings, IMvxJsonConverter converter, IEncryptionAlgorythm encryptionAlgorythm)
        {
            _appSettings = appSettings;
            _converter = converter;
            _encryptionAlgorythm = encryptionAlgorythm;
        }

        public bool AreErrorsBypassed(Uri uri, X509ChainStatus[] errors)
        {
            Load();
            var currentErrors = errors.Select(_ => _.Status).ToList();

            var key = GetKey(uri);
            if (_bypassedErrors.TryGetValue(key, out var result))
            {
                var foundErrors = currentErrors.Intersect(result).Count();
                // True only if every current flag was remembered. For example, remembered
                // [UntrustedRoot] against current [UntrustedRoot, NotTimeValid] gives an intersect
                // count of 1 against 2, so false. An empty errors array for a known key gives 0 ==
                // 0, so true.
                return foundErrors == currentErrors.Count;
            }

            return false;
        }


        public void RememberBypassedErrors(Uri uri, X509ChainStatus[] errors)
        {
            Load();
            var currentErrors = errors.Select(_ => _.Status).ToList();

            var key = GetKey(uri);
            if (_bypassedErrors.TryGetValue(key, out var result))
            {
                // Merges the new flags with the stored ones without duplicates, so a host's
                // accepted set only grows.
                currentErrors = result.Concat(currentErrors).Distinct().ToList();
            }

            _bypassedErrors[key] = currentErrors;
            // Not awaited. The caller returns before the file is written.
            var task = SaveBypassedErrorsAsync();
        }


        public void Load()
        {
            if (_bypassedErrors == null)
            {
                try
                {
                    if (!File.Exists(BypassedErrorsFileName))
                    {
                        // For a missing file the folder is created, ReadAllText then throws, and
                        // the catch starts an empty dictionary.
                        Directory.CreateDirectory(_appSettings.AppDataFolder);
                    }

                    var json = _encryptionAlgorythm.Decrypt(File.ReadAllText(BypassedErrorsFileName));
                    _bypassedErrors = _converter.DeserializeObject<ConcurrentDictionary<string, List<X509ChainStatusFlags>>>(json);
                }
                catch
                {
                    // Decryption or JSON failures also reset to an empty set.
                    _bypassedErrors = new ConcurrentDictionary<string, List<X509ChainStatusFlags>>();
                }
            }
        }

        private Task SaveBypassedErrorsAsync()
        {
            return Task.Run(SaveBypassedErrors);
        }

        private string GetKey(Uri uri) => uri.GetComponents(UriComponents.HostAndPort, UriFormat.Unescaped).ToLowerInvariant();

        public void Unload()
        {
            // The next Load re-reads the file.
            _bypassedErrors = null;
        }

        private async Task SaveBypassedErrors()
        {
            // Keeps concurrent background saves from writing the file at the same time.
            await _semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                var bypassedErrors = _encryptionAlgorythm.Encrypt(_converter.SerializeObject(_bypassedErrors));
                // Overwrites the whole file with the dictionary's current state.
                File.WriteAllText(BypassedErrorsFileName, bypassedErrors);
            }
            catch
            {
            }
            finally
            {
                _semaphore.Release();
            }
        }

    }
}
