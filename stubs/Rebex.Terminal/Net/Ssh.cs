// Stand-in for Rebex.Net.Ssh and SshTunnel (Rebex SSH, not served by any registry), handing the work on to SSH.NET.
// Rebex checks the server's host key when connecting and logs in afterwards; SSH.NET does both in one Connect.
// So ConnectAsync runs the key exchange alone (a login with the "none" method, whose refusal is expected) and
// asks FingerprintCheck whether to trust the key; LoginAsync then connects with the credentials and trusts only
// that same key. Tunnels are SSH.NET local port forwards.
using System;
using System.Linq;
using System.Threading.Tasks;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Messages.Transport;

namespace Rebex.Net
{
    public class Ssh : IDisposable
    {
        private string _serverName;
        private int _serverPort;
        private byte[] _acceptedHostKey;
        private SshClient _client;

        public event EventHandler<SshFingerprintEventArgs> FingerprintCheck;

        /// <summary>
        /// Stays false after Connect alone, since only Login keeps a connection open in this stub,
        /// whereas Rebex reports a connection as soon as Connect succeeds.
        /// </summary>
        public bool IsConnected => _client != null && _client.IsConnected;

        internal SshClient Client => _client ?? throw new InvalidOperationException("Not logged in");

        public Task ConnectAsync(string serverName, int serverPort)
        {
            return Task.Run(() => Connect(serverName, serverPort));
        }

        public void Connect(string serverName, int serverPort)
        {
            _serverName = serverName;
            _serverPort = serverPort;
            _acceptedHostKey = null;

            const string probeUser = "none";
            using (var probe = new SshClient(new ConnectionInfo(serverName, serverPort, probeUser, new NoneAuthenticationMethod(probeUser))))
            {
                probe.HostKeyReceived += OnProbeHostKeyReceived;
                try
                {
                    probe.Connect();
                    probe.Disconnect();
                }
                catch (SshAuthenticationException)
                {
                    // The key exchange is done; only the "none" login was refused.
                }
            }

            if (_acceptedHostKey == null)
                throw new SshConnectionException("The server's host key was rejected.", DisconnectReason.HostKeyNotVerifiable);
        }

        public Task LoginAsync(string userName, string password)
        {
            return Task.Run(() => Login(userName, password, null));
        }

        public Task LoginAsync(string userName, string password, SshPrivateKey privateKey)
        {
            return Task.Run(() => Login(userName, password, privateKey));
        }

        private void Login(string userName, string password, SshPrivateKey privateKey)
        {
            // In this stub Login also works after Disconnect without a new Connect, because the
            // server name stays set and each login opens a fresh connection, whereas Rebex wants
            // Connect first.
            if (_serverName == null)
                throw new InvalidOperationException("Not connected");

            var methods = new System.Collections.Generic.List<AuthenticationMethod>();
            if (privateKey != null)
                methods.Add(new PrivateKeyAuthenticationMethod(userName, privateKey.KeyFile));
            if (password != null)
            {
                methods.Add(new PasswordAuthenticationMethod(userName, password));
                var keyboardInteractive = new KeyboardInteractiveAuthenticationMethod(userName);
                keyboardInteractive.AuthenticationPrompt += (sender, e) =>
                {
                    foreach (var prompt in e.Prompts)
                        prompt.Response = password;
                };
                methods.Add(keyboardInteractive);
            }

            if (methods.Count == 0)
                methods.Add(new NoneAuthenticationMethod(userName));

            var client = new SshClient(new ConnectionInfo(_serverName, _serverPort, userName, methods.ToArray()));
            // The login connection runs a second key exchange, so a server that shows a key other
            // than the one accepted in Connect makes the login fail, a check Rebex's single
            // connection doesn't need.
            client.HostKeyReceived += (sender, e) => e.CanTrust = _acceptedHostKey != null && _acceptedHostKey.SequenceEqual(e.HostKey);
            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                throw;
            }

            _client?.Dispose();
            _client = client;
        }

        private void OnProbeHostKeyReceived(object sender, HostKeyEventArgs e)
        {
            var args = new SshFingerprintEventArgs(new SshPublicKey(e.HostKeyName, e.KeyLength, e.HostKey));
            var handler = FingerprintCheck;
            // Without a handler, any key is accepted.
            args.Accept = handler == null;
            handler?.Invoke(this, args);

            e.CanTrust = args.Accept;
            if (args.Accept)
                _acceptedHostKey = e.HostKey;
        }

        public SshTunnel StartOutgoingTunnel(string localAddress, int localPort, string remoteHost, int remotePort)
        {
            var port = new ForwardedPortLocal(localAddress, (uint)localPort, remoteHost, (uint)remotePort);
            Client.AddForwardedPort(port);
            port.Start();
            return new SshTunnel(Client, port);
        }

        public void Disconnect()
        {
            _client?.Disconnect();
        }

        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
        }
    }

    public class SshTunnel
    {
        private readonly SshClient _client;
        private readonly ForwardedPortLocal _port;

        internal SshTunnel(SshClient client, ForwardedPortLocal port)
        {
            _client = client;
            _port = port;
        }

        public void Close()
        {
            if (_port.IsStarted)
                _port.Stop();
            _client.RemoveForwardedPort(_port);
            _port.Dispose();
        }
    }
}
