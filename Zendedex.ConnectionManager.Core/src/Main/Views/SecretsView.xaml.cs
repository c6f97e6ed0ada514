/*
 * Routes a folder import to a per-format importer. Each importer opens a dialog through the
 * navigation service and builds or receives a file description. It then looks up an import report
 * for that description and passes everything, with the target folder, to CreateFolderImport. When
 * a dialog returns a false Result, the importer throws OperationCanceledException, so callers see
 * cancellation as an exception rather than a return value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.ExternalStorage.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    internal partial class LocalRepositoryContentManager
    {
        public async Task ImportFileForProvider(ImportFileType importFileType, SecretFolder folder)
        {
            switch (importFileType)
            {
                case ImportFileType.Rdp:
                    await ImportRdpFile(folder);
                    break;
                case ImportFileType.BeyondTrust:
                    await ImportBeyondTrustCsv(folder);
                    break;
                case ImportFileType.KeepassXc:
                    await ImportKeepassXcCsv(folder);
                    break;
                case ImportFileType.OnePassword:
                    await Import1PasswordCsv(folder);
                    break;
                // Any type not matched above falls through to the CSV/TSV import built here from a
                // plain file picker.
                default:
                    await ImportZendedexFile(folder);
                    break;
            }
        }

        private async Task ImportZendedexFile(SecretFolder folder)
        {
            var selectFileRequest = new SelectFileRequest()
            {
                FileExtensions = new List<string>() { ".csv", ".tsv" },
                DefaultFileExtenison = ".csv"
            };

            // The picker offers only .csv and .tsv files, which the extension check below relies
            // on to choose between two delimiters.
            var response = await _navigationService.Navigate<SelectFileDialogViewModel, SelectFileRequest, SelectFileResponse>(selectFileRequest);

            if (response.Result)
            {
                // The picked file is read with a header row, tab-delimited for a .tsv and
                // comma-delimited otherwise.
                var isTsv = response.Files[0].EndsWith(".tsv", StringComparison.OrdinalIgnoreCase);
                var csvFile = new CsvFile
                {
                    IsDevolutionCsv = true,
                    HasHeader = true,
                    Delimeter = isTsv ? "\t" : ","
                };
                csvFile.Files = response.Files;

                var import = _importReportsService.FindReportForImport(csvFile);

                // The same CsvFile goes in both as the source and as the CSV argument, with its
                // first picked file as the path; an empty Files list would throw at that index.
                await CreateFolderImport(folder, csvFile, csvFile.Files[0], csvFile, import);
            }
            else
            {
                // Throwing here unwinds the caller's await instead of finishing as if an empty
                // import had succeeded.
                throw new OperationCanceledException();
            }
        }

        private async Task ImportKeepassXcCsv(SecretFolder folder)
        {
            var importCsvResponse = await _navigationService.Navigate<ImportCsvDialogViewModel, DummyRequest, ImportCsvResponse>(new DummyRequest());

            if (importCsvResponse.Result)
            {
                var import = _importReportsService.FindReportForImport(importCsvResponse.CsvFile);

                // Delimiter and header settings come from the dialog's CsvFile rather than being
                // set in this method.
                await CreateFolderImport(folder, importCsvResponse.CsvFile, importCsvResponse.CsvFile.Files[0], importCsvResponse.CsvFile, import);
            }
            else
            {
                throw new OperationCanceledException();
            }
        }

        private async Task ImportRdpFile(SecretFolder folder)
        {
            var importRdpResponse = await _navigationService.Navigate<ImportRdpDialogViewModel, DummyRequest, ImportRdpResponse>(new DummyRequest());

            if (importRdpResponse.Result)
            {
                // An RDP import has no CSV description, so the report lookup gets a default
                // CsvFile and CreateFolderImport gets null in the CSV argument position.
                var import = _importReportsService.FindReportForImport(default(CsvFile));

                await CreateFolderImport(folder, importRdpResponse.RdpFiles, importRdpResponse.RdpFiles.Files[0], null, import).ConfigureAwait(false);
            }
            else
            {
                throw new OperationCanceledException();
            }
        }
    }
}
