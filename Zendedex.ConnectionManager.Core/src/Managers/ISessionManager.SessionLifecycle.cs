/*
 * The session lifecycle part of the session manager. Sessions are created from secrets one at a
 * time or in bulk. They are found, opened, recreated and closed by id, by repository or all at
 * once. It also checks whether sessions or external applications are still running.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public partial interface ISessionManager
    {
        Task CreateSession(Secret secret);

        Task BulkOpenSessions(IEnumerable<Secret> secrets, BulkOpenContext bulkOpenContext = null);

        Task CloseSession(string sessionId);

        List<ISessionViewModel> GetSessions();

        /// <summary>
        /// A try-pattern lookup that hands the session back through the out parameter.
        /// </summary>
        bool TryGetSession(string sessionId, out ISessionViewModel session);

        Task OpenSession(string sessionId);

        Task UpdateSessionClientConnected(string sessionId);

        Task CloseAllSessions();

        bool CheckActiveSessionsRunning();

        Task CloseSessions(string repositoryId);

        bool CheckExternalApplicationsRunning();

        Task RecreateSession(string sessionId);

        /// <summary>
        /// Routes a user interaction for a session through a view model of type TViewModel whose
        /// result is TResult, given a parameter of type TParameter.
        /// </summary>
        Task<TResult> SessionToUserInterraction<TViewModel, TParameter, TResult>(string sessionId, TParameter param)
            where TViewModel : IMvxViewModelResult<TResult>;

        Task LockSessionToUserInterraction();

        void ReleaseSessionToUserInterraction();
    }
}
