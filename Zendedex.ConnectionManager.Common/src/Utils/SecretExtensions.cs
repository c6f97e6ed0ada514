/*
 * Tests whether a recent secret or a secret type is the SecretServer kind, and copies a secret
 * through an AutoMapper mapping from its concrete type onto itself.
 */
using System;
using AutoMapper;
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;
namespace Zendedex.ConnectionManager.Common.Utils
{
    public static class SecretExtensions
    {
        public static bool IsSecretServerSecret(this RecentSecret secret)
        { 
            return IsSecretServerSecret(secret.RecentSecretType);
        }
        public static bool IsSecretServerSecret(SecretType secretType)
        {
            return secretType == SecretType.SecretServer;
        }
        public static Secret CloneSecret(this Secret secret, IMapper mapper)
        {
            Secret result = null;
            // The Type property picks the concrete class, so the mapper needs same-type maps for
            // RdpSecret, SshSecret and SecretServerSecret; any other Type throws
            // InvalidOperationException.
            switch (secret.Type)
            {
                case SecretType.Rdp:
                    result = mapper.Map<RdpSecret, RdpSecret>(secret as RdpSecret);
                    break;
                case SecretType.Ssh:
                    result = mapper.Map<SshSecret, SshSecret>(secret as SshSecret);
                    break;
                case SecretType.SecretServer:
                    result = mapper.Map<SecretServerSecret, SecretServerSecret>(secret as SecretServerSecret);
                    break;
                default:
                    throw new InvalidOperationException();
            }

            return result;

        }

    }
}
