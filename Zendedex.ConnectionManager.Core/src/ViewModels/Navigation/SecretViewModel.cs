/*
 * Extends RepositoryEntityViewModel with a secret model, its type, connection fields and inherited
 * credentials and path. Type and the two inherited values raise change notifications when set;
 * Secret, ConnectionSource and ConnectionType are plain auto-properties whose changes bindings
 * will not see.
 */
namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    using Common.Constants;
    using Common.Models;
    using Common.Models.Security;
    using MvvmCross.ViewModels;

    public class SecretViewModel : RepositoryEntityViewModel
    {
        private SecretType _secretType;
        private Credentials _inheritedCredentials;
        private string _inheritedFullPath;

        public SecretViewModel(){}

        public Credentials InheritedCredentials
        {
            get => _inheritedCredentials;
            set
            {
                _inheritedCredentials = value;
                RaisePropertyChanged(() => InheritedCredentials);
            }
        }

        public string InheritedFullPath
        {
            get => _inheritedFullPath;
            set
            {
                _inheritedFullPath = value;
                RaisePropertyChanged(() => InheritedFullPath);
            }
        }

        /// <summary>
        /// Assigning Secret does not update Type or the other fields; callers set each one
        /// separately.
        /// </summary>
        public Secret Secret { get; set; }
        public SecretType Type
        {
            get => _secretType;
            set
            {
                _secretType = value;
                RaisePropertyChanged(() => Type);
            }
        }
        public string ConnectionSource { get; set; }
        public string ConnectionType { get; set; }
    }
}
