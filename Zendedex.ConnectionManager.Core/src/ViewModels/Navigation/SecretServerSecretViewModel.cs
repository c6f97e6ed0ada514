/*
 * Extends the secret view model with server details: properties, launchers, an access error state
 * and check-in availability. Observable properties raise MvvmCross change notifications on every
 * assignment, while SecretData is a plain auto-property.
 */
namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    using MvvmCross.ViewModels;
    using SecretServer.Constants;
    using SecretServer.Models;
    using Common.Models;

    public class SecretServerSecretViewModel : SecretViewModel
    {
        private MvxObservableCollection<SecretProperty> _properties;
        private AccessSecretError _accessSecretError;
        private MvxObservableCollection<SecretLauncher> _launchers;
        private bool _isCheckInEnabled;

        public SecretServerSecretViewModel()
        {
            // Set through the property so bindings read ErrorNone, and get notified, before
            // anything else assigns it.
            AccessSecretError = AccessSecretError.ErrorNone;
        }

        public AccessSecretError AccessSecretError
        {
            get => _accessSecretError;
            set
            {
                _accessSecretError = value;
                RaisePropertyChanged(nameof(AccessSecretError));
            }
        }
        public MvxObservableCollection<SecretProperty> Properties
        {
            get => _properties;
            set
            {
                // Notifies only when the whole collection is replaced; adds and removes inside it
                // are reported by MvxObservableCollection itself.
                _properties = value;
                RaisePropertyChanged(() => Properties);
            }
        }

        public MvxObservableCollection<SecretLauncher> Launchers
        {
            get => _launchers;
            set
            {
                _launchers = value;
                RaisePropertyChanged(() => Launchers);
            }
        }

        /// <summary>
        /// Raises no notification, so bindings only see the value present when they read it.
        /// </summary>
        public SecretData SecretData { get; set; }
        public bool IsCheckInEnabled
        {
            get
            {
                return _isCheckInEnabled;
            }
            set
            {
                _isCheckInEnabled = value;
                RaisePropertyChanged(() => IsCheckInEnabled);
            }
        }

    }
}
