using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Security;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    /// <summary>
    /// Tree node for a vault folder; child folders are kept in Folders so the tree can be walked
    /// recursively.
    /// </summary>
    public sealed class FolderViewModel : RepositoryEntityViewModel
    {
        private string _inheritedFullPath;
        private Credentials _inheritedCredentials;
        private SecretFolder _secretFolder;
        /// <summary>
        /// Starts as an empty collection so bindings and child adds work without a null check.
        /// </summary>
        private MvxObservableCollection<FolderViewModel> _folders = new MvxObservableCollection<FolderViewModel>();

        public FolderViewModel()
        {
            // Marks every folder node, so consumers can tell folders from entries through the base
            // type.
            IsFolder = true;
        }

        /// <summary>
        /// Credentials and path passed down from parent folders, kept apart from the folder's own
        /// values.
        /// </summary>
        public Credentials InheritedCredentials
        {
            get { return _inheritedCredentials; }
            set
            {
                _inheritedCredentials = value;
                RaisePropertyChanged(() => InheritedCredentials);
            }
        }

        public string InheritedFullPath
        {
            get { return _inheritedFullPath; }
            set
            {
                _inheritedFullPath = value;
                RaisePropertyChanged(() => InheritedFullPath);
            }
        }

        public SecretFolder SecretFolder
        {
            get { return _secretFolder; }
            // No change notification, so bindings will not refresh if the folder object is
            // swapped.
            set { _secretFolder = value; }
        }

        public MvxObservableCollection<FolderViewModel> Folders
        {
            get { return _folders; }
            set
            {
                _folders = value;
                RaisePropertyChanged(() => Folders);
            }
        }

        /// <summary>The mapping profile's name for the repository id the folder belongs to.</summary>
        public string LocalFolderId { get => RepositoryId; set => RepositoryId = value; }

        /// <summary>The mapping profile's name for the folder model the node shows.</summary>
        public SecretFolder Self { get => SecretFolder; set => SecretFolder = value; }

        /// <summary>The parent node; the mapping leaves it unset (the repository node finds parents by id).</summary>
        public FolderViewModel Parent { get; set; }
    }
}
