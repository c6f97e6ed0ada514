using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.SecretServer;

namespace Mappings
{
    /// <summary>
    /// The screenshot and recording adapter of one launched session: it posts the session's current
    /// screenshot to the server's session service and, when the launcher asks for recording, each
    /// screenshot as a numbered recording segment, then ends the recording when capture stops. The
    /// images are encrypted with the session's symmetric key and a fresh IV per post.
    /// </summary>
    internal class SessionRecorder : ISecretScreenshotAdapter
    {
        private readonly ILaunchedSecretSession session;
        private readonly ISecretSoapClient soapClient;
        private readonly ISecretExpiryTracker timer;
        private readonly IMvxLog log;
        private int fileNumber;
        private bool capturing;

        public SessionRecorder(ILaunchedSecretSession session, ISecretSoapClient soapClient, ISecretExpiryTracker timer, IMvxLogProvider logProvider)
        {
            this.session = session;
            this.soapClient = soapClient;
            this.timer = timer;
            log = logProvider.GetLogFor<SessionRecorder>();
        }

        public async Task StartCapture()
        {
            fileNumber = 0;
            capturing = true;
            await timer.RefreshExpiry().ConfigureAwait(false);
        }

        public async Task SaveScreenshot(IScreenshotProvider screenshotProvider)
        {
            if (!capturing)
            {
                return;
            }

            var image = ToBytes(screenshotProvider.CreateScreenshot());
            if (image == null)
            {
                return;
            }

            var chunk = Encrypt(image);
            var guid = session.LaunchedSecretData.SoapServiceGuid;
            await soapClient.SubmitLauncherKeys(guid, chunk.Item1, chunk.Item2).ConfigureAwait(false);

            if (session.SessionRecordingRequired)
            {
                var segment = new RecordingChunk { FileNumber = fileNumber++, ImageDifferential = 0, Ticks = timer.ExpiryTicks, Data = chunk.Item2 };
                await soapClient.SubmitLauncherData(guid, chunk.Item1, segment.Data, segment.Ticks, segment.FileNumber).ConfigureAwait(false);
            }
        }

        public async Task StopCapture()
        {
            if (!capturing)
            {
                return;
            }

            capturing = false;
            if (session.SessionRecordingRequired)
            {
                try
                {
                    await soapClient.EndLaunch(session.LaunchedSecretData.SoapServiceGuid).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    log.Error($"Ending the session recording failed: {ex.Message}");
                }
            }
        }

        private static byte[] ToBytes(object screenshot)
        {
            switch (screenshot)
            {
                case byte[] bytes:
                    return bytes;
                case Stream stream:
                    using (var copy = new MemoryStream())
                    {
                        stream.CopyTo(copy);
                        return copy.ToArray();
                    }
                default:
                    return null;
            }
        }

        private Tuple<byte[], byte[]> Encrypt(byte[] data)
        {
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor(session.EncryptionKeys.SessionKey ?? session.EncryptionKeys.Key, aes.IV))
                {
                    return Tuple.Create(aes.IV, encryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }
    }
}
