/*
 * Placeholder tab shown while a session starts. It begins in the wait state and, in Prepare,
 * copies the session id, secret and group from the request. It then uses the session id as its tag
 * and the secret's name as its text. The session members it must supply return null, the default
 * time or completed tasks, so recreating or closing it does nothing.
 */
using Zendedex.ConnectionManager.Common.Models;
using MvvmCross.Commands;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public class StartSessionViewModel : TabViewModelBase<StartSessionRequest>, ISessionViewModel
    {
        private string _id;
        private Secret _secret;
        private bool _removedFromView;

        public StartSessionViewModel()
        {
            IsInWaitState = true;
        }

        public override void Prepare(StartSessionRequest request)
        {
            base.Prepare(request);
            SessionId = request.SessionId;
            Secret = request.Secret;
            Group = request.Group;
        }

        public IMvxCommand<string> ConnectionErrorCommand => null;
        public IMvxCommand ConnectionSuccededCommand => null;
        public IMvxCommand ConnectionLostCommand => null;

        public string SessionId {
            get => _id;
            private set => _id = value;
        }

        public override string Tag => SessionId;

        /// <summary>
        /// Throws NullReferenceException if read before Prepare has assigned a secret.
        /// </summary>
        public override string Text => Secret.Name;

        public Secret Secret
        {
            get => _secret;
            private set => _secret = value;
        }
        public System.DateTime CreatedOn => default(System.DateTime);

        public object ScreenShot => null;

        public bool RemovedFromView
        {
            get => _removedFromView;
            set => _removedFromView = value;
        }

        public System.Threading.Tasks.Task RecreateSession()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }

        public System.Threading.Tasks.Task CloseSession()
        {
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
