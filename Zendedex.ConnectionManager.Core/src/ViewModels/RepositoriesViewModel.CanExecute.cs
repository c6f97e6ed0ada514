/*
 * Supplies the can-execute predicates for the repositories view model's commands and the handlers
 * behind its import commands. Each predicate returns one of the flags CanAdd, CanModify, CanCopy,
 * CanPaste or CanCreateSecret, so commands that share a flag are enabled and disabled together.
 * Each import handler starts ImportConnectionsAsync with its own file type and does not wait for
 * it. Two message handlers respond to messages: one strips folder credentials from the local
 * repository, the other calls UpdatePossibilities.
 */
using System;
using System.Linq;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using Zendedex.ConnectionManager.Common;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Provides access to storage repositories.
    /// </summary>
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        private void OnClearLocalCredentialsMessage(ClearLocalCredentialsMessage message)
        {
            // Takes the first repository in _repositories flagged IsLocalRepository, so only one
            // local repository is sanitized.
            var localRepository = _repositories.Values.Where(r => r.IsLocalRepository).FirstOrDefault();
            localRepository.SanitizeAllFolderCredentials();
        }

        private bool CanAddExecute()
        {
            return CanAdd;
        }

        private bool CanModifyExecute()
        {
            return CanModify;
        }

        private bool CanAddRepositoryExecute()
        {
            return CanAdd;
        }

        private bool CanAddFolderExecute()
        {
            return CanAdd;
        }

        /// <summary>
        /// The parameter does not affect the result; the command follows the same CanAdd flag as
        /// the other add commands.
        /// </summary>
        private bool CanAddSecretExecute(object parameter)
        {
            return CanAdd;
        }

        private bool CanAddConnectionExecute()
        {
            return CanAdd;
        }

        /// <summary>
        /// Delete is gated by the same flag as modify.
        /// </summary>
        private bool CanDeleteExecute()
        {
            return CanModify;
        }

        private void ImportCsv()
        {
            // The returned task is discarded, so the command returns at once while the import goes
            // on.
            _ = ImportConnectionsAsync(ImportFileType.Csv);
        }

        private bool CanImportRdcManExecute()
        {
            return CanAdd;
        }

        private void ImportRdcMan()
        {
            _ = ImportConnectionsAsync(ImportFileType.RdcMan);
        }

        private bool CanImportMRemoteNgExecute()
        {
            return CanAdd;
        }

        private void ImportMRemoteNg()
        {
            _ = ImportConnectionsAsync(ImportFileType.MRemoteNg);
        }

        private bool CanImportRemoteDesktopManagerExecute()
        {
            return CanAdd;
        }

        private void ImportRemoteDesktopManager() => ImportConnectionsAsync(ImportFileType.RemoteDesktopManager);

        private bool CanImportXmlExecute()
        {
            return CanAdd;
        }

        private void ImportXml()
        {
            _ = ImportConnectionsAsync(ImportFileType.Xml);
        }

        private bool CanImportExecute()
        {
            return CanAdd;
        }

        private bool CanCopyExecute()
        {
            return CanCopy;
        }

        private bool CanCutExecute()
        {
            // Cut uses the copy flag, so cut and copy are always enabled together.
            return CanCopy;
        }

        private bool CanPasteExecute()
        {
            return CanPaste;
        }

        private bool CanCreateSecretExecute()
        {
            return CanCreateSecret;
        }

        /// <summary>
        /// The message content is not read; only its arrival triggers the refresh.
        /// </summary>
        private void OnCopyPasteCommandChangedMessage(CopyPasteCommandChangedMessage message)
        {
            UpdatePossibilities();
        }
    }
}
