/*
 * Describes the per-launch state of a secret session: launch data, encryption keys, launcher
 * arguments, the Autofac lifetime scope it lives in, and an HTTPS-bypass flag.
 */
using Autofac;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models.SoapService;

namespace Mappings
{
    internal interface ILaunchedSecretSession : ISecretSession
    {
        LaunchedSecretDataModel LaunchedSecretData { get; set; }
        CryptoKeys EncryptionKeys { get; set; }
        LauncherArguments LauncherArguments { get; set; }
        ILifetimeScope Scope { get; set; }
        bool BypassHttpsErrors { get; set; }
    }
}
