/*
 * Probes a server's TLS certificate by sending one GET request through an HttpClient whose
 * validation callback copies the policy errors, chain statuses, subject name and a self-signed
 * flag into public properties. Callers await CheckCertificate and then read those properties. They
 * stay null or false if the callback never runs. A rejected certificate makes the request throw,
 * but the properties are already filled by then.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Zendedex.ConnectionManager.Core
{
    internal class CertificateValidator
    {
        private readonly Uri _uri;
        private readonly bool _checkRevocationList;
        public SslPolicyErrors? SslPolicyErrors { get; set; }
        public X509ChainStatus[] ChainStatuses { get; set; }
        public string CertificateSubject { get; set; }
        public bool IsSelfSigned { get; set; }

        public CertificateValidator(Uri uri, bool checkRevocationList)
        {
            _uri = uri;
            _checkRevocationList = checkRevocationList;
        }

        public async Task CheckCertificate()
        {
            var url = _uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.Unescaped);

            using (var handler = new HttpClientHandler())
            {
                if (_checkRevocationList)
                    try
                    {
                        handler.CheckCertificateRevocationList = true;
                    }
                    catch (PlatformNotSupportedException)
                    {
                        // Fallback for platforms where the handler property throws; this flag is a
                        // process-wide static setting.
                        ServicePointManager.CheckCertificateRevocationList = true;
                    }

                handler.ServerCertificateCustomValidationCallback = OnValidateCertificate;

                //validate certificate
                using (var client = new HttpClient(handler))
                {
                    // The response is ignored, and any exception escapes to the caller.
                    await client.GetAsync(url);
                }
            }
        }

        bool OnValidateCertificate(object sender, X509Certificate certificate, X509Chain chain,
            SslPolicyErrors errors)
        {
            var rawCert = certificate.GetRawCertData();
            var cert = new X509Certificate2(rawCert);
            SslPolicyErrors = errors;
            ChainStatuses = chain.ChainStatus;
            // Self-signed is judged only by comparing the subject and issuer strings, not by
            // checking a signature.
            IsSelfSigned = certificate.Subject == certificate.Issuer;

            CertificateSubject = cert.GetNameInfo(X509NameType.SimpleName, false);

            // Any policy error at all rejects the connection.
            return errors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
