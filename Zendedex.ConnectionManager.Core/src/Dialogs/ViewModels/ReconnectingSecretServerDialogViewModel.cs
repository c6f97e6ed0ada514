/*
 * Polls a Secret Server connection while a reconnecting dialog is open, then closes the dialog
 * with a response telling the caller whether to keep the existing connection or create a new one.
 * Prepare stores the repository and connection from the request, sets the title and starts the
 * polling loop without awaiting it. Four paths can finish the dialog: cancel (or closing it),
 * reconnect, a successful connection check and the timeout. They share the _shown flag, so only
 * the first to claim it calls FinishDialog, and cancel and reconnect also cancel the shared token
 * to stop the loop's delay.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Exceptions;
using Zendedex.ConnectionManager.Core.Localization;
using Zendedex.ConnectionManager.Core.Managers;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ReconnectingSecretServerDialogViewModel : DialogViewModelBase<ReconnectingSecretServerDialogRequest, ReconnectingSecretServerDialogResponse>
    {
        /// <summary>
        /// Shared by both commands and the polling loop; cancelling it makes the pending one-second
        /// delay throw OperationCanceledException, which ends the loop.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private SecretServerRepository _repository;

        private ISecretServerConnection _connection;

        private string _title;

        /// <summary>
        /// Stays 0 until some path finishes the dialog, then becomes 1; CompareExchange sets it
        /// atomically, so a command and the loop racing each other cannot both send a response.
        /// </summary>
        private int _shown = 0;

        private readonly ISecretServerConnectionManager _secretServerConnectionManager;

        public string Title
        {
            get => _title;
            set => _title = value;
        }

        /// <summary>
        /// 180000 ms is 3 minutes; with a one-second delay before each check, the loop makes at
        /// most about 180 checks.
        /// </summary>
        private const int WaitingTimeoutInMilliseconds = 180000;// a 3 minutes

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand ReconnectCommand { get; private set; }

        public ReconnectingSecretServerDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager, ISecretServerConnectionManager secretServerConnectionManager) : base(navigationService, localization, appWaitStateManager)
        {
            _secretServerConnectionManager = secretServerConnectionManager;

            CancelCommand = new MvxCommand(OnCancelCommand);

            ReconnectCommand = new MvxCommand(OnReconnectCommand);
        }

        private async void OnCancelCommand()
        {
            if (Interlocked.CompareExchange(ref _shown, 1, 0) == 1)
                return;

            _cancellationTokenSource.Cancel();

            await FinishDialog(new ReconnectingSecretServerDialogResponse
            {
                Result = false,
            });
        }

        private async void OnReconnectCommand()
        {
            if (Interlocked.CompareExchange(ref _shown, 1, 0) == 1)
                return;

            // Cancelled after claiming _shown so the loop stops waiting; reconnect reports success
            // but asks for a fresh connection.
            _cancellationTokenSource.Cancel();

            await FinishDialog(new ReconnectingSecretServerDialogResponse
            {
                Result = true,
                NeedToCreateNewConnection = true
            });
        }

        public override void Prepare(ReconnectingSecretServerDialogRequest request)
        {
            base.Prepare(request);

            _repository = request.Repository;

            _connection = request.SecretServerConnection;

            Title = string.Format(TextSource.GetText(LocalizationKeys.ReconnectingFromRepository), _repository.Name);

            // Not awaited, so Prepare returns right away while polling runs on; the cancellation
            // exception is caught inside RunListener.
            RunListener();
        }

        private async Task RunListener()
        {
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                // Elapsed time is checked only between iterations, so a slow CheckConnection call
                // can push the end past the limit.
                while (sw.ElapsedMilliseconds <= WaitingTimeoutInMilliseconds)
                {
                    await Task.Delay(TimeSpan.FromSeconds(1), _cancellationTokenSource.Token);

                    try
                    {
                        // Any exception from the check is swallowed below, so a failing check
                        // counts like a false result and polling continues.
                        var isConnected = await _secretServerConnectionManager.CheckConnection(_connection);

                        if (isConnected)
                        {
                            // If a command has already finished the dialog, the loop exits here
                            // instead of sending a second response.
                            if (Interlocked.CompareExchange(ref _shown, 1, 0) == 1)
                                return;

                            await FinishDialog(new ReconnectingSecretServerDialogResponse
                            {
                                Result = true,
                                NeedToCreateNewConnection = false
                            });
                        }
                    }
                    catch
                    {
                        // nop;
                    }
                }

                // 3 minutes is out
                if (Interlocked.CompareExchange(ref _shown, 1, 0) == 1)
                    return;

                // The timeout gives the same response as the reconnect command.
                await FinishDialog(new ReconnectingSecretServerDialogResponse
                {
                    Result = true,
                    NeedToCreateNewConnection = true
                });
            }
            catch (OperationCanceledException)
            {
                // nop
            }
        }

        /// <summary>
        /// Closing the dialog any other way is treated as cancel, returning Result false.
        /// </summary>
        protected override void CloseDialogAction()
        {
            OnCancelCommand();
        }
    }
}
