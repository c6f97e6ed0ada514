using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Core.Utils
{
    /// <summary>
    /// Application wait state that is released when object is disposed
    /// </summary>
    /// <example>
    /// using (new AppWaitState(appWaitStateManager)) 
    /// {
    ///       	//Application is busy until outside of using scope
    /// } 
    /// </example>
    public class AppWaitState : IDisposable
    {
        private readonly IAppWaitStateManager _appWaitStateManager;
        /// <summary>
        /// Stays null when built through the public constructor, so Dispose then hands the manager
        /// a null scope.
        /// </summary>
        private readonly IWaitStateScope _scope;

        /// <summary>
        ///     Constructor with dependency injection
        /// </summary>
        /// <param name="appWaitStateManager"></param>
        public AppWaitState(IAppWaitStateManager appWaitStateManager)
        {
            // This path never activates a wait state; use CreateWaitState to start the busy
            // indicator.
            _appWaitStateManager = appWaitStateManager;
        }

        private AppWaitState(IAppWaitStateManager appWaitStateManager, IWaitStateScope scope)
        {
            _appWaitStateManager = appWaitStateManager;
            _scope = scope;
        }

        /// <summary>
        ///     Create a waitstate scope
        /// </summary>
        /// <param name="appWaitStateManager"></param>
        /// <returns></returns>
        public static async Task<AppWaitState> CreateWaitState(IAppWaitStateManager appWaitStateManager)
        {
            //start busy indicator
            var scope = await appWaitStateManager.ActivateAppWaitState();

            // The scope returned by activation is kept so Dispose restores exactly this
            // activation.
            return new AppWaitState(appWaitStateManager, scope);
        }

        /// <summary>
        ///     Create a waitstate scope for a caller that names its wait state by something else than
        ///     the manager (a wait message, its messenger, its context): the application's manager is
        ///     taken from the container.
        /// </summary>
        public static Task<AppWaitState> CreateWaitState(object waitStateOwner)
        {
            return CreateWaitState(waitStateOwner as IAppWaitStateManager ?? MvvmCross.Mvx.IoCProvider.Resolve<IAppWaitStateManager>());
        }
        
        /// <summary>
        ///     Release wait state
        /// </summary>
        public void Dispose()
        {
            //end busy indicator
            var done = _appWaitStateManager.RestoreAppState(_scope);
        }
    }
}
