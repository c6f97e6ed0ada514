/*
 * This part holds the state behind the explorer's bindable commands and interactions: one field
 * per command, plus the folder being shown and the export-import storage. It only declares them.
 * Every field starts null and is filled where the commands and properties are built.
 */
using System.Collections.Generic;
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    /// <summary>
    /// Backing fields of the explorer's command and interaction properties (ExplorerViewModelBase.Constructor).
    /// </summary>
    public abstract partial class ExplorerViewModelBase
    {
        private FolderViewModel _folder;
        private IExportImportLocalStorage _exportImportLocalStorage;
        private IMvxCommand _filterChangedCommand;
        private IMvxCommand _itemSelectedCommand;
        private IMvxCommand _parentClickCommand;
        private IMvxCommand _folderDoubleClickCommand;
        private IMvxCommand _editSelectedItemCommand;
        private IMvxCommand _createFolderCommand;
        private IMvxCommand _deleteSelectedFolderCommand;
        private IMvxCommand _addFavoriteCommand;
        private IMvxCommand _removeFavoriteCommand;
        private IMvxCommand _multiAddFavoriteCommand;
        private IMvxCommand _multiRemoveFavoriteCommand;
        private IMvxCommand _connectCommand;
        private IMvxCommand _createRdpSecretCommand;
        private IMvxCommand _createSshSecretCommand;
        private IMvxCommand _exportSelectedItemCommand;
        private IMvxCommand _unlockRepositoryCommand;
        private IMvxCommand _connectToResourceCommand;
        private IMvxCommand _launchSecretCommand;
        private IMvxCommand _loadMoreCommand;
        private IMvxCommand _setSortingCommand;
        private IMvxCommand _unlockSecretCommand;
        private IMvxCommand _cancelSecretAccessRequestCommand;
        private IMvxCommand _checkinCommand;
        private IMvxCommand _checkoutCommand;
        /// <summary>
        /// Despite the missing Command suffix in its name, this is a command field like the others.
        /// </summary>
        private IMvxCommand _moveToSelected;
        private IMvxCommand _secretDuplicateCommand;
        private IMvxCommand _createSecretToCurrentFolderCommand;
        private IMvxCommand _createSecretCommand;
        private IMvxCommand _editSecretCommand;
        private IMvxCommand _importFromJsonCommand;
        private IMvxCommand _importFromCsvCommand;
        private IMvxCommand _importFromRdpCommand;
        private IMvxCommand _importFromRdcManCommand;
        private IMvxCommand _importFromDevolutionsCommand;
        private IMvxCommand _createSshGroupCommand;
        /// <summary>
        /// This is the only command typed with a parameter. It carries the list of selected view
        /// models.
        /// </summary>
        private IMvxCommand<List<RepositoryEntityViewModel>> _setSelectedItemsCommand;
        private IMvxCommand _refreshSecretCommand;
        /// <summary>
        /// These MvxInteraction fields let the view model raise requests the view subscribes to.
        /// One passes an UpdateCommandsRequest, and the other passes a RepositoryEntityViewModel to
        /// select.
        /// </summary>
        private MvxInteraction<UpdateCommandsRequest> _updateCommandsInteraction;
        private MvxInteraction<RepositoryEntityViewModel> _selectItemInteraction;
    }
}
