/*
 * Collects a username and password for a dialog request and returns them in a response. Prepare
 * seeds UserName and Tag from the request, and the view sends the password through
 * SetPasswordCommand into Password, where it is held as a SecureString. Continue turns the held
 * password back into plain text and finishes with Result true. Cancel, also used when the dialog
 * is closed, finishes with Result false, and every property change notification re-checks whether
 * Continue may run.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.ComponentModel;
using System.Security;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Utils;
using Zendedex.ConnectionManager.Common.Interfaces.Repository;
using AutoMapper;
using Zendedex.ConnectionManager.Core.Managers;
using System.Net;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ConfirmUsernamePasswordDialogViewModel : DialogViewModelBase<ConfirmUsernamePasswordRequest,
        ConfirmUsernamePasswordResponse>,
        ISessionDialogViewModel
    {
        private string _username;

        private SecureString _securePassword;
        /// <summary>
        /// Starts true so that Continue stays disabled until a non-blank password arrives, when the
        /// request needs one.
        /// </summary>
        private bool _isEmptyPassword = true;

        public ConfirmUsernamePasswordDialogViewModel(IMvxNavigationService navigationService, 
            ILocalization localization, 
            ISecretRepositoriesProvider secretRepositoriesProvider,
            IMapper mapper,
            IConfigurationManager configurationManager,
            IAppWaitStateManager appWaitStateManager) 
            : base(navigationService, localization, appWaitStateManager)
        {
            // Goes through Password, which also records whether a password was entered for Continue.
            SetPasswordCommand = new MvxCommand<SecureString>(s => Password = new NetworkCredential(string.Empty, s).Password);
            // Enabled for a non-blank UserName plus either a non-blank password or
            // NeedPasswordForLogin false; for example, user "admin" with no password and
            // NeedPasswordForLogin false enables it.
            ContinueCommand = new MvxCommand(async () => await FinishDialog(new ConfirmUsernamePasswordResponse
            {
                UserName = UserName,
                Password = new NetworkCredential(string.Empty, SecurePassword).Password,
                Result = true
            }), () => !string.IsNullOrWhiteSpace(UserName) && (!_isEmptyPassword || !NeedPasswordForLogin));
                
            CancelCommand = new MvxCommand(async () => await FinishDialog(new ConfirmUsernamePasswordResponse
            {
                Result = false
            }));
        }

        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }

        public IMvxCommand ContinueCommand { get; private set; }
        public IMvxCommand CancelCommand { get; private set; }

        public string Tag { get; set; }

        public string UserName
        {
            get => _username;
            set
            {
                _username = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }

        public string Password
        {
            // Always yields an empty string, so bindings never read the stored password back.
            get => "";
            set
            {
                _isEmptyPassword = string.IsNullOrWhiteSpace(value);
                // Assigning through SecurePassword raises a change for Password, which the
                // interception below turns into a Continue refresh.
                SecurePassword = value.ToSecureString();
            }            
        }

        public bool NeedPasswordForLogin => request.NeedPasswordForLogin;

        private SecureString SecurePassword
        {
            get => _securePassword;
            set
            {
                _securePassword = value;
                RaisePropertyChanged(nameof(Password));
            }
        }


        public override void Prepare(ConfirmUsernamePasswordRequest request)
        {
            base.Prepare(request);

            UserName = request.UserName;
            Tag = request.Tag;
        }

        /// <summary>
        /// Closing takes the Cancel path, so the caller still gets a response with Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            CancelCommand.Execute();
        }

        protected override MvxInpcInterceptionResult InterceptRaisePropertyChanged(PropertyChangedEventArgs changedArgs)
        {
            // Runs on every property change, and the notification itself still goes through.
            ContinueCommand.RaiseCanExecuteChanged();
            return MvxInpcInterceptionResult.NotIntercepted;
        }
    }
}
