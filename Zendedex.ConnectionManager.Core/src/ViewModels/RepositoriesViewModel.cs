/*
 * Holds the state of a partial MvvmCross view model: injected services for navigation, secret
 * repository access, mapping, messaging, export/import storage, sessions, settings, localization,
 * clipboard and secret groups; messenger subscription tokens for file save, CSV export and file
 * open flows; and mutable view state such as navigation history, selection and favorites.
 */
using System.Collections.Generic;
using AutoMapper;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Common.Interfaces.FavoriteSecrets;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.LocalStorage;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly ISecretRepositoriesProvider _secretRepositoriesProvider;
        private readonly IMapper _mapper;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// The MvvmCross messenger holds subscribers weakly by default, so each subscription must
        /// keep its token in a field for as long as it should stay alive; dropping a token lets the
        /// subscription be collected.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenFileSaveFilterBuilt;
        private readonly MvxSubscriptionToken _tokenCsvFileExportFilterBuilt;
        private readonly MvxSubscriptionToken _tokenFileOpenFilterBuilt;
        private readonly MvxSubscriptionToken _tokenFileSaveFilenameSelected;
        private readonly MvxSubscriptionToken _tokenCsvFileExportFilenameSelected;
        private readonly MvxSubscriptionToken _tokenFileOpenFilenameSelected;
        private readonly MvxSubscriptionToken _tokenFileSaveComplete;
        private readonly MvxSubscriptionToken _tokenCsvFileExportComplete;
        private readonly MvxSubscriptionToken _tokenFileOpenComplete;
        private readonly MvxSubscriptionToken _tokenFileSaveError;
        private readonly MvxSubscriptionToken _tokenCsvFileExportError;
        private readonly MvxSubscriptionToken _tokenFileOpenError;
        readonly IExportImportLocalStorage _exportImportLocalStorage;
        readonly ISessionManager _sessionManager;
        readonly IAppSettings _appSettings;
        /// <summary>
        /// These tokens cover separate message types for the database reset and restore flows, and
        /// for the cases where no repository is selected or none can be backed up or restored.
        /// </summary>
        private readonly MvxSubscriptionToken _tokenFileSaveFilterNoRepoSelected;
        private readonly MvxSubscriptionToken _tokenFileSaveFilterNoBackupRestoreRepos;
        private readonly MvxSubscriptionToken _tokenFileSaveCompleteForDBReset;
        private readonly MvxSubscriptionToken _tokenFileOpenCompleteForRestore;
        private readonly MvxSubscriptionToken _tokenFileSaveErrorForDBReset;
        private readonly MvxSubscriptionToken _tokenFileOpenErrorForRestore;
        
        /// <summary>
        /// MvxObservableCollection raises collection-change notifications, so views bound to this
        /// history update when items are added or removed.
        /// </summary>
        private MvxObservableCollection<RepositoryViewModel> _navigationHistory;
        private readonly IAppMenuSharedCommandManager _appMenuSharedCommandManager;
        private readonly IErrorProcessingManager _errorProcessingManager;
        private readonly IConfigurationManager _configurationManager;
        private readonly IUserSettingsProvider _userSettingsProvider;
        private readonly IAppWaitStateManager _appWaitStateManager;
        private readonly ILocalization _localization;
        private readonly IMvxLog _log;
        private readonly ICopyPasteManager _copyPasteManager;
        private readonly ISecretGroupManager _secretGroupManager;
        /// <summary>
        /// Unlike the readonly fields, the fields from here down are not readonly and can be
        /// reassigned after construction.
        /// </summary>
        private RepositoryEntityViewModel _selectedEntity;
        /// <summary>
        /// Lookup of repository view models by string key; a duplicate key throws on Add and is
        /// overwritten by the indexer.
        /// </summary>
        private Dictionary<string, RepositoryViewModel> _activeSecretViewModels;
        private IFavoriteSecretsProvider _favoriteSecrets;
        private bool _wasSearchDiscovery;
        private List<RepositoryEntityViewModel> _previousExpandedEntities;
    }
}
