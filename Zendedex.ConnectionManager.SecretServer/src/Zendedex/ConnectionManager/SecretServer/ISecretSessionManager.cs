using System.Threading.Tasks;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.SecretServer
{
    /// <summary>
    /// Opens and closes the sessions launched through a secrets server.
    /// </summary>
    public interface ISecretSessionManager
    {
        Task<ISecretSession> OpenSession(SecretServerRepository repository, SecretServerSecret secret, SecretLauncher launcher, string promptFieldValue);

        Task<ISecretSession> OpenSession(ProtocolHandlerSecret secret);

        Task CloseSession(ISecretSession session);

        Task UpdateSessionClientConnected(ISecretSession session, IScreenshotProvider screenshotProvider);
    }
}
