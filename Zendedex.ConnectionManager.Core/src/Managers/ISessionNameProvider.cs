/*
 * Builds a session name from an RDP secret, an SSH secret or an existing secret session.
 */
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface ISessionNameProvider
    {
        string CreateSessionName(RdpSecret rdpSecret);

        string CreateSessionName(SshSecret rdpSecret);
        string CreateSessionName(ISecretSession session);
    }
}
