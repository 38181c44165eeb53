// Backend stand-in: HttpListener transport, envelope, sessions and in-memory state of the studio's backend.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

namespace Server
{
    public partial class BackendServer
    {
        // ERROR_STATUS of the client.
        private const int UNKNOWN_ERROR = 0;
        private const int WRONG_TOKEN = 2;

        private const string Prefix = "http://127.0.0.1:3000/";

        // Fields every client request carries besides the caller's own.
        private static readonly string[] SessionFields = { "deviceId", "app_version", "language", "device", "id", "token" };

        private readonly JsonObject _state;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, Func<Call, JsonObject>> _routes = new Dictionary<string, Func<Call, JsonObject>>();

        /// <summary>
        /// Loads seed.json (beside this assembly); every later change stays in memory.
        /// </summary>
        public BackendServer()
        {
            _state = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json"))).AsObject();
            foreach (var file in Obj(_state, "files"))
            {
                _files[file.Key] = Convert.FromBase64String(Str(file.Value));
            }
            AddPlayerRoutes();
            AddAdminRoutes();
        }

        public void Start()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(() => Listen(listener)) { IsBackground = true }.Start();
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

        /// <summary>
        /// POST "/(app slug or api)/(route)" answers the envelope; GET "/files/(path)" serves a seeded or uploaded file.
        /// URLs are kept relative ("/files/...") and answered absolute.
        /// </summary>
        private void Handle(HttpListenerContext context)
        {
            string[] segments = context.Request.Url.AbsolutePath.Split('/', 3);
            string route = "/" + (segments.Length > 2 ? segments[2] : "");
            byte[] body;
            lock (_state)
            {
                if (context.Request.HttpMethod != "GET")
                {
                    string json = Answer(segments[1], route, ReadForm(context.Request)).ToJsonString();
                    body = Encoding.UTF8.GetBytes(json.Replace("\"/files/", "\"" + Prefix + "files/"));
                }
                else if (segments[1] != "files" || !_files.TryGetValue(route.Substring(1), out body))
                {
                    context.Response.StatusCode = 404;
                    body = new byte[0];
                }
            }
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
                call.App = prefix == "api" ? null : App(prefix);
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
        /// Calls from the editor need the member's id and token (but creating or logging in a member); player
        /// calls the player's id and token, or a known device when the session sent none; public routes nothing.
        /// </summary>
        private void Authenticate(string route, Call call)
        {
            string id = call.S("id"), token = call.S("token");
            if (route.StartsWith("/public/") || route == "/admin/member/create" || route == "/admin/member/login")
            {
                return;
            }
            if (call.S("device") == "editor")
            {
                call.Member = Obj(_state, "members")[id ?? ""] as JsonObject;
                if (call.Member == null || token == null || Str(call.Member["token"]) != token)
                {
                    throw new ApiError(WRONG_TOKEN, "Wrong member id or token.");
                }
            }
            else if (id != null || token != null)
            {
                call.Player = Players[id ?? ""] as JsonObject;
                if (call.Player == null || Str(call.Player["token"]) != token)
                {
                    throw new ApiError(WRONG_TOKEN, "Wrong player id or token.");
                }
            }
            else
            {
                call.Player = ByDevice(call.S("deviceId")) ?? throw new ApiError(UNKNOWN_ERROR, "Unknown player.");
            }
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
            var fields = new List<(string, string)>();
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
                        fields.Add((Param(head, "name"), Encoding.UTF8.GetString(content)));
                    }
                }
            }
            else
            {
                var query = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body.ToArray()));
                foreach (string key in query)
                {
                    fields.Add((key, query[key]));
                }
            }
            foreach (var (key, value) in fields)
            {
                try
                {
                    call.F[key] = JsonNode.Parse(value);
                }
                catch (JsonException)
                {
                    call.F[key] = value;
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

        #endregion Transport

        #region State

        private JsonObject Players => Obj(_state, "players");

        private JsonObject App(string slug)
        {
            return Obj(_state, "applications")[slug ?? ""] as JsonObject ?? throw new ApiError(UNKNOWN_ERROR, "Unknown application " + slug + ".");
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

        /// <summary>
        /// The player's balances by lower-case currency name, the starting ones until the first change.
        /// </summary>
        private JsonObject Wallets(JsonObject player)
        {
            return (player["wallets"] ??= Obj(_state, "starting_wallets").DeepClone()).AsObject();
        }

        /// <summary>
        /// The User shape of friend lists and searches.
        /// </summary>
        private static JsonObject UserView(JsonObject player)
        {
            return new JsonObject { ["id"] = Str(player["id"]), ["username"] = Str(player["username"]) };
        }

        /// <summary>
        /// The SelfUser shape: a User with one balance per currency.
        /// </summary>
        private JsonObject Profile(JsonObject player)
        {
            JsonObject profile = UserView(player);
            profile["wallets"] = Wallets(player).DeepClone();
            return profile;
        }

        /// <summary>
        /// Copies the caller's fields, but the session ones, the skipped ones and nulls, onto the target.
        /// </summary>
        private static void Merge(JsonObject target, Call call, params string[] skipped)
        {
            foreach (var field in call.F)
            {
                if (field.Value != null && Array.IndexOf(SessionFields, field.Key) < 0 && Array.IndexOf(skipped, field.Key) < 0)
                {
                    target[field.Key] = field.Value.DeepClone();
                }
            }
        }

        /// <summary>
        /// Keeps an uploaded file and answers its URL.
        /// </summary>
        private string Store(string path, byte[] bytes)
        {
            _files[path] = bytes;
            return "/files/" + path;
        }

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

        #endregion State
    }
}
