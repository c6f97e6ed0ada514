/*
 * Keeps a tab's list of active sessions in step with the session manager and drives periodic
 * screenshot refreshes for those sessions. The constructor subscribes to connected and closed
 * messages on the main thread to add or remove entries. It also starts a loop that publishes an
 * UpdateScreenshotsMessage at each refresh interval, and the handler for that message refreshes
 * screenshots only while the tab is selected. ViewAppearing rebuilds the whole list from the
 * session manager. Close unsubscribes from the messages, cancels the loop and waits for it to end.
 */
using AutoMapper;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Constants;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.Messages;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
	public sealed class ActiveSessionsViewModel : TabViewModelWithoutRequestBase
	{
		private readonly int _refreshRate;
		private readonly IMapper _mapper;
		private CancellationTokenSource _refreshSource = new CancellationTokenSource();
		private IEnumerable<string> _observingSessions;
		private readonly IMvxMessenger _messenger;
		private readonly IAppSettings _appSettings;

		private readonly ISessionManager _sessionManager;
		private readonly MvxSubscriptionToken _sessionStartedSubscriptionToken;
		private readonly IScreenshotsClientsManager _screenshotsManager;
		private readonly MvxSubscriptionToken _sessionClosedSubscriptionToken;
		private readonly MvxSubscriptionToken _updateScreenshotsSubscriptionToken;

        private Task _sessionsRefresh;

        public ActiveSessionsViewModel(IMvxMessenger messenger, ISessionManager sessionManager, IScreenshotsClientsManager screenshotsManager, IMapper mapper, IAppSettings appSettings)
		{
			_mapper = mapper;
			_messenger = messenger;
			_appSettings = appSettings;

			_sessionManager = sessionManager;
			_screenshotsManager = screenshotsManager;

			// Interval in milliseconds for the refresh loop: 1,000 on Mac and 4,000 elsewhere.
			_refreshRate = appSettings.IsMacApp ? 1_000 : 4_000;

			_sessionStartedSubscriptionToken = messenger.SubscribeOnMainThread<SessionManagerSessionConnectedMessage>((m) =>
			{
				// A duplicate connected message for a session already in the list adds no second
				// entry.
				if (Sessions.Any(s => s.SessionId == m.SessionId))
					return;

				// Sessions the manager doesn't know, or that are marked removed from view, are not
				// added.
				if (_sessionManager.TryGetSession(m.SessionId, out var session) && !session.RemovedFromView)
				{
					Sessions.Add(_mapper.Map<ActiveSessionViewModel>(session));
					// On Mac the Sessions property change is raised as well, in addition to the
					// collection's own change notification.
					if (_appSettings.IsMacApp)
						RaisePropertyChanged(() => Sessions);
				}
			});
			_sessionClosedSubscriptionToken = messenger.SubscribeOnMainThread<SessionManagerSessionClosedMessage>((m) =>
			{
				var session = Sessions.FirstOrDefault(s => s.SessionId == m.SessionId);
				if (session != null)
				{
					Sessions.Remove(session);
					if (_appSettings.IsMacApp)
						RaisePropertyChanged(() => Sessions);
				}
			});
			_updateScreenshotsSubscriptionToken = messenger.SubscribeOnMainThread<UpdateScreenshotsMessage>((m) =>
			{
				// The loop keeps publishing while the tab is unselected, but nothing is refreshed
				// until it is selected again.
				if (!Selected) return;

				// Each session refreshes its screenshot first, and only then is the view signalled
				// through the interaction.
				Sessions.ToList().ForEach(x => x.UpdateScreenshot());
				UpdateScreenShotsInteraction.Raise();
			});

			OpenSessionCommand = new MvxCommand<object>(async (s) =>
			{
				if (s is ActiveSessionViewModel session)
				{
					await _sessionManager.OpenSession(session.SessionId);
				}
			});

            // The task is kept so that Close can await it after cancelling.
            _sessionsRefresh = SessionsRefreshAsync();
			UpdateScreenShotsInteraction = new MvxInteraction();
		}

		public IMvxCommand OpenSessionCommand { get; private set; }

		public override TabModelImage? Image => TabModelImage.ActiveSessions;

		public MvxInteraction UpdateScreenShotsInteraction { get; private set; }

        public MvxObservableCollection<ActiveSessionViewModel> Sessions
        {
            get => _sessions;
            set
            {
                _sessions = value;
                _ = RaisePropertyChanged(() => Sessions);
            }
        }
        private MvxObservableCollection<ActiveSessionViewModel> _sessions = new MvxObservableCollection<ActiveSessionViewModel>();

		/// <summary>
		/// Unsubscribing comes first so that no further messages reach the handlers. The await
		/// completes once the cancelled delay throws and the loop's catch swallows it.
		/// </summary>
		public override async void Close()
		{
			_messenger.Unsubscribe<SessionManagerSessionConnectedMessage>(_sessionStartedSubscriptionToken);
			_messenger.Unsubscribe<SessionManagerSessionClosedMessage>(_sessionClosedSubscriptionToken);
			_messenger.Unsubscribe<UpdateScreenshotsMessage>(_updateScreenshotsSubscriptionToken);

			_refreshSource.Cancel();
			await _sessionsRefresh;
		}

        /// <summary>
        /// Replaces the whole collection, ordered by CreatedOn, so the setter raises a change for
        /// Sessions.
        /// </summary>
        public override void ViewAppearing()
        {
            //  Update sessions list every time the view is displayed
            Sessions = new MvxObservableCollection<ActiveSessionViewModel>(
                _mapper.Map<IEnumerable<ActiveSessionViewModel>>(_sessionManager.GetSessions().Where(s => !s.RemovedFromView)).OrderBy(s => s.CreatedOn)
            );
        }

        public void UpdateObservingSessions(List<string> sessions)
		{
			// The list is forwarded only when it changes: either both are non-null and their
			// sequences differ, or exactly one of old and new is null. For example, [a,b] followed
			// by [a,b] sends nothing, while [a,b] followed by [b,a] sends, because order counts.
			if (((_observingSessions != null && sessions != null) && !_observingSessions.SequenceEqual(sessions)) || (_observingSessions == null) != (sessions == null))
			{
				_observingSessions = sessions;

				_screenshotsManager.SetSessionsForClient(Tag, sessions);
			}
		}

		internal class UpdateScreenshotsMessage : MvxMessage
		{
			public UpdateScreenshotsMessage(object sender) : base(sender)
			{
			}
		}

		/// <summary>
		/// Publishes at once and then once per interval until cancelled. A cancellation during the
		/// delay throws and ends the loop.
		/// </summary>
		private async Task SessionsRefreshAsync()
		{
			try
			{
				while (!_refreshSource.IsCancellationRequested)
				{
					_messenger.Publish(new UpdateScreenshotsMessage(this));

					await Task.Delay(_refreshRate, _refreshSource.Token);
				}
			}
			catch
			{
				//exceptions eaten to handle the 
				//task exiting that might be thrown using the cancellation token
				//we want to fully exit once a task is cancelled
			}
		}
	}
}
