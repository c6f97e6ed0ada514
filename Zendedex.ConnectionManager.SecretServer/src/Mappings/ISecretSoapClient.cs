/*
 * Declares the SOAP calls behind a launched session: requesting a session key, exchanging a public
 * key for a symmetric key, session status and closing, and the launcher steps of submitting keys,
 * submitting data by index and ending the launch. Url and IgnoreCertificateErrors set the
 * endpoint.
 */
using System;
using System.Threading.Tasks;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;

namespace Mappings
{
    internal interface ISecretSoapClient
    {
        string Url { get; set; }
        bool IgnoreCertificateErrors { get; set; }
        Task<string> RequestSessionKey(Guid sessionGuid, int keySize);
        Task<GetSymmetricKeyResult> GetSymmetricKey(Guid sessionGuid, byte[] publicKey);
        Task CloseSession(string sessionToken);
        Task<SessionStatusResultV2> GetSessionStatus(string sessionToken);
        Task SubmitLauncherKeys(Guid launcherGuid, byte[] key, byte[] initializationVector);
        Task SubmitLauncherData(Guid launcherGuid, byte[] key, byte[] initializationVector, long length, int index);
        Task EndLaunch(Guid launcherGuid);
        void Disconnect();
    }
}
