/*
 * Contract to list, add and remove recent secrets; adding returns a RecentSecret instead of
 * nothing.
 */
using System.Collections.Generic;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Interfaces.RecentSecrets
{
    public interface IRecentSecretProvider
    {
        IEnumerable<RecentSecret> GetRecentSecrets();
        RecentSecret CreateRecentSecret(RecentSecret secret);
        void DeleteRecentSecret(RecentSecret secret);
    }
}
