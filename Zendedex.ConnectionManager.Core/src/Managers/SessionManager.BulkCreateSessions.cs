/*
 * Opens sessions for a batch of secrets in parallel, throttled by the shared _concurrentBulkOpens
 * semaphore and staggered by growing delays. Each outcome is tallied with Interlocked counters,
 * and a countdown is polled until every secret has finished. One summary notification is then
 * shown, serialized by _bulkOpenNotificationLock. On cancellation, sessions belonging to the
 * context's group are removed and closed instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.Dialogs.ViewModels;
using Zendedex.ConnectionManager.Core.Exceptions;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial class SessionManager : ISessionManager
    {
        #region Public Methods

        public async Task BulkCreateSessions(IEnumerable<Secret> secrets, BulkOpenContext bulkOpenContext = null)
        {
            var clonedSecrets = secrets.Select(x => MapSecret(x)).ToList();

            // Starts at -1 so the first increment yields 0 and the first secret is not delayed;
            // the third waits 2*170 = 340 ms on Mac and 20 ms elsewhere.
            var invocations = -1;
            var fail = 0;
            var denied = 0;
            var inconclusive = 0;
            // Counted down once per secret; the polling loop below waits for it to reach zero.
            var total = clonedSecrets.Count;

            var context = bulkOpenContext ?? new BulkOpenContext();
            var cancelToken = context.CancellationToken ?? new CancellationTokenSource().Token;

            try
            {
                // List.ForEach does not await an async lambda, so Task.Run returns once the
                // lambdas reach their first await; completion is tracked through total instead.
                await Task.Run(() => clonedSecrets.ForEach(async secret =>
                {
                    // Guards the Release in finally so the semaphore is released only when
                    // WaitAsync actually succeeded.
                    var entered = false;
                    try
                    {
                        await _concurrentBulkOpens.WaitAsync(cancelToken).ConfigureAwait(false);
                        entered = true;

                        if (_platformService.IsMacApp)
                        {
                            await Task.Delay(170 * Interlocked.Increment(ref invocations), cancelToken).ConfigureAwait(false);
                        }
                        else
                        {
                            await Task.Delay(10 * Interlocked.Increment(ref invocations), cancelToken).ConfigureAwait(false);
                        }

                        secret.BulkOpenContext = context;
                        await CreateSession(secret).ConfigureAwait(false);
                    }
                    catch (SecretAccessDeniedException)
                    {
                        Interlocked.Increment(ref denied);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation during the semaphore wait, the delay or CreateSession is
                        // counted as inconclusive rather than failed.
                        Interlocked.Increment(ref inconclusive);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"Failed to open session {ex}");
                        Interlocked.Increment(ref fail);
                    }
                    finally
                    {
                        if (entered)
                        {
                            _concurrentBulkOpens.Release();
                        }
                        // Runs on every path, so total always reaches zero once all secrets
                        // finish.
                        Interlocked.Decrement(ref total);
                    }
                }));

                while (total != 0)
                {
                    await Task.Delay(100).ConfigureAwait(false);
                }

                // A cancelled batch skips the summary and goes to the group cleanup below.
                cancelToken.ThrowIfCancellationRequested();
                // Opened is derived; for example 10 secrets with 1 denied, 2 failed and 0
                // inconclusive gives 7.
                var opened = clonedSecrets.Count - denied - inconclusive - fail;

                await _bulkOpenNotificationLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    var launchString = string.Format(_localization.Get("Launch_X_of_X_Template"),
                    clonedSecrets.Count, opened, fail, denied, inconclusive);

                    var request = new NotificationRequest("BulkOpenNotificationTitle", launchString, "BulkOpenNotificationConfirm", null, "BulkOpenNotificationIcon", null, null);
                    // Tag carries the group id, or null when the batch has no group.
                    request.Tag = context.Group?.Id;

                    await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(request).ConfigureAwait(false);
                }
                finally
                {
                    _bulkOpenNotificationLock.Release();
                }
            }
            catch (OperationCanceledException)
            {
                if (bulkOpenContext.Group != null)
                {
                    var group = bulkOpenContext.Group;
                    var displayGroup = new List<ISessionViewModel>();
                    // Iterates a snapshot so the dictionary can be modified inside the loop;
                    // TryRemove ensures a session is collected only by the caller that removed it.
                    foreach (var session in _sessionViewModels.Values.ToList())
                    {
                        if (session.Group?.Id == group.Id)
                        {
                            if (_sessionViewModels.TryRemove(session.SessionId, out var myDictionaryValue))
                            {
                                displayGroup.Add(session);
                            }
                        }
                    }
                    // Sessions are closed only after collection, outside the dictionary scan.
                    foreach (var sessionViewModel in displayGroup)
                    {
                        await CloseSession(sessionViewModel).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
