/*
 * Base view model for one remote session tab. Prepare takes the session id and secret from the
 * request, and the connection callbacks track whether the session is connected, which gates the
 * reconnect, full-screen and close commands. A successful connection starts a background loop that
 * asks the view for a screenshot and then calls the overridable save hook, repeating until the
 * token source is cancelled. CloseSession uses an interlocked flag so its teardown runs once: it
 * cancels the loop, waits for it to end, then raises the close interaction. RecreateSession and
 * ReconnectAction clear that flag so a later close is processed again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Interfaces;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Interactions;
using Zendedex.ConnectionManager.Core.Managers;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public abstract class SessionViewModelBase<TRequest, TSecret> : TabViewModelBase<TRequest>, ISessionViewModel
        where TRequest : CreateSessionRequest<TSecret>
        where TSecret : Common.Models.Secret
    {
        #region Fields

        /// <summary>
        /// Count of one, so screenshot requests from the loop, Execute and WillDeselect are raised
        /// one at a time; later callers wait asynchronously for the lock.
        /// </summary>
        private readonly SemaphoreSlim screenshotLock = new SemaphoreSlim(1, 1);
        protected TSecret secret;
        protected CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        protected string sessionId;
        protected Task updateScreenshotsTask;
        /// <summary>
        /// 0 while open, 1 once CloseSession has started; changed only through Interlocked calls.
        /// </summary>
        protected int closeTabFlag;
        protected int screenShotFlag;
        protected readonly ISessionManager sessionManager;
        /// <summary>
        /// Pause between loop iterations in the normal case.
        /// </summary>
        protected const int CreateScreenshotTimeoutMs = 3000;
        protected bool isConnected;
        protected bool isWin;
        protected bool frequentScreenShots;

        #endregion //Fields

        #region Properties

        protected readonly IAppWaitStateManager appWaitStateManager;
        /// <summary>
        /// Shorter pause, used when the session records video or the frequent screenshots setting
        /// is on.
        /// </summary>
        protected const int CreateScreenshotForVideoTimeoutMs = 1000;
        protected readonly IScreenshotsClientsManager screenshotsClientsManager;

        #endregion //Properties

        #region Constructor

        public SessionViewModelBase(ISessionManager sessionManager,
            IAppWaitStateManager appWaitStateManager,
            IScreenshotsClientsManager screenshotsClientsManager, IAppSettings appSettings) 
        {
            // Chooses which capture condition the loop uses, and whether Execute and WillDeselect
            // take a frame.
            isWin = !appSettings.IsMacApp;
            this.sessionManager = sessionManager;
            this.appWaitStateManager = appWaitStateManager;
            frequentScreenShots = appSettings.FrequentScreenShots;
            this.screenshotsClientsManager = screenshotsClientsManager;
            ConnectionLostCommand = new MvxCommand(ConnectionLostAction);
            ConnectionSuccededCommand = new MvxCommand(ConnectionSuccededAction);
            ConnectionErrorCommand = new MvxCommand<string>(ShowConnectionError);
            TakeScreenshotInteraction = new MvxInteraction<TakeScreenshotRequest>();
            ToggleFullScreenInteraction = new MvxInteraction<int>();
            EnterFullScreenModeInteraction = new MvxInteraction();
            ExitFullScreenModeInteraction = new MvxInteraction();
            CloseSessionInteraction = new MvxInteraction();
        }

        #endregion //Constructor

        #region Public Properties

        public Common.Models.Secret Secret => secret;
        public string SessionId => sessionId;

        public object ScreenShot { get; set; }

        /// <summary>
        /// Tab identity follows the session id assigned in Prepare.
        /// </summary>
        public override string Tag => SessionId;

        public virtual bool IsVideoRecording => false;

        public DateTime CreatedOn { get; private set; }

        #endregion // Public Properties

        #region Public Helper Properties

        public bool IsProtocolHandlerSession { get; protected set; }
        /// <summary>
        /// True only when the concrete view model implements IRdpSessionViewModel; on Windows the
        /// loop uses it to skip RDP tabs that are not selected.
        /// </summary>
        public bool IsRdpSecret => this is IRdpSessionViewModel;

        public IMvxCommand ConnectionLostCommand { get; private set; }
        public IMvxCommand ConnectionSuccededCommand { get; private set; }
        public IMvxCommand<string> ConnectionErrorCommand { get; private set; }

        #endregion //Public Helper Prties

        #region Interactions

        public MvxInteraction<TakeScreenshotRequest> TakeScreenshotInteraction { get; private set; }

        public MvxInteraction<int> ToggleFullScreenInteraction { get; private set; }

        /// <summary>
        /// Not created in the constructor, so it must be assigned before RecreateSession raises it.
        /// </summary>
        public MvxInteraction<TSecret> RecreateSessionInteraction { get; set; }

        public MvxInteraction EnterFullScreenModeInteraction { get; private set; }

        public MvxInteraction ExitFullScreenModeInteraction { get; private set; }

        public MvxInteraction CloseSessionInteraction { get; private set; }


        #endregion //Interactions

        #region Methods

        public bool RemovedFromView { get; set; }

        #region Prepare
        public override void Prepare(TRequest request)
        {
            base.Prepare(request);

            // Local time at preparation, not at connection.
            CreatedOn = DateTime.Now;
            sessionId = request.SessionId;
            secret = request.Secret;
            Group = request.Group;
        }
        #endregion // Prepare

        #region RecreateSession

        public virtual Task RecreateSession()
        {
            // Sets the flag back from 1 to 0 so the next CloseSession is not skipped. A new token
            // source is needed because after a close the old one is cancelled, and Task.Delay on
            // it would throw at once and end the next loop.
            Interlocked.CompareExchange(ref closeTabFlag, 0, 1);
            cancelTokenSource = new CancellationTokenSource();
            RecreateSessionInteraction.Raise(secret);
            return Task.FromResult(0);
        }
        #endregion // RecreateSession

        #region Reconnect

        protected override void SetWaitStateAction(bool waitState)
        {
            IsInWaitState = waitState;
        }

        protected override bool CanReconnect()
        {
            // Protocol handler sessions can never be reconnected from the tab.
            return isConnected && !IsInWaitState && !IsProtocolHandlerSession;
        }

        protected override async void ReconnectAction()
        {
            // Cleared first so the reconnect and full-screen checks stay false until
            // ConnectionSuccededAction sets it again.
            isConnected = false;

            IsInFullScreen = false;

            Interlocked.CompareExchange(ref closeTabFlag, 0, 1);
            await sessionManager.RecreateSession(sessionId);
        }

        #endregion // Reconnect

        #region ToggleFullScreen

        protected override bool CanToggleFullScreen(int type)
        {
            return isConnected && !IsInWaitState;
        }

        protected override void ToggleFullScreenAction(int type)
        {
            // The type argument is passed through unchanged to the view handler.
            IsInFullScreen = !IsInFullScreen;
            ToggleFullScreenInteraction.Raise(type);
        }
        #endregion //ToggleFullScreen

        #region Enter Full Screen

        protected override bool CanEnterFullScreen()
        {
            return isConnected && !IsInWaitState;
        }

        protected override bool CanExitFullScreen()
        {
            return isConnected && !IsInWaitState;
        }

        protected override void EnterFullScreenAction()
        {
            IsInFullScreen = true;
            EnterFullScreenModeInteraction.Raise();
        }

        protected override void ExitFullScreenAction()
        {
            IsInFullScreen = false;
            ExitFullScreenModeInteraction.Raise();
        }

        /// <summary>
        /// The view has already left full screen, so only local state is synced and no interaction
        /// is raised.
        /// </summary>
        protected override void FullScreenExitedAction()
        {
            IsInFullScreen = false;
        }

        #endregion //Exit Full Screen

        #region Close

        public async Task CloseSession()
        {
            // CompareExchange returns the earlier value: the first call sees 0, stores 1 and
            // continues, and any later call sees 1 and returns.
            if (1 == Interlocked.CompareExchange(ref closeTabFlag, 1, 0)) return;

            // Makes the pending Task.Delay in the loop throw OperationCanceledException, which
            // ends the loop.
            cancelTokenSource.Cancel();
            if (updateScreenshotsTask != null)
            {
                try
                {
                    // Waiting here means the loop has stopped raising screenshot requests before
                    // the close interaction. Errors are swallowed so the close interaction is
                    // still raised.
                    await updateScreenshotsTask.ConfigureAwait(false);
                }
                catch
                {
                    //Ignore it
                }
            }

            CloseSessionInteraction.Raise();
        }
        protected override async void CloseAction()
        {
            // Makes CanClose false, so the close command cannot fire again while the manager is
            // closing the session.
            IsInWaitState = true;

            await sessionManager.CloseSession(sessionId);
        }

        protected override bool CanClose()
        {
            return !IsInWaitState;
        }

        #endregion //Close

        #region ConnectionSuccededAction
        protected async void ConnectionSuccededAction()
        {
            isConnected = true;
            // Not awaited here; the task is kept so CloseSession can cancel the loop and wait for
            // it.
            updateScreenshotsTask = UpdateScreenshots();
            // Re-evaluates the command checks now that isConnected is true.
            UpdateTabCommands();

            await sessionManager.UpdateSessionClientConnected(SessionId)
                .ConfigureAwait(false);
        }

        #endregion //ConnectionSuccededAction

        #region ConnectionLostAction
        private async void ConnectionLostAction()
        {
            // A lost connection closes the session through the manager rather than trying to
            // reconnect.
            await sessionManager.CloseSession(sessionId);
        }

        #endregion //ConnectionLostAction

        #region ConnectionErrorAction

        private async void ShowConnectionError(string message)
        {
            // The dialog is shown only for a non-empty message on a session with no group. The
            // session is closed in every case, and when a dialog is shown, only after it returns.
            if (!string.IsNullOrEmpty(message) && Group == null)
            {
                var dialogRequest = new ErrorDialogRequest {Message = message, Tag = sessionId};

                await sessionManager.SessionToUserInterraction<ErrorDialogViewModel, ErrorDialogRequest, bool>(SessionId, dialogRequest);
                dialogRequest = null;
            }
            await sessionManager.CloseSession(sessionId);
        }

        #endregion //ConnectionErrorAction

        #region Update Screenshots

        private async Task UpdateScreenshots()
        {
            
            // Read once, so the delay and the capture condition stay fixed for this run of the
            // loop.
            var isVideoRecording = IsVideoRecording;
            
            var delay = (isVideoRecording || frequentScreenShots) ? CreateScreenshotForVideoTimeoutMs : CreateScreenshotTimeoutMs; 
            try
            {
                while (true)
                {
                    // On Windows, non-RDP sessions are always captured and RDP sessions only while
                    // their tab is selected. Elsewhere a frame is taken only while recording or
                    // while screenshot clients are registered for this session.
                    if (isWin
                        ? (!IsRdpSecret || Selected)
                        : (isVideoRecording || screenshotsClientsManager.AreClientsForSession(SessionId)))
                    {
                        // When the lock is free, this finishes synchronously before SaveScreenshot
                        // runs; when it is held, it returns at the lock wait and completes later.
                        CreateScreenshot();
                        await SaveScreenshot().ConfigureAwait(false);
                    }

                    await Task.Delay(delay, cancelTokenSource.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                //Do nothing
            }
        }

        /// <summary>
        /// Hands the loop's frame on; sessions launched through a server record it there.
        /// </summary>
        protected virtual Task SaveScreenshot() => Task.CompletedTask;

        #endregion //Update Screenshots

        #region Execute
        /// <summary>
        /// Runs the action only while connected, and on Windows takes a frame right after it. The
        /// returned task is already complete.
        /// </summary>
        protected Task Execute(Action action)
        {
            if (isConnected)
            {
                action.Invoke();
                if(isWin)
                    CreateScreenshot();
            }

            return Task.FromResult(0);
        }

        #endregion // Execute

        #region Create Screenshot

        protected async void CreateScreenshot()
        {
            await screenshotLock.WaitAsync().ConfigureAwait(false);
            try
            {
                var request = new TakeScreenshotRequest();
                // The view's handler fills in request.Screenshot during Raise. ScreenShot gets
                // whatever was set there, which is null if no handler set it.
                TakeScreenshotInteraction.Raise(request);
                ScreenShot = request.Screenshot;
                request = null;
            }
            catch {
                //Do nothing
            }
            finally
            {
                screenshotLock.Release();
            }
        }

        #endregion //Create Screenshot

        #region WillDeselect
        protected override void WillDeselect() 
        {
            // Takes a last frame before the tab loses selection. On Windows the loop stops
            // capturing RDP tabs once they are deselected, so this keeps ScreenShot current.
            if (isWin && isConnected)
                CreateScreenshot();
        }
        #endregion // WillDeselect

        #endregion //Methods
    }
}
