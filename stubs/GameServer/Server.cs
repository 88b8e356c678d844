// Stand-in for the game's JSON-RPC server that src/Zenlara/GameServer.cs and GameServerRequest.cs talk to.
// It listens on http://127.0.0.1:PORT/service/json and keeps every profile, save, friend, reward,
// notification, promotion, timer and setting in memory for the life of the process.
//
// Request (POST, as GameServerRequest sends it):
//   {"jsonrpc": "2.0", "method": M, "id": "N", "custom": {"os", "appId", "appver", "id", "token"}, "params": {...}}
// Answer:
//   {"jsonrpc": "2.0", "id": "N", "result": {"success": true, "data": ...}}
//   {"jsonrpc": "2.0", "id": "N", "result": {"success": false, "error": {"code": C, "message": "..."}}}
// The codes are those of GameServerRequest.EErrorCode (see ErrorCode below).
//
// Calls that need a profile read custom.id and custom.token: no id or token, or a token that isn't the
// profile's -> CLIENT_NOT_AUTHENTICATED (1); an id that names no profile -> PROFILE_ID_NOT_FOUND (8).
// A missing or malformed parameter, an unknown method or a body that isn't JSON -> SERVICE_UNKNOWN_ERROR (-90).
// Facebook and Google tokens are taken as the account's identity: the token string is the facebookId /
// googleId. With no Facebook to look an app request up, processFBAppRequest takes its "reqid" as the
// facebookId of the player who sent the request.
//
// Tester-only method (the client never calls it; rewards, promotions, info notifications and settings
// come from the server's side): "testerGrant", no custom id/token needed, params:
//   {"kind": "reward", "profileId", "rewardType": "weak"|"strong"|"item", "rewardData" (an integer for weak
//       and strong), "rewardSource"?: "self"|"flurry"|"skyrocket"}                        -> {"id"}
//   {"kind": "promotion", "profileId"? (none: every player), "name", "data"?, "startsIn"? (seconds from now,
//       default 0), "duration"? (seconds; none: never ends)}                                -> {"id"}
//   {"kind": "info", "profileId", "title", "caption", "fromName"?}  (an "info" notification)  -> {"id"}
//   {"kind": "config", "key", "value"} (null value removes the key)                -> the whole settings dictionary
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServerStandIn
{
    public enum ErrorCode
    {
        CLIENT_NOT_AUTHENTICATED = 1,
        AUTH_NOT_FOUND = 2,
        GAMESAVE_NOT_FOUND = 4,
        PROFILE_ID_NOT_FOUND = 8,
        PROFILE_ALREADY_FRIEND = 12,
        PROFILE_FRIEND_ID_UNKNOWN = 13,
        ENTITY_NOT_FOUND = 15,
        PROFILE_FRIEND_HIMSELF = 17,
        FRIEND_CODE_NOT_FOUND = 21,
        IDENTITY_ALREADY_EXIST = 27,
        PROFILE_NOT_FOUND = -1,
        INVALID_PASSWORD = -3,
        SERVICE_UNKNOWN_ERROR = -90
    }

    public class RpcException : Exception
    {
        public ErrorCode Code { get; private set; }

        public RpcException(ErrorCode code, string message) : base(message) { Code = code; }
    }

    public partial class Server
    {
        // Written as plain UTF-8: no \uXXXX for '+', quotes or accented names.
        private static readonly JsonSerializerOptions Output =
            new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        private readonly int port;
        private HttpListener listener;
        private Task loop;

        public Server(int port)
        {
            if (port < 1 || port > 65535)
                throw new ArgumentOutOfRangeException("port");
            this.port = port;
            InitState();
        }

        public int Port { get { return port; } }
        public string Url { get { return "http://127.0.0.1:" + port + "/service/json"; } }

        public void Start()
        {
            if (listener != null)
                return;
            listener = new HttpListener();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            var current = listener;
            loop = Task.Run(() => Listen(current));
        }

        public void Stop()
        {
            if (listener == null)
                return;
            listener.Stop();
            listener.Close();
            try { loop.Wait(5000); } catch (AggregateException) { }
            listener = null;
            loop = null;
        }

        private async Task Listen(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync().ConfigureAwait(false);
                }
                catch (HttpListenerException) { break; }
                catch (ObjectDisposedException) { break; }
                catch (InvalidOperationException) { break; }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimEnd('/');
                if (path != "/service/json")
                {
                    response.StatusCode = 404;
                    return;
                }
                if (context.Request.HttpMethod != "POST")
                {
                    response.StatusCode = 405;
                    response.AddHeader("Allow", "POST");
                    return;
                }
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                byte[] answer = Encoding.UTF8.GetBytes(Handle(body));
                response.StatusCode = 200;
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = answer.Length;
                response.OutputStream.Write(answer, 0, answer.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer stand-in: " + e.Message);
                try { response.StatusCode = 500; } catch (InvalidOperationException) { }
            }
            finally
            {
                try { response.Close(); } catch (Exception) { }
            }
        }

        // Answers one JSON-RPC request body with the answer's JSON text.
        public string Handle(string body)
        {
            JsonNode id = null;
            JsonNode result;
            try
            {
                JsonObject request;
                try
                {
                    request = JsonNode.Parse(body) as JsonObject;
                }
                catch (JsonException)
                {
                    request = null;
                }
                if (request == null)
                    throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "the request is not a JSON object");
                id = request["id"] == null ? null : request["id"].DeepClone();
                string method = Str(request, "method");
                if (string.IsNullOrEmpty(method))
                    throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "no method");
                var call = new Call
                {
                    Method = method,
                    Custom = request["custom"] as JsonObject ?? new JsonObject(),
                    Params = request["params"] as JsonObject ?? new JsonObject()
                };
                JsonNode data;
                lock (gate)
                    data = Dispatch(call);
                result = new JsonObject { ["success"] = true, ["data"] = data };
            }
            catch (RpcException e)
            {
                result = new JsonObject
                {
                    ["success"] = false,
                    ["error"] = new JsonObject { ["code"] = (int)e.Code, ["message"] = e.Message }
                };
            }
            var envelope = new JsonObject { ["jsonrpc"] = "2.0", ["id"] = id, ["result"] = result };
            return envelope.ToJsonString(Output);
        }

        private class Call
        {
            public string Method;
            public JsonObject Custom;
            public JsonObject Params;
        }

        // --- Reading parameters ---

        private static string Str(JsonObject obj, string key)
        {
            var value = obj[key] as JsonValue;
            if (value == null)
                return null;
            switch (value.GetValueKind())
            {
                case JsonValueKind.String:
                    return value.GetValue<string>();
                case JsonValueKind.Number:
                    return value.ToJsonString();
                default:
                    return null;
            }
        }

        private static string NeedStr(JsonObject obj, string key)
        {
            string value = Str(obj, key);
            if (string.IsNullOrEmpty(value))
                throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "missing parameter '" + key + "'");
            return value;
        }

        private static long? Long(JsonObject obj, string key)
        {
            long number;
            var value = obj[key] as JsonValue;
            if (value == null)
                return null;
            if (value.GetValueKind() == JsonValueKind.Number && value.TryGetValue(out number))
                return number;
            if (value.GetValueKind() == JsonValueKind.String
                && long.TryParse(value.GetValue<string>(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;
            throw new RpcException(ErrorCode.SERVICE_UNKNOWN_ERROR, "parameter '" + key + "' is not an integer");
        }

        private static bool Bool(JsonObject obj, string key)
        {
            var value = obj[key] as JsonValue;
            if (value == null)
                return false;
            switch (value.GetValueKind())
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.Number:
                    return value.GetValue<double>() != 0;
                case JsonValueKind.String:
                    string text = value.GetValue<string>();
                    return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                default:
                    return false;
            }
        }

        private static JsonNode Copy(JsonNode node)
        {
            return node == null ? null : node.DeepClone();
        }

        // As GameServer.DecodeDateFromServer reads them: 2026-12-18T13:00:00+00:00
        private static string Date(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture) + "+00:00";
        }

        // --- The program ---

        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("usage: GameServerStandIn PORT");
                return 2;
            }
            var server = new Server(port);
            using (var stop = new ManualResetEventSlim())
            {
                Action<PosixSignalContext> onSignal = signal =>
                {
                    signal.Cancel = true;
                    stop.Set();
                };
                using (PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal))
                using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal))
                {
                    server.Start();
                    Console.WriteLine("GameServer stand-in listening on " + server.Url);
                    stop.Wait();
                }
            }
            server.Stop();
            return 0;
        }
    }
}
