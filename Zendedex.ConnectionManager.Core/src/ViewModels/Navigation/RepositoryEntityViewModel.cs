/*
 * Base node for a secret or folder in the navigation tree and explorer grid. Display state (name,
 * favorite flag, paths, both selection flags and column values) raises property-changed
 * notifications when set. Identity fields (Id, RepositoryId, IsFolder, Entity) are plain
 * auto-properties filled in when the node is built. UniqueKey joins repository id and entity id
 * with a slash, so two entities sharing an id in different repositories get different keys, for
 * example "repoA/5" and "repoB/5".
 */
using Zendedex.ConnectionManager.Common.Models;
using MvvmCross.ViewModels;
using System.Collections.Generic;

namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    /// <summary>
    /// This ViewModel represents a single repository entity (secret or folder) in the navigation control
    /// </summary>
    public class RepositoryEntityViewModel : MvxViewModel
    {
        private string _name;
        private bool _isFavorite;
        private string _folderPath;
        private string _fullPath;
        private bool _isMultiSelected;
        private Dictionary<string, object> _columnValues;

        public RepositoryEntityViewModel()
        {            
        }

        public string Id { get; set; }

        /// <summary>
        /// FolderViewModel sets this to true in its constructor; other nodes keep the default
        /// false.
        /// </summary>
        public bool IsFolder { get; set; }

        public string RepositoryId { get; set; }

        public SecretRepositoryEntity Entity { get; set; }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                _isFavorite = value;
                RaisePropertyChanged(() => IsFavorite);
            }
        }

        public string FolderPath
        {
            get { return _folderPath; }
            set
            {
                _folderPath = value;
                RaisePropertyChanged(() => FolderPath);
            }
        }

        public string FullPath
        {
            get { return _fullPath; }
            set
            {
                _fullPath = value;
                RaisePropertyChanged(() => FullPath);
            }
        }

        /// <summary>
        /// Kept apart from IsSelected, so a row can carry either flag without affecting the other.
        /// </summary>
        public bool IsMultiSelected { get { return _isMultiSelected; }
            set { _isMultiSelected = value;  RaisePropertyChanged(() => IsMultiSelected); } }

        /// <summary>Key of the entity across repositories (the explorer keeps selections by it).</summary>
        public string UniqueKey => $"{RepositoryId}/{Id}";

        private bool _isSelected;

        /// <summary>Whether the row is selected in the explorer's grid.</summary>
        public bool IsSelected { get { return _isSelected; }
            set { _isSelected = value; RaisePropertyChanged(() => IsSelected); } }

        /// <summary>
        /// Starts null; assigning a new dictionary notifies bindings, but adding or changing
        /// entries in the existing dictionary does not.
        /// </summary>
        public Dictionary<string,object> ColumnValues
        {
            get { return _columnValues; }
            set
            {
                _columnValues = value;
                RaisePropertyChanged(() => ColumnValues);
            }
        }
    }
}
