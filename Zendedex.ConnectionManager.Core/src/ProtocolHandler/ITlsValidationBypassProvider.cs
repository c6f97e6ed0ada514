/*
 * Stores the certificate chain errors bypassed for a URI and reports whether given errors were
 * already bypassed; Load and Unload surround its use.
 */
using System.Security.Cryptography.X509Certificates;

namespace Zendedex.ConnectionManager.Core.ProtocolHandler
{
    public interface ITlsValidationBypassProvider
    {
        void Load();
        void Unload();

        bool AreErrorsBypassed(System.Uri uri,
            X509ChainStatus[] errors);


        void RememberBypassedErrors(System.Uri uri,
            X509ChainStatus[] errors);
    }
}
