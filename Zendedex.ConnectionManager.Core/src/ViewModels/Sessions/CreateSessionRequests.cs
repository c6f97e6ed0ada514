/*
 * Defines the parameter objects handed to session view models when a session is created. Every
 * request carries a secret, a session id and a group through the generic base, and the SSH and RDP
 * variants only fix the secret type. The Secret Server variants also carry an ISecretSession, and
 * the secret held by that session supplies the actual connection details through Connection.
 */
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Groups;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// The generic request session that all session view models are built from
    /// </summary>
    public class CreateSessionRequest<TSecret> where TSecret : Secret
    {
        /// <summary>
        /// Get-only and set once in the constructor, so a request's secret, id and group stay fixed
        /// after creation.
        /// </summary>
        public TSecret Secret { get; }
        public string SessionId { get; }
        public SecretGroup Group { get; }

        /// <summary>
        /// Class containing the necessary information to create a new session
        /// </summary>
        public CreateSessionRequest(TSecret secret, string sessionId, SecretGroup secretGroup)
        {
            this.Secret = secret;
            this.SessionId = sessionId;
            this.Group = secretGroup;
        }
    }

    /// <summary>
    /// Class containing the necessary information to create a new SSH group
    /// </summary>
    public sealed class CreateSshGroupRequest
    {
        /// <summary>
        /// Unlike the session requests, this is a plain settable holder with no constructor, so
        /// Group stays null until assigned.
        /// </summary>
        public SshSecretGroup Group { get; set; }
    }

    public class CreateSshSessionRequest : CreateSessionRequest<SshSecret>
    {
        public CreateSshSessionRequest(SshSecret secret, string sessionId, SecretGroup group) : base(secret, sessionId, group)
        {
        }
    }

    public class CreateRdpSessionRequest : CreateSessionRequest<RdpSecret>
    {
        public CreateRdpSessionRequest(RdpSecret secret, string sessionId, SecretGroup group) : base(secret, sessionId, group)
        {
        }
    }

    public class CreateSecretServerSessionRequest<TConnection> : CreateSessionRequest<SecretServerSecret> where TConnection : Secret
    {
        public CreateSecretServerSessionRequest(SecretServerSecret secret, ISecretSession secretSession, string sessionId, SecretGroup group) : base(secret, sessionId, group)
        {
            SecretSession = secretSession;
        }

        /// <summary>
        /// Settable, and Connection reads it on every access, so replacing the session changes
        /// which connection secret is returned.
        /// </summary>
        public ISecretSession SecretSession { get; set; }

        /// <summary>
        /// Uses an as cast, so it yields null when the session's secret is not a TConnection, for
        /// example an RDP secret read through the SSH variant. SecretSession must be non-null or
        /// this read throws.
        /// </summary>
        public TConnection Connection => SecretSession.Secret as TConnection;
    }

    public class CreateSecretServerSshSessionRequest : CreateSecretServerSessionRequest<SshSecret>
    {
        public CreateSecretServerSshSessionRequest(SecretServerSecret secret, ISecretSession secretSession, string sessionId, SecretGroup group) : base(secret, secretSession, sessionId, group)
        {
        }
    }

    public class CreateSecretServerRdpSessionRequest : CreateSecretServerSessionRequest<RdpSecret>
    {
        public CreateSecretServerRdpSessionRequest(SecretServerSecret secret, ISecretSession secretSession, string sessionId, SecretGroup group) : base(secret, secretSession, sessionId, group)
        {
        }
    }    

    public class CreateSecretServerExternalAppSessionRequest : CreateSecretServerSessionRequest<ExternalApplicationSecret>
    {
        public CreateSecretServerExternalAppSessionRequest(SecretServerSecret secret, ISecretSession secretSession, string sessionId, SecretGroup group) : base(secret, secretSession, sessionId, group)
        {
            SecretSession = secretSession;
        }
    }

    
}
