// Backend stand-in: HttpListener transport, envelope, sessions and in-memory state of the studio's backend.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace Server
{
    public partial class BackendServer
    {
        // ERROR_STATUS of the client.
        private const int UNKNOWN_ERROR = 0;
        private const int WRONG_TOKEN = 2;

        // Fields every client request carries besides the caller's own.
        private static readonly string[] SessionFields = { "deviceId", "app_version", "language", "device", "id", "token", "Fill" };

        private readonly JsonObject _state;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, Func<Call, JsonObject>> _routes = new Dictionary<string, Func<Call, JsonObject>>();
        private HttpListener _listener;
        private string _base;

        /// <summary>
        /// Loads the seed (null: seed.json beside this assembly); every later change stays in memory.
        /// </summary>
        public BackendServer(string seedPath = null)
        {
            seedPath = seedPath ?? Path.Combine(Path.GetDirectoryName(typeof(BackendServer).Assembly.Location), "seed.json");
            _state = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            foreach (var file in Obj(_state, "files"))
            {
                _files[file.Key] = Convert.FromBase64String(Str(file.Value));
            }
            foreach (var player in Players)
            {
                InitPlayer(player.Value.AsObject());
            }
            AddPlayerRoutes();
            AddAdminRoutes();
        }

        public void Start(string prefix = "http://127.0.0.1:3000/")
        {
            _base = prefix.TrimEnd('/');
            _listener = new HttpListener();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            var listener = _listener;
            new Thread(() => Listen(listener)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        #region Transport

        private class ApiError : Exception
        {
            public ApiError(int code, string message) : base(message)
            {
                Code = code;
            }

            public int Code { get; }
        }

        /// <summary>
        /// One request: its JSON-parsed form fields, the uploaded file, and who and what it concerns.
        /// </summary>
        private class Call
        {
            public JsonObject F = new JsonObject();
            public string FileName;
            public byte[] File;
            public JsonObject App, Player, Member;

            public string S(string key) => Str(F[key]);
            public int I(string key) => Int(F[key]);
        }

        private void Listen(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Handle(context);
                }
                catch (HttpListenerException)
                {
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            // "/<app slug or api>/<route...>"
            string[] segments = context.Request.Url.AbsolutePath.Split('/', 3);
            string route = "/" + (segments.Length > 2 ? segments[2] : "");
            byte[] body;
            string type = "application/json";
            lock (_state)
            {
                if (context.Request.HttpMethod == "GET")
                {
                    // Uploaded and seeded files (icons, medias, asset bundles).
                    if (segments[1] != "files" || !_files.TryGetValue(route.Substring(1), out body))
                    {
                        context.Response.StatusCode = 404;
                        body = new byte[0];
                    }
                    type = "application/octet-stream";
                }
                else
                {
                    body = Encoding.UTF8.GetBytes(Answer(segments[1], route, ReadForm(context.Request)).ToJsonString());
                }
            }
            context.Response.ContentType = type;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private JsonObject Answer(string prefix, string route, Call call)
        {
            try
            {
                if (!_routes.TryGetValue(route, out var handler))
                {
                    throw new ApiError(UNKNOWN_ERROR, "Unknown route " + route + ".");
                }
                call.App = App(prefix == "api" ? Str(_state["default_app"]) : prefix);
                Authenticate(route, call);
                return new JsonObject { ["status"] = 1, ["data"] = handler(call) };
            }
            catch (Exception e)
            {
                int code = e is ApiError error ? error.Code : UNKNOWN_ERROR;
                var errors = new JsonArray { new JsonObject { ["code"] = code, ["message"] = e.Message } };
                return new JsonObject { ["status"] = 0, ["errors"] = errors };
            }
        }

        /// <summary>
        /// Admin routes (and any call from the editor) need the member's id and token; player routes the
        /// player's id and token, or a known device when the session sent none; public routes nothing.
        /// </summary>
        private void Authenticate(string route, Call call)
        {
            string id = call.S("id"), token = call.S("token");
            if (route.StartsWith("/public/") || route == "/admin/member/create" || route == "/admin/member/login")
            {
                return;
            }
            if (route.StartsWith("/admin/") || call.S("device") == "editor")
            {
                call.Member = id == null ? null : Obj(_state, "members")[id] as JsonObject;
                if (call.Member == null || token == null || Str(call.Member["token"]) != token)
                {
                    throw new ApiError(WRONG_TOKEN, "Wrong member id or token.");
                }
                return;
            }
            if (id != null || token != null)
            {
                call.Player = id == null ? null : Players[id] as JsonObject;
                if (call.Player == null || Str(call.Player["token"]) != token)
                {
                    throw new ApiError(WRONG_TOKEN, "Wrong player id or token.");
                }
                return;
            }
            call.Player = ByDevice(call.S("deviceId")) ?? throw new ApiError(UNKNOWN_ERROR, "Unknown player.");
        }

        /// <summary>
        /// Reads a multipart or url-encoded form; each field holds JSON text (raw text is kept when it is not JSON).
        /// </summary>
        private static Call ReadForm(HttpListenerRequest request)
        {
            var call = new Call();
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string contentType = request.ContentType ?? "";
            var fields = new List<KeyValuePair<string, string>>();
            if (contentType.StartsWith("multipart/form-data"))
            {
                string boundary = "--" + contentType.Split("boundary=")[1].Split(';')[0].Trim('"');
                foreach (string part in Encoding.Latin1.GetString(body.ToArray()).Split(boundary))
                {
                    int split = part.IndexOf("\r\n\r\n");
                    if (split < 0)
                    {
                        continue;
                    }
                    string head = part.Substring(0, split);
                    byte[] content = Encoding.Latin1.GetBytes(part.Substring(split + 4, part.Length - split - 6));
                    if (Param(head, "filename") is string fileName)
                    {
                        call.FileName = fileName;
                        call.File = content;
                    }
                    else
                    {
                        fields.Add(new KeyValuePair<string, string>(Param(head, "name"), Encoding.UTF8.GetString(content)));
                    }
                }
            }
            else
            {
                foreach (string pair in Encoding.UTF8.GetString(body.ToArray()).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] keyValue = pair.Split('=', 2);
                    fields.Add(new KeyValuePair<string, string>(Decode(keyValue[0]), keyValue.Length > 1 ? Decode(keyValue[1]) : ""));
                }
            }
            foreach (var field in fields)
            {
                try
                {
                    call.F[field.Key] = JsonNode.Parse(field.Value);
                }
                catch (JsonException)
                {
                    call.F[field.Key] = field.Value;
                }
            }
            return call;
        }

        /// <summary>
        /// A Content-Disposition parameter, quoted or not (System.Net.Http leaves names unquoted).
        /// </summary>
        private static string Param(string head, string key)
        {
            Match match = Regex.Match(head, "[;\\s]" + key + "=\"?([^\";\r\n]*)");
            return match.Success ? match.Groups[1].Value : null;
        }

        private static string Decode(string text) => Uri.UnescapeDataString(text.Replace('+', ' '));

        #endregion Transport

        #region State

        private JsonObject Players => Obj(_state, "players");

        private JsonObject App(string slug)
        {
            return (slug == null ? null : Obj(_state, "applications")[slug] as JsonObject) ?? throw new ApiError(UNKNOWN_ERROR, "Unknown application " + slug + ".");
        }

        private JsonObject ByDevice(string deviceId)
        {
            foreach (var player in Players)
            {
                if (deviceId != null && Str(player.Value["deviceId"]) == deviceId)
                {
                    return player.Value.AsObject();
                }
            }
            return null;
        }

        private void InitPlayer(JsonObject player)
        {
            if (player["wallets"] == null)
            {
                player["wallets"] = Obj(_state, "starting_wallets").DeepClone();
            }
        }

        /// <summary>
        /// The SelfUser shape: id, username and one balance per lower-case currency name.
        /// </summary>
        private static JsonObject Profile(JsonObject player)
        {
            return new JsonObject { ["id"] = Str(player["id"]), ["username"] = Str(player["username"]), ["wallets"] = player["wallets"].DeepClone() };
        }

        /// <summary>
        /// The User shape of friend lists and searches.
        /// </summary>
        private static JsonObject UserView(JsonObject player)
        {
            return new JsonObject { ["id"] = Str(player["id"]), ["username"] = Str(player["username"]) };
        }

        /// <summary>
        /// The caller's fields without the session ones.
        /// </summary>
        private static JsonObject Body(Call call, params string[] skipped)
        {
            var body = new JsonObject();
            foreach (var field in call.F)
            {
                if (Array.IndexOf(SessionFields, field.Key) < 0 && Array.IndexOf(skipped, field.Key) < 0)
                {
                    body[field.Key] = field.Value?.DeepClone();
                }
            }
            return body;
        }

        /// <summary>
        /// Keeps an uploaded file and answers its absolute URL.
        /// </summary>
        private string Store(string path, byte[] bytes)
        {
            _files[path] = bytes;
            return Abs("/files/" + path);
        }

        private string Abs(string url) => url != null && url.StartsWith("/") ? _base + url : url;

        private static JsonObject Obj(JsonObject parent, string key)
        {
            if (parent[key] is not JsonObject child)
            {
                parent[key] = child = new JsonObject();
            }
            return child;
        }

        private static string Str(JsonNode node) => node is JsonValue value && value.TryGetValue(out string text) ? text : null;

        private static int Int(JsonNode node) => node is JsonValue value && value.TryGetValue(out int number) ? number : 0;

        private static bool Bool(JsonNode node) => node is JsonValue value && value.TryGetValue(out bool flag) && flag;

        private static string NewToken() => Guid.NewGuid().ToString("N");

        private static string Sha256(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

        #endregion State
    }
}
