/*
 * A session view model backed by a secret session. It also provides screenshots, reports video
 * recording and can be recreated from a new secret session.
 */
using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public interface ISecretSessionViewModel :
        ISessionViewModel,
        IScreenshotProvider
    {
        ISecretSession SecretSession { get; }

        bool IsVideoRecording { get; }

        Task RecreateSession(ISecretSession SecretSession);
    }
}
