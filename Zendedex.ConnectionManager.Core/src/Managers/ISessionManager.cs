using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Managers;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.Managers
{
    /// <summary>
    /// Contract for starting a session; implementations may throw OperationCanceledException when
    /// the secret no longer exists.
    /// </summary>
    public partial interface ISessionManager : IManager
    {        
        /// <summary>
        /// Starts a session for the given secret.
        /// </summary>
        /// <param name="secret">The secret to start the session with.</param>
        Task StartSession(Secret secret);
    }
}
