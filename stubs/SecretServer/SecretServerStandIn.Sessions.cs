// Stand-in for the remote secrets server: the launch of a secret and the session service (SOAP) the
// client's session manager and recorder call after it - launcher arguments, symmetric keys, status,
// screenshot and recording posts, end of recording and of session. The arguments are encrypted with
// a per-launch AES key that is handed over encrypted with the client's RSA public key, as the
// client decrypts them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace SecretServerStandIn
{
    public partial class SecretServerStandIn
    {
        private const string SessionServicePath = "webservices/sswebservice.asmx";

        public List<StandInLaunch> Launches { get; } = new List<StandInLaunch>();

        private (int, string) Launch(StandInUser user, JObject args)
        {
            var secret = Secrets.FirstOrDefault(s => s.Id == (args["secretId"]?.Value<int>() ?? 0));
            var launcher = secret?.Launchers.FirstOrDefault(l => l.Id == (args["launcherId"]?.Value<int?>() ?? 0));
            if (launcher == null) return NotFound("secret or launcher");

            var launch = new StandInLaunch
            {
                Guid = Guid.NewGuid(), SessionGuid = Guid.NewGuid(), SessionKey = Guid.NewGuid().ToString("N"),
                SecretId = secret.Id, LauncherId = launcher.Id, Record = launcher.IsRecorded
            };
            using (var aes = new AesCryptoServiceProvider())
            {
                launch.Key = aes.Key;
                launch.Iv = aes.IV;
                aes.GenerateKey();
                aes.GenerateIV();
                launch.ImageKey = aes.Key;
                launch.ImageIv = aes.IV;
            }
            string Field(string slug) => secret.Fields.FirstOrDefault(f => f.Slug == slug)?.Value;
            var machine = Field("machine") ?? (string)args["promptFieldValue"];
            launch.ArgumentsJson = new JObject
            {
                ["Username"] = Field("username"), ["Password"] = Field("password"),
                // An RDP launcher reads its target as Computer, the others as Machine.
                ["Machine"] = machine, ["Computer"] = machine, ["Host"] = Field("host"),
                ["WinProcessName"] = launcher.ProcessName, ["Admin"] = "false",
                ["record"] = launcher.IsRecorded, ["hideRecordingIndicator"] = false, ["sessionkey"] = launch.SessionKey
            }.ToString(Newtonsoft.Json.Formatting.None);
            Launches.Add(launch);

            return (200, Json(new JObject
            {
                ["apiVersion"] = "1", ["guid"] = launch.Guid.ToString(), ["sessionGuid"] = launch.SessionGuid.ToString(),
                ["launcherType"] = launcher.Application, ["launcherTypeId"] = launcher.TypeId,
                ["encodedUrl"] = Uri.EscapeDataString($"{Url}/{SessionServicePath}")
            }));
        }

        private (int, string) SessionService(HttpListenerRequest request, string requestBody)
        {
            var action = (request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
            var operation = action.Substring(action.LastIndexOf('/') + 1);
            var body = XDocument.Parse(requestBody);
            string Value(string name) => body.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim();
            StandInLaunch ByGuid(string name) => Guid.TryParse(Value(name), out var guid) ? Launches.FirstOrDefault(l => l.Guid == guid) : null;

            switch (operation)
            {
                case "GetLauncherArguments":
                {
                    var launch = ByGuid("guid");
                    if (launch == null) return NotFound("launch");
                    return (200, SoapResult(operation, "GetLauncherArgumentsResult", ToHex(Encrypt(Encoding.Unicode.GetBytes(launch.ArgumentsJson), launch.Key, launch.Iv))));
                }
                case "GetSymmetricKey":
                {
                    var launch = ByGuid("guid");
                    if (launch == null) return NotFound("launch");
                    using (var rsa = new RSACryptoServiceProvider())
                    {
                        rsa.ImportCspBlob(Convert.FromBase64String(Value("publicKeyBlob")));
                        return (200, SoapResult(operation, "GetSymmetricKeyResult", new SymmetricKeyResult
                        {
                            Key = rsa.Encrypt(launch.Key, true), IV = rsa.Encrypt(launch.Iv, true),
                            SessionKey = rsa.Encrypt(launch.ImageKey, true), SessionIV = rsa.Encrypt(launch.ImageIv, true)
                        }));
                    }
                }
                case "UpdateStatus":
                {
                    var launch = Launches.FirstOrDefault(l => l.SessionKey == Value("sessionKey"));
                    if (launch == null) return NotFound("session");
                    launch.StatusUpdates++;
                    return (200, SoapResult(operation, "UpdateStatusResult", new SessionStatusResult
                    {
                        IsTerminate = launch.Ended, IsWarning = launch.Warning, ErrorMessage = launch.StatusMessage
                    }));
                }
                case "EndSession":
                {
                    var launch = Launches.FirstOrDefault(l => l.SessionKey == Value("sessionKey"));
                    if (launch == null) return NotFound("session");
                    launch.Ended = true;
                    return (200, SoapResult(operation, null, null));
                }
                case "PostCurrentScreenshot":
                case "PostEncodedSegment":
                {
                    var launch = ByGuid("sessionGuid");
                    if (launch == null) return NotFound("launch");
                    var image = Decrypt(Convert.FromBase64String(Value(operation == "PostCurrentScreenshot" ? "imageContents" : "contents")), launch.ImageKey, Convert.FromBase64String(Value("iv")));
                    (operation == "PostCurrentScreenshot" ? launch.Screenshots : launch.Segments).Add(image);
                    if (operation == "PostEncodedSegment") launch.ImageDifferentials.Add(int.Parse(Value("imageDifferential")));
                    return (200, SoapResult(operation, null, null));
                }
                case "SessionRecordingComplete":
                {
                    var launch = ByGuid("sessionGuid");
                    if (launch == null) return NotFound("launch");
                    launch.RecordingComplete = true;
                    return (200, SoapResult(operation, null, null));
                }
            }
            return NotFound("operation");
        }

        private static string SoapResult(string operation, string resultName, object result)
        {
            var inner = string.Empty;
            if (result != null)
            {
                var serializer = new XmlSerializer(result.GetType(), new XmlRootAttribute(resultName) { Namespace = "http://tempuri.org/" });
                using (var writer = new StringWriter())
                using (var xml = XmlWriter.Create(writer, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    serializer.Serialize(xml, result);
                    xml.Flush();
                    inner = writer.ToString();
                }
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://www.w3.org/2003/05/soap-envelope\"><soap:Body>"
                + $"<{operation}Response xmlns=\"http://tempuri.org/\">{inner}</{operation}Response></soap:Body></soap:Envelope>";
        }

        private static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (var decryptor = aes.CreateDecryptor(key, iv))
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static string ToHex(byte[] bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));

        /// <summary>The symmetric keys as the session service's contract writes them.</summary>
        [XmlType(Namespace = "urn:thesecretserver.com")]
        public class SymmetricKeyResult
        {
            [XmlElement(DataType = "base64Binary")] public byte[] Key { get; set; }
            [XmlElement(DataType = "base64Binary")] public byte[] IV { get; set; }
            [XmlElement(DataType = "base64Binary")] public byte[] SessionKey { get; set; }
            [XmlElement(DataType = "base64Binary")] public byte[] SessionIV { get; set; }
        }

        /// <summary>The session status as the session service's contract writes it.</summary>
        [XmlType(Namespace = "urn:thesecretserver.com")]
        public class SessionStatusResult
        {
            public bool IsBeingViewed { get; set; }
            public bool IsTerminate { get; set; }
            public bool IsWarning { get; set; }
            public string ErrorMessage { get; set; }
        }
    }
}
