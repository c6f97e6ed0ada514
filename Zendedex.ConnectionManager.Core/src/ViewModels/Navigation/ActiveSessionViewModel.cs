/*
 * Holds the display data for one open session tab: creation time, text, secret and its name,
 * session id and a screenshot. Each of these raises a property-changed notification when set, so
 * bound views refresh. The wrapped session view model is stored without notification and is the
 * source UpdateScreenshot reads from, so it must be assigned before that call.
 */
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;
using System;

namespace Zendedex.ConnectionManager.Core.ViewModels.Navigation
{
    public class ActiveSessionViewModel : TabViewModelWithoutRequestBase
    {
        private DateTime _createdOn;
        private string _text;
        private string _secretName;
        private Secret _secret;
        private string _sessionId;
        private object _screenShot;
        private ISessionViewModel _sessionViewModel;

        public ActiveSessionViewModel()
        {            
        }

        public DateTime CreatedOn
        {
            get { return _createdOn; }
            set
            {
                _createdOn = value;
                RaisePropertyChanged(() => CreatedOn);
            }
        }

        public ISessionViewModel SessionViewModel
        {
            get { return _sessionViewModel; }
            // Unlike the other properties, replacing this raises no change notification.
            set { _sessionViewModel = value; }
        }

        /// <summary>
        /// The tab is identified by its session id, so the tag is null until SessionId is set.
        /// </summary>
        public override string Tag => SessionId;

        public string SecretName
        {
            get { return _secretName; }
            set
            {
                _secretName = value;
                RaisePropertyChanged(() => SecretName);
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                RaisePropertyChanged(() => Text);
            }
        }

        public Secret Secret
        {
            get { return _secret; }
            set
            {
                _secret = value;
                RaisePropertyChanged(() => Secret);
            }
        }        

        public string SessionId
        {
            get { return _sessionId; }
            set
            {
                _sessionId = value;
                RaisePropertyChanged(() => SessionId);
            }
        }
        public object ScreenShot {
            get { return _screenShot; }
            set {
                _screenShot = value;
                RaisePropertyChanged(() => ScreenShot);
            }
        }

        /// <summary>
        /// Copies the wrapped session view model's current screenshot through the ScreenShot setter
        /// so the change is announced; throws NullReferenceException if SessionViewModel is still
        /// null.
        /// </summary>
        public void UpdateScreenshot() {
            ScreenShot = SessionViewModel.ScreenShot;
        }
    }
}
