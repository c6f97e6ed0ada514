/*
 * Opens a named SSH group from several secrets, moves sessions into and out of groups by id, and
 * closes a group.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Groups;
using Zendedex.ConnectionManager.Core.ViewModels.Sessions;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ISecretGroupManager
    {
        Task OpenSshGroup(IEnumerable<Secret> secrets, string name);

        Task AddSessionToGroup(string groupId, string sessionId);

        /// <summary>
        /// Removal takes only the session id, so the group has to be found from the session itself.
        /// </summary>
        Task RemoveSessionFromGroup(string sessionId);

        Task CloseGroup(string groupId);
    }
}
