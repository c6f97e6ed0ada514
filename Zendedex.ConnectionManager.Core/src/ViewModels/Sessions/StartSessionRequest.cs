/*
 * Request carrying the secret, session id and group for the start-session tab; it adds nothing to
 * the base request.
 */
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public class StartSessionRequest : CreateSessionRequest<Secret>
    {
        public StartSessionRequest(Secret secret, string sessionId, Common.Models.Groups.SecretGroup group) 
            : base(secret, sessionId, group)
        {
        }
    }
}
