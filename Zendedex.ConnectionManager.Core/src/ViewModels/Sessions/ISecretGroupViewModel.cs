/*
 * A view model for a secret group that adds and removes sessions by id.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models.Groups;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public interface ISecretGroupViewModel
    {
        SecretGroup Group { get; }

        Task AddSession(string sessionId);

        Task RemoveSession(string sessionId);
    }
}
