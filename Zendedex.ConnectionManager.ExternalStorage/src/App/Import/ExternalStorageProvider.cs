/*
 * Resolves storage and report services from an Autofac lifetime scope, picking each implementation
 * by the generic settings type. OpenStorage opens the resolved storage with the settings before
 * handing it back, while FindReportForImport returns its service as resolved.
 */
using Autofac;
using Zendedex.ConnectionManager.ExternalStorage;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace App.Import
{
    internal sealed class ExternalStorageProvider : IExternalStorageProvider
    {
        private readonly ILifetimeScope _container;

        public ExternalStorageProvider(ILifetimeScope container)
        {
            _container = container;
        }

        public IExternalStorage OpenStorage<TStorageSettings>(TStorageSettings settings)
            where TStorageSettings : StorageSettings
        {
            // Resolve throws if nothing is registered for this exact settings type, so each
            // settings class needs its own registration.
            var storageProvider = _container.Resolve<IExternalStorage<TStorageSettings>>();
            storageProvider.Open(settings);

            return storageProvider;
        }

        public IImportReportsProvider FindReportForImport<TStorageSettings>(TStorageSettings settings) where TStorageSettings : StorageSettings
        {
            var service = _container.Resolve<CsvReportBase<TStorageSettings>>();
            return service;
        }
    }
}
