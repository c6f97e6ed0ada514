using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Rebex.Net;
using Zendedex.ConnectionManager.Wpf.Exceptions;

namespace Zendedex.ConnectionManager.Wpf.Utills
{
    /// <summary>
    /// A local port forwarded through an SSH proxy to the session's server, so an RDP client or an
    /// external application connects to TunnelLocalHost:TunnelLocalPort instead of the server.
    /// </summary>
    public class SshProxyTunnel : IDisposable
    {
        private Ssh ssh;
        private SshTunnel tunnel;
        private bool fingerprintMismatch;
        private string serverFingerprint;

        public string SshProxyHost { get; set; }
        public int SshProxyPort { get; set; }
        public string SshProxyUserName { get; set; }
        public string SshProxyPassword { get; set; }

        /// <summary>
        /// The proxy's expected host key, "{algorithm} - {size} {sha1}" as stored for SSH sessions;
        /// empty accepts any key.
        /// </summary>
        public string SshPublicKeyFingerPrint { get; set; }

        public string TunnelRemoteHost { get; set; }
        public int TunnelRemotePort { get; set; }

        public string TunnelLocalHost { get; private set; } = "127.0.0.1";
        public int TunnelLocalPort { get; private set; }

        /// <summary>
        /// Connects and logs in to the proxy and opens the tunnel on a free local port. A proxy whose
        /// host key differs from SshPublicKeyFingerPrint gives FingerprintMismatchException.
        /// </summary>
        public async Task Create()
        {
            ssh = new Ssh();
            ssh.FingerprintCheck += OnFingerprintCheck;
            try
            {
                await ssh.ConnectAsync(SshProxyHost, SshProxyPort).ConfigureAwait(false);
            }
            catch (Exception ex) when (fingerprintMismatch)
            {
                throw new FingerprintMismatchException($"The SSH proxy {SshProxyHost} presented the host key {serverFingerprint}, not the expected one.", ex);
            }

            await ssh.LoginAsync(SshProxyUserName, SshProxyPassword).ConfigureAwait(false);

            TunnelLocalPort = GetFreeLocalPort();
            tunnel = ssh.StartOutgoingTunnel(TunnelLocalHost, TunnelLocalPort, TunnelRemoteHost, TunnelRemotePort);
        }

        private void OnFingerprintCheck(object sender, SshFingerprintEventArgs e)
        {
            serverFingerprint = string.Format("{0} - {1} {2}", e.ServerKey.KeyAlgorithmId, e.ServerKey.KeySize, e.Fingerprint.ToString(Rebex.Security.Certificates.SignatureHashAlgorithm.Sha1)).ToUpper();
            fingerprintMismatch = !string.IsNullOrEmpty(SshPublicKeyFingerPrint)
                                  && !string.Equals(SshPublicKeyFingerPrint.ToUpper(), serverFingerprint);
            e.Accept = !fingerprintMismatch;
        }

        private int GetFreeLocalPort()
        {
            var listener = new TcpListener(IPAddress.Parse(TunnelLocalHost), 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }

        public void Dispose()
        {
            tunnel?.Close();
            tunnel = null;

            if (ssh != null)
            {
                ssh.FingerprintCheck -= OnFingerprintCheck;
                if (ssh.IsConnected)
                {
                    ssh.Disconnect();
                }

                ssh.Dispose();
                ssh = null;
            }
        }
    }
}
