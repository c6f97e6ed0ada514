using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;
using Zendedex.ConnectionManager.SecretServer;
using Zendedex.ConnectionManager.SecretServer.Models;

namespace Mappings
{
    /// <summary>
    /// The screenshot and recording adapter of one launched session: it posts the session's current
    /// screenshot to the server's session service and, when the launcher asks for recording, each
    /// screenshot as a recording segment with how much of it changed since the previous one (the
    /// platform's video segment provider measures it), then ends the recording when capture stops.
    /// The images are encrypted with the session's symmetric key and a fresh IV per post.
    /// </summary>
    internal class SessionRecorder : ISecretScreenshotAdapter
    {
        private readonly ILaunchedSecretSession session;
        private readonly ISecretSoapClient soapClient;
        private readonly ISecretExpiryTracker timer;
        private readonly IMvxLog log;
        private readonly IVideoSegmentProvider videoSegmentProvider;
        private int fileNumber;
        private bool capturing;
        private readonly SemaphoreSlim saving = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Without a platform (no video segment provider registered) the frames are posted as they
        /// come, each counted as wholly changed.
        /// </summary>
        public SessionRecorder(ILaunchedSecretSession session, ISecretSoapClient soapClient, ISecretExpiryTracker timer, IMvxLogProvider logProvider,
            IVideoSegmentProvider videoSegmentProvider = null)
        {
            this.videoSegmentProvider = videoSegmentProvider;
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
            // The session's view and the connected report both save frames; they are taken, measured and
            // posted one at a time, so the server gets the segments in the order they were taken.
            await saving.WaitAsync().ConfigureAwait(false);
            try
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

                var videoSegment = videoSegmentProvider?.CreateSegment(image)
                    ?? new VideoSegment { Content = image, LatestScreenshotJpeg = image, ImageDifferential = 100 };
                var chunk = Encrypt(videoSegment.LatestScreenshotJpeg);
                var guid = session.LaunchedSecretData.SoapServiceGuid;
                await soapClient.SubmitLauncherKeys(guid, chunk.Item1, chunk.Item2).ConfigureAwait(false);

                if (session.SessionRecordingRequired)
                {
                    var content = Encrypt(videoSegment.Content);
                    var segment = new RecordingChunk { FileNumber = fileNumber++, ImageDifferential = videoSegment.ImageDifferential, Ticks = timer.ExpiryTicks, Data = content.Item2 };
                    await soapClient.SubmitLauncherData(guid, content.Item1, segment.Data, segment.Ticks, segment.ImageDifferential).ConfigureAwait(false);
                }
            }
            finally
            {
                saving.Release();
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
