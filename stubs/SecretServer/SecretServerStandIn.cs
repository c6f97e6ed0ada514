// Stand-in for the remote secrets server (its maker's own server, which can't be had): an HTTP server
// bound to 127.0.0.1 that answers the REST calls the client (010, namespace Mappings) makes, with
// readable paths and fields, from users, folders, templates and secrets kept in memory. A wrong
// password is refused, an unknown id answers 404 as the client expects a missing entity, an unknown
// path answers 404. Its licence status always answers unlicensed and nothing sets it otherwise. It
// controls no real sessions: a launch only hands out arguments and keys, and the session service
// (SecretServerStandIn.Sessions.cs) keeps what it is sent.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SecretServerStandIn
{
    public partial class SecretServerStandIn : IDisposable
    {
        private const string PathPrefix = "passwordgeneratorclv2/";
        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly ConcurrentDictionary<string, int> accessTokens = new ConcurrentDictionary<string, int>();
        private readonly ConcurrentDictionary<string, int> refreshTokens = new ConcurrentDictionary<string, int>();
        private int nextAccessRequestId = 1;

        public SecretServerStandIn(int port)
        {
            Port = port;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public int Port { get; }

        public string Url => $"http://127.0.0.1:{Port}";

        /// <summary>The version the server reports.</summary>
        public string Version { get; set; } = "11.0.0";

        public List<StandInUser> Users { get; } = new List<StandInUser>();
        public List<StandInFolder> Folders { get; } = new List<StandInFolder>();
        public List<StandInTemplate> Templates { get; } = new List<StandInTemplate>();
        public List<StandInSecret> Secrets { get; } = new List<StandInSecret>();
        public List<StandInAccessRequest> AccessRequests { get; } = new List<StandInAccessRequest>();

        public void Start()
        {
            listener.Start();
            Task.Run(ListenLoop);
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }

        private async Task ListenLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                var _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            int status;
            string body;
            try
            {
                string requestBody;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    requestBody = reader.ReadToEnd();
                }
                lock (sync)
                {
                    (status, body) = Route(context.Request, requestBody);
                }
            }
            catch (Exception ex)
            {
                (status, body) = (500, Message(ex.Message));
            }

            var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        private (int, string) Route(HttpListenerRequest request, string requestBody)
        {
            var path = request.Url.AbsolutePath.TrimStart('/').ToLowerInvariant();
            if (path.StartsWith(PathPrefix))
            {
                path = path.Substring(PathPrefix.Length);
            }
            var segments = path.TrimEnd('/').Split('/');
            var query = HttpUtility.ParseQueryString(request.Url.Query);
            var method = request.HttpMethod;

            if (method == "POST" && path == "oauth2/token")
            {
                return Token(HttpUtility.ParseQueryString(requestBody));
            }

            if (method == "POST" && path == SessionServicePath)
            {
                return SessionService(request, requestBody);
            }

            var user = CurrentUser(request);
            if (user == null)
            {
                return (403, Message("Authentication failed."));
            }

            switch (method + " " + path)
            {
                case "GET api/v1/version":
                    return (200, Json(new JObject { ["success"] = true, ["model"] = new JObject { ["version"] = Version } }));
                case "GET api/v1/license/status":
                    return (200, Json(new JObject { ["isLicensed"] = false, ["licenseEndDate"] = null }));
                case "GET api/v1/users/current":
                    return (200, Json(new JObject { ["id"] = user.Id, ["userName"] = user.UserName, ["displayName"] = user.DisplayName, ["emailAddress"] = user.Email }));
                case "GET connectionmanager/getsettings":
                    return (200, Json(new JObject { ["allowLocalConnections"] = true, ["allowSavingCredentials"] = true, ["information"] = new JObject { ["version"] = Version } }));
                case "GET api/v1/folders/lookup":
                    return FolderLookup(query);
                case "GET api/v1/secrets/lookup":
                    return SecretLookup(query);
                case "GET api/v1/secret-templates":
                    return (200, Json(new JObject { ["records"] = new JArray(Templates.Select(t => new JObject { ["model"] = new JObject { ["id"] = t.Id, ["name"] = t.Name } })) }));
                case "GET ticket-systems":
                    return (200, "[]");
                case "POST api/v1/secret-access":
                    return CreateAccessRequest(user, JObject.Parse(requestBody));
                case "GET api/v1/secret-access":
                    return (200, Json(new JArray(AccessRequests.Where(r => r.SecretId.ToString() == query["secretId"] && r.UserId == user.Id).Select(AccessRequestJson))));
                case "PUT api/v1/secret-access":
                    return UpdateAccessRequest(user, JObject.Parse(requestBody));
                case "POST api/v1/secrets/launch":
                    return Launch(user, JObject.Parse(requestBody));
            }

            if (segments.Length == 4 && segments[0] == "api" && segments[1] == "v1" && segments[2] == "folders" && method == "GET")
            {
                var folder = Folders.FirstOrDefault(f => f.Id.ToString() == segments[3]);
                return folder == null ? NotFound("folder") : (200, Json(FolderJson(folder)));
            }

            if (segments.Length == 4 && segments[0] == "api" && segments[1] == "v1" && segments[2] == "secrets")
            {
                var secret = Secrets.FirstOrDefault(s => s.Id.ToString() == segments[3]);
                if (secret == null) return NotFound("secret");
                if (method == "GET") return ViewSecret(user, secret, null);
                if (method == "POST" && query["checkout"] == "true") return CheckOut(user, secret);
                if (method == "POST") return ViewSecret(user, secret, string.IsNullOrEmpty(requestBody) ? new JObject() : JObject.Parse(requestBody));
            }

            if (segments.Length >= 4 && segments[0] == "api" && segments[1] == "v2" && segments[2] == "secrets" && method == "GET")
            {
                var secret = Secrets.FirstOrDefault(s => s.Id.ToString() == segments[3]);
                if (secret == null) return NotFound("secret");
                if (segments.Length == 5 && segments[4] == "launchers")
                {
                    return (200, Json(new JArray(secret.Launchers.Select(l => new JObject { ["launcherId"] = l.Id, ["launcherName"] = l.Name, ["application"] = l.Application, ["restrictedHost"] = false, ["approvedList"] = false, ["restrictedHosts"] = new JArray() }))));
                }
                if (segments.Length == 7 && segments[4] == "fields" && segments[6] == "lookup")
                {
                    var field = secret.Fields.FirstOrDefault(f => f.Slug == segments[5]);
                    if (field == null) return NotFound("field");
                    return (200, Json(new JArray((field.ListValues ?? new List<string>()).Select(v => new JObject { ["name"] = v, ["category"] = field.Name, ["value"] = v }))));
                }
            }

            if (segments.Length >= 4 && segments[0] == "api" && segments[1] == "v1" && segments[2] == "internals")
            {
                var secret = Secrets.FirstOrDefault(s => s.Id.ToString() == segments[3]);
                if (secret == null) return NotFound("secret");
                if (segments.Length == 4 && method == "GET")
                {
                    return (200, Json(new JObject
                    {
                        ["secret"] = new JObject { ["id"] = secret.Id, ["name"] = secret.Name, ["isOutOfSync"] = false, ["items"] = new JArray(secret.Fields.Select((f, i) => new JObject { ["itemId"] = i + 1, ["fieldId"] = i + 1, ["fieldName"] = f.Name, ["slug"] = f.Slug, ["itemValue"] = f.Value })) },
                        ["launchers"] = new JArray(secret.Launchers.Select(l => new JObject { ["typeId"] = l.Id, ["isRecorded"] = l.IsRecorded }))
                    }));
                }
                if (segments.Length == 5 && segments[4] == "events" && method == "GET")
                {
                    return (200, Json(new JArray(secret.Launchers.Select(l => new JObject { ["launcherId"] = l.Id, ["launcherName"] = l.Name, ["application"] = l.Application, ["restrictedHosts"] = new JArray() }))));
                }
            }

            return NotFound("path");
        }

        private (int, string) Token(System.Collections.Specialized.NameValueCollection form)
        {
            int userId;
            switch (form["grant_type"])
            {
                case "password":
                    var user = Users.FirstOrDefault(u => string.Equals(u.UserName, form["username"], StringComparison.OrdinalIgnoreCase) && u.Password == form["password"]);
                    // The server's own refusal of a password grant: 400 with the reason in the error field.
                    if (user == null) return (400, Json(new JObject { ["error"] = "Login failed." }));
                    userId = user.Id;
                    break;
                case "refresh_token":
                    var refresh = form["refresh_token"] ?? string.Empty;
                    if (!refreshTokens.TryRemove(refresh, out userId)) return (400, Json(new JObject { ["error"] = "invalid_grant", ["message"] = "Invalid refresh token." }));
                    break;
                default:
                    return (400, Json(new JObject { ["error"] = "unsupported_grant_type" }));
            }

            var accessToken = Guid.NewGuid().ToString("N");
            var refreshToken = Guid.NewGuid().ToString("N");
            accessTokens[accessToken] = userId;
            refreshTokens[refreshToken] = userId;
            return (200, Json(new JObject { ["access_token"] = accessToken, ["refresh_token"] = refreshToken, ["token_type"] = "bearer", ["expires_in"] = 1200 }));
        }

        private StandInUser CurrentUser(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? string.Empty;
            const string bearer = "Bearer ";
            if (!header.StartsWith(bearer, StringComparison.OrdinalIgnoreCase)) return null;
            return accessTokens.TryGetValue(header.Substring(bearer.Length).Trim(), out var id) ? Users.FirstOrDefault(u => u.Id == id) : null;
        }

        private (int, string) FolderLookup(System.Collections.Specialized.NameValueCollection query)
        {
            IEnumerable<StandInFolder> folders = Folders;
            if (!string.IsNullOrEmpty(query["searchText"])) folders = folders.Where(f => f.Name.IndexOf(query["searchText"], StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrEmpty(query["parentFolderId"])) folders = folders.Where(f => f.ParentId.ToString() == query["parentFolderId"]);
            var all = folders.ToList();
            var page = Page(all, query);
            return (200, Json(new JObject { ["total"] = all.Count, ["folders"] = new JArray(page.Select(f => new JObject { ["model"] = FolderJson(f) })), ["secrets"] = new JArray() }));
        }

        private (int, string) SecretLookup(System.Collections.Specialized.NameValueCollection query)
        {
            IEnumerable<StandInSecret> secrets = Secrets;
            if (!string.IsNullOrEmpty(query["searchText"])) secrets = secrets.Where(s => s.Name.IndexOf(query["searchText"], StringComparison.OrdinalIgnoreCase) >= 0);
            if (!string.IsNullOrEmpty(query["folderId"])) secrets = secrets.Where(s => s.FolderId.ToString() == query["folderId"]);
            var all = secrets.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ToList();
            var page = Page(all, query);
            return (200, Json(new JObject { ["total"] = all.Count, ["secrets"] = new JArray(page.Select(s => new JObject { ["model"] = SummaryJson(s) })), ["folders"] = new JArray() }));
        }

        private static List<T> Page<T>(List<T> items, System.Collections.Specialized.NameValueCollection query)
        {
            int.TryParse(query["skip"], out var skip);
            var take = int.TryParse(query["take"], out var t) ? t : items.Count;
            return items.Skip(skip).Take(take).ToList();
        }

        private (int, string) ViewSecret(StandInUser user, StandInSecret secret, JObject restrictions)
        {
            if (restrictions?["forceCheckIn"]?.Value<bool?>() == true)
            {
                if (secret.CheckedOutByUserId != null && secret.CheckedOutByUserId != user.Id) return BadRequest("The secret is checked out by another user.", "CheckedOut");
                secret.CheckedOutByUserId = null;
                return (200, Json(SecretJson(secret)));
            }
            if (secret.CheckOutEnabled && secret.CheckedOutByUserId != null && secret.CheckedOutByUserId != user.Id)
            {
                return BadRequest("The secret is checked out by another user.", "CheckedOut");
            }
            if (secret.RequiresComment && string.IsNullOrWhiteSpace((string)restrictions?["comment"]))
            {
                return BadRequest("A comment is required to view the secret.", "AccessCommentRequired");
            }
            return (200, Json(SecretJson(secret)));
        }

        private (int, string) CheckOut(StandInUser user, StandInSecret secret)
        {
            if (!secret.CheckOutEnabled) return BadRequest("The secret does not use check out.", "CheckoutNotEnabled");
            if (secret.CheckedOutByUserId != null && secret.CheckedOutByUserId != user.Id) return BadRequest("The secret is checked out by another user.", "CheckedOut");
            secret.CheckedOutByUserId = user.Id;
            return (200, Json(new JObject { ["error"] = null }));
        }

        private (int, string) CreateAccessRequest(StandInUser user, JObject args)
        {
            var secretId = args["secretId"]?.Value<int>() ?? 0;
            if (Secrets.All(s => s.Id != secretId)) return NotFound("secret");
            var accessRequest = new StandInAccessRequest { Id = nextAccessRequestId++, SecretId = secretId, UserId = user.Id, Comment = (string)args["requestComment"], Status = "Pending", RequestDate = DateTime.Now };
            AccessRequests.Add(accessRequest);
            return (200, Json(AccessRequestJson(accessRequest)));
        }

        private (int, string) UpdateAccessRequest(StandInUser user, JObject args)
        {
            var id = args["secretAccessRequestId"]?.Value<int>() ?? 0;
            var accessRequest = AccessRequests.FirstOrDefault(r => r.Id == id && r.UserId == user.Id);
            if (accessRequest == null) return NotFound("access request");
            var status = args["status"];
            if (status == null || (status.Type == JTokenType.Integer ? (int)status != 0 : (string)status != "Canceled")) return BadRequest("Only a cancel is supported.", "InvalidStatus");
            accessRequest.Status = "Canceled";
            return (200, Json(AccessRequestJson(accessRequest)));
        }

        private JObject FolderJson(StandInFolder folder)
        {
            var path = folder.Name;
            for (var parent = Folders.FirstOrDefault(f => f.Id == folder.ParentId); parent != null; parent = Folders.FirstOrDefault(f => f.Id == parent.ParentId))
            {
                path = parent.Name + "\\" + path;
            }
            return new JObject { ["id"] = folder.Id, ["folderName"] = folder.Name, ["folderPath"] = "\\" + path, ["parentFolderId"] = folder.ParentId, ["folderTypeId"] = 1 };
        }

        private JObject SummaryJson(StandInSecret secret)
        {
            // Every secret is reported as active here, whatever its state, while the real server
            // reports a deactivated secret as inactive.
            return new JObject
            {
                ["id"] = secret.Id, ["name"] = secret.Name, ["secretTemplateId"] = secret.TemplateId,
                ["secretTemplateName"] = Templates.FirstOrDefault(t => t.Id == secret.TemplateId)?.Name,
                ["folderId"] = secret.FolderId, ["active"] = true, ["checkOutEnabled"] = secret.CheckOutEnabled,
                ["checkedOut"] = secret.CheckedOutByUserId != null, ["checkOutUserId"] = secret.CheckedOutByUserId
            };
        }

        private JObject SecretJson(StandInSecret secret)
        {
            var json = SummaryJson(secret);
            json["items"] = new JArray(secret.Fields.Select((f, i) => new JObject
            {
                ["itemId"] = i + 1, ["fieldId"] = i + 1, ["fieldName"] = f.Name, ["slug"] = f.Slug, ["itemValue"] = f.Value,
                ["isPassword"] = f.IsPassword, ["isNotes"] = f.IsNotes, ["isFile"] = f.IsFile, ["isList"] = f.ListValues != null
            }));
            return json;
        }

        private static JObject AccessRequestJson(StandInAccessRequest accessRequest)
        {
            return new JObject
            {
                ["secretAccessRequestId"] = accessRequest.Id, ["secretId"] = accessRequest.SecretId, ["status"] = accessRequest.Status,
                ["statusDescription"] = accessRequest.Status, ["requestDate"] = accessRequest.RequestDate, ["completed"] = accessRequest.Status != "Pending"
            };
        }

        private static (int, string) NotFound(string what) => (404, Message($"The {what} was not found."));

        private static (int, string) BadRequest(string message, string errorCode) => (400, Json(new JObject { ["message"] = message, ["errorCode"] = errorCode }));

        private static string Message(string message) => Json(new JObject { ["message"] = message });

        private static string Json(JToken token) => token.ToString(Formatting.None);
    }
}
