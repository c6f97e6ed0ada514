using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Common.Exceptions
{
    /// <summary>A failure whose message is shown to the user as it stands.</summary>
    public class GenericException : ConnectionManagerException
    {
        public GenericException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An operation on a secret failed in a way the user may fix by signing in again (second
    /// factor); carries the secret and the model to retry with.
    /// </summary>
    public class InteractiveAuthException : ConnectionManagerException
    {
        public InteractiveAuthException(string message, Secret secret, object secretModel = null) : base(message)
        {
            Secret = secret;
            SecretModel = secretModel;
        }

        public Secret Secret { get; }

        public object SecretModel { get; }
    }

    /// <summary>The repository refused the operation on the secret.</summary>
    public class ForbiddenOperationException : ConnectionManagerException
    {
        public ForbiddenOperationException(string message, Secret secret, object secretModel = null) : base(message)
        {
            Secret = secret;
            SecretModel = secretModel;
        }

        public Secret Secret { get; }

        public object SecretModel { get; }
    }
}
