/*
 * Shows a tab for a group of SSH sessions, keeps them in an observable list with a count and
 * localized count text, and sends shell commands or keystrokes to all of them at once. The
 * constructor starts a background loop that publishes a timer message once a second while the tab
 * is selected and has sessions. A main-thread subscriber then refreshes every session's screenshot
 * and raises an interaction for the view. Tag reads the group set in Prepare. Close unsubscribes,
 * cancels the loop and awaits it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AutoMapper;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public class SshGroupViewModel : TabViewModelBase<CreateSshGroupRequest>, ISecretGroupViewModel
    {
        /// <summary>
        /// Started in the constructor and awaited in Close after cancellation, so Close returns
        /// only once the loop has exited.
        /// </summary>
        private readonly Task _workerTask;
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Holds 0 or 1 and is changed only through Interlocked, acting as a lock so that only one
        /// broadcast to the sessions runs at a time.
        /// </summary>
        private int _isExecutingCommands;

        private int _sessionsCount;
        private readonly IMapper _mapper;
        /// <summary>
        /// The last list passed to the screenshot manager, kept so an unchanged list is not sent
        /// again.
        /// </summary>
        private IEnumerable<string> _observingSessions;

        private string _text;
        private string _sessionsCountText;

        private readonly IMvxMessenger _messenger;
        private readonly IAppSettings _appSettings;
        private readonly ISessionManager _sessionManager;
        private readonly ISecretGroupManager _secretGroupManager;
        private readonly MvxSubscriptionToken _tokenScreenShotTimer;
        private readonly IMvxNavigationService _navigationService;
        private readonly IScreenshotsClientsManager _screenshotsManager;

        private MvxObservableCollection<ActiveSessionViewModel> _sessions =
            new MvxObservableCollection<ActiveSessionViewModel>();

        public SshGroupViewModel(
            ISessionManager sessionManager,
            ISecretGroupManager secretGroupManager,
            IMvxNavigationService navigationService,
            IMvxMessenger messenger,
            IAppWaitStateManager appWaitStateManager,
            IScreenshotsClientsManager screenshotsManager,
            IMapper mapper,
            IAppSettings appSettings)
        {
            _secretGroupManager = secretGroupManager;
            _screenshotsManager = screenshotsManager;
            _navigationService = navigationService;
            _sessionManager = sessionManager;
            _appSettings = appSettings;
            _messenger = messenger;
            _mapper = mapper;

            CloseCommand = new MvxCommand(CloseAction);
            SetTabNameCommand = new MvxCommand<string>(SetTabName);
            OpenSessionCommand = new MvxCommand<object>(OpenSessionAction);
            ExecuteCommandsCommand = new MvxCommand<string[]>(ExecuteCommandsAction);
            SendConsoleKeyCommand = new MvxCommand<(ConsoleKey, string)>(SendConsoleKeyAction);

            _tokenScreenShotTimer = messenger
                .SubscribeOnMainThread<ScreenShotTimeoutMessage>(ScreenShotTimerMessageReceived);

            UpdateScreenShotsInteraction = new MvxInteraction();

            _workerTask = WorkerTask();
            SessionsCount = 0;
        }

        public IMvxCommand OpenSessionCommand { get; private set; }
        public IMvxCommand<string> SetTabNameCommand { get; protected set; }
        public IMvxCommand<string[]> ExecuteCommandsCommand { get; private set; }
        public IMvxCommand<(ConsoleKey, string)> SendConsoleKeyCommand { get; private set; }
        public MvxInteraction UpdateScreenShotsInteraction { get; private set; }

        /// <summary>
        /// Comparing 1 with 1 never changes the field; the call is only an atomic read of the
        /// current flag.
        /// </summary>
        public bool IsExecutingCommands => Interlocked.CompareExchange(ref _isExecutingCommands, 1, 1) == 1;

        public override string Tag => Group.Id;

        public override string Text
        {
            get => _text;
            set
            {
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        public MvxObservableCollection<ActiveSessionViewModel> Sessions
        {
            get => _sessions;
            set
            {
                _sessions = value;
                var _ = RaisePropertyChanged(nameof(Sessions));
            }
        }

        public int SessionsCount
        {
            get => _sessionsCount;
            set
            {
                _sessionsCount = value;
                // Chooses the format by count: 0 or below uses the no-sessions text, 1 the
                // singular text, and anything above 1 the plural text, so 3 formats the plural
                // text with 3.
                SessionsCountText = string.Format(
                    TextSource.GetText(
                        _sessionsCount <= 1 ?
                            _sessionsCount == 1 ? Strings.SessionCountTitleText :
                                Strings.NoSessionCountTitleText :
                            Strings.SessionsCountTitleText),
                    _sessionsCount);
                var _ = RaisePropertyChanged(nameof(SessionsCount));
            }
        }

        public string SessionsCountText
        {
            get => _sessionsCountText;
            set
            {
                _sessionsCountText = value;
                var _ = RaisePropertyChanged(nameof(SessionsCountText));
            }
        }

        public override void Prepare(CreateSshGroupRequest request)
        {
            Group = request.Group;
            Text = Group.Name;
        }

        private void SetTabName(string name)
        {
            Text = name;
        }

        public void UpdateObservingSessions(List<string> sessions)
        {
            // If either list is null, it counts as changed only when they are not the same
            // reference, so null to null is skipped. Otherwise the lists are compared element by
            // element in order, so ["a","b"] against ["b","a"] counts as changed.
            if (_observingSessions == null || sessions == null
                ? !ReferenceEquals(_observingSessions, sessions)
                : !_observingSessions.SequenceEqual(sessions))
            {
                // Stores the caller's list itself, not a copy.
                _observingSessions = sessions;
                _screenshotsManager.SetSessionsForClient(Tag, sessions);
            }
        }

        private void ScreenShotTimerMessageReceived(ScreenShotTimeoutMessage message)
        {
            // Every group receives every timer message, because the subscription does not check
            // the sender, so only the selected tab refreshes.
            if (Selected)
            {
                // Iterates over a copied list rather than over Sessions itself.
                Sessions.ToList().ForEach(session => session.UpdateScreenshot());
                UpdateScreenShotsInteraction.Raise();
            }
        }

        public Task RemoveSession(string sessionId)
        {
            // A missing id is ignored, and the count drops only when a view model was removed, so
            // SessionsCount follows Sessions as long as changes go through these two methods.
            var session = Sessions.FirstOrDefault(
                viewModel => viewModel.SessionId == sessionId);
            if (session != null)
            {
                Sessions.Remove(session);
                SessionsCount--;
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Adds a session only if the session manager knows it, it is an SSH session and it is not
        /// already listed, so duplicate adds have no effect.
        /// </summary>
        public Task AddSession(string sessionId)
        {
            // We only support SSH
            if (_sessionManager.TryGetSession(sessionId, out var session) &&
                session is ISshSessionViewModel && 
                !Sessions.Any(viewModel => viewModel.SessionId == sessionId))
            {
                Sessions.Add(_mapper.Map<ActiveSessionViewModel>(session));
                SessionsCount++;
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Runs on the thread pool after the first await and reads SessionsCount and Selected from
        /// there. The subscription delivers the published message on the main thread.
        /// </summary>
        private async Task WorkerTask()
        {
            try
            {
                while (true)
                {
                    if (SessionsCount > 0 && Selected)
                    {
                        _messenger.Publish(new ScreenShotTimeoutMessage(this)); 
                    }
                    // Cancellation from Close makes this delay throw, which ends the loop. The
                    // empty catch swallows every exception, so awaiting this task never throws.
                    await Task.Delay(1000, _cancellationTokenSource.Token).ConfigureAwait(false);
                }
            }
            catch { }
        }

        protected override bool CanClose() => true;
        /// <summary>
        /// Unsubscribing stops further screenshot refreshes, and cancelling wakes the loop out of
        /// its delay so the await can finish.
        /// </summary>
        public override async void Close()
        {
            base.Close();
            _messenger.Unsubscribe<ScreenShotTimeoutMessage>(_tokenScreenShotTimer);
            _cancellationTokenSource.Cancel();
            await _workerTask
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the group manager to close this group by id instead of closing the tab directly.
        /// </summary>
        protected override async void CloseAction()
        {
            await _secretGroupManager
                .CloseGroup(Group.Id)
                .ConfigureAwait(false);
        }

        private async void OpenSessionAction(object parameter)
        {
            if (parameter is ActiveSessionViewModel session)
            {
                await _sessionManager
                    .OpenSession(session.SessionId)
                    .ConfigureAwait(false);
            }
        }

        private async void ExecuteOnEachSession(Func<ISshSessionViewModel, Task> action)
        {
            // Sets the flag to 1 only if it was 0. A result of 1 means another broadcast is
            // running, so this request is dropped, not queued.
            if (Interlocked.CompareExchange(ref _isExecutingCommands, 1, 0) == 1)
            {
                // Currently executing, do not corrupt
                return;
            }

            try
            {
                // On the Mac, actions start one session at a time with 270 ms between starts. The
                // returned tasks are not awaited, so with 4 sessions the flag stays set for about
                // 4 × 270 = 1080 ms.
                if (_appSettings.IsMacApp)
                {
                    // Copied first so the loop is not affected by changes to Sessions during the
                    // delays.
                    var sessions = Sessions.Select(selector: viewModel => viewModel.SessionViewModel as ISshSessionViewModel).ToList();
                    foreach (var session in sessions)
                    {
                        var __ = action(session);
                        // Close's cancellation makes this throw. The catch below skips the
                        // remaining sessions, and the flag is still reset.
                        await Task.Delay(270, _cancellationTokenSource.Token).ConfigureAwait(false);
                    }
                }
                else
                {
                    // Parallel.ForEach only starts each action on pool threads without awaiting
                    // the returned tasks. Task.Run keeps the calling thread free, and the flag is
                    // released once every action has been started.
                    var snapshot = Sessions.ToList();
                    await Task.Run(() => Parallel.ForEach(snapshot, session =>
                    {
                        var _ = action(session.SessionViewModel as ISshSessionViewModel);
                    })).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) { }

            // Puts the flag back from 1 to 0 so the next command or keystroke can run.
            Interlocked.CompareExchange(ref _isExecutingCommands, 0, 1);
        }

        private void ExecuteCommandsAction(string[] parameter)
        {
            ExecuteOnEachSession(session => session.ExecuteCommand(parameter));
        }

        private async void SendConsoleKeyAction((ConsoleKey key, string character) tuple)
        {
            // The confirmation shows the key's character and carries this group's id as its tag.
            var request = new ConfirmationRequest(Strings.SendKeystrokeText, tuple.character) { Tag = Tag };
            // The navigation result is cast to bool, and the key is sent to every session only
            // when the user confirms.
            if ((bool)await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request))
            {
                ExecuteOnEachSession(session => session.ExecuteConsoleKeyCommand(tuple.key));
            }
        }

        /// <summary>
        /// Carries no data beyond its sender. Each group handles every instance, whichever group
        /// published it.
        /// </summary>
        internal class ScreenShotTimeoutMessage : MvxMessage
        {
            public ScreenShotTimeoutMessage(object sender) : base(sender)
            {
            }
        }
    }
}
