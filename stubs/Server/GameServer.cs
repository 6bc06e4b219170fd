// Stand-in for the game's server: answers the game's PHP actions over HTTP on 127.0.0.1, keeping players, cars and
// sessions in memory and computing each reply from the request, that state and the lab data of the game's bundles.
// It also serves the bundles folder at /bundles/ and stored avatars at game/avatar/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LitJson;

namespace GameServerStandIn
{
    public partial class GameServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string bundles;
        readonly object gate = new object();
        readonly Dictionary<string, Func<Request, JsonData>> actions = new Dictionary<string, Func<Request, JsonData>>();
        readonly Random random = new Random();
        public readonly List<Player> players = new List<Player>();
        public int Port { get; private set; }
        public int GameVersion = 1;
        public JsonData Lab { get; private set; }
        public JsonData Configs { get; private set; }
        /// <summary>What it would have mailed (verification codes), also printed on its console.</summary>
        public readonly List<string> mail = new List<string>();

        public class Request
        {
            public string path;
            public Dictionary<string, string> fields = new Dictionary<string, string>();
            public Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
            public JsonData d;
            public Player player;
        }

        /// <summary>Starts on the port (0: a free one) serving the bundles folder.</summary>
        public static GameServer Start(int port, string bundlesFolder)
        {
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var server = new GameServer(port, bundlesFolder);
            server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.listener.Start();
            Task.Run(server.Loop);
            return server;
        }

        /// <summary>src/Bundles found upwards from a folder.</summary>
        public static string FindBundles(string from)
        {
            for (var dir = new DirectoryInfo(from); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "src", "Bundles");
                if (Directory.Exists(candidate)) return candidate;
            }
            throw new DirectoryNotFoundException("src/Bundles not found above " + from);
        }

        GameServer(int port, string bundlesFolder)
        {
            Port = port;
            bundles = bundlesFolder;
            Lab = JsonMapper.ToObject(File.ReadAllText(Path.Combine(bundles, "lab.json")))["lab"]["json"];
            Configs = JsonMapper.ToObject(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "configs.json")));
            RegisterAuth();
            RegisterGarage();
            RegisterLab();
            RegisterProfile();
            RegisterChat();
            RegisterBattles();
            RegisterShop();
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimStart('/');
                byte[] body;
                int status = 200;
                string type = "application/json";
                if (path.StartsWith("bundles/"))
                {
                    string file = Path.Combine(bundles, Path.GetFileName(path) + ".json");
                    body = File.Exists(file) ? File.ReadAllBytes(file) : null;
                    if (body == null) { status = 404; body = new byte[0]; }
                }
                else if (path.StartsWith("game/avatar/"))
                {
                    lock (gate) body = players.FirstOrDefault(p => p.id == path.Substring("game/avatar/".Length))?.avatar ?? new byte[0];
                    type = "image/png";
                }
                else
                {
                    Request req = Parse(ctx.Request, path);
                    JsonData reply;
                    lock (gate) reply = Answer(req);
                    body = Encoding.UTF8.GetBytes(reply.ToJson());
                }
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                ctx.Response.StatusCode = 500;
            }
            finally
            {
                ctx.Response.Close();
            }
        }

        JsonData Answer(Request req)
        {
            Func<Request, JsonData> action;
            if (!actions.TryGetValue(req.path.TrimEnd('/'), out action)) return Error("er_unknown_action");
            bool open = req.path.StartsWith("auth/");
            if (req.fields.ContainsKey("u"))
            {
                req.player = players.FirstOrDefault(p => p.id == req.fields["u"] && p.session != null && p.session == Field(req, "i"));
                if (req.player == null) { var e = Error("er_session"); e["c"] = "1"; return e; }
            }
            else if (!open)
            {
                return Error("er_not_authorized");
            }
            else if (int.TryParse(Field(req, "v"), out int version) && version < GameVersion)
            {
                return Error("obsolete");
            }
            return action(req);
        }

        static string Field(Request req, string name) => req.fields.TryGetValue(name, out var v) ? v : null;

        Request Parse(HttpListenerRequest http, string path)
        {
            var req = new Request { path = path };
            byte[] raw;
            using (var ms = new MemoryStream()) { http.InputStream.CopyTo(ms); raw = ms.ToArray(); }
            string contentType = http.ContentType ?? "";
            if (contentType.StartsWith("multipart/form-data")) Multipart.Parse(raw, contentType, req.fields, req.files);
            else
                foreach (string pair in Encoding.UTF8.GetString(raw).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    int eq = pair.IndexOf('=');
                    string k = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
                    req.fields[k] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            req.d = req.fields.ContainsKey("d") ? JsonMapper.ToObject(req.fields["d"]) : new JsonData();
            return req;
        }

        public static JsonData Error(string key)
        {
            var e = new JsonData();
            e["r"] = key;
            e["c"] = "0";
            return e;
        }

        public static JsonData Ok()
        {
            var o = new JsonData();
            o["r"] = 1;
            return o;
        }

        static string Str(JsonData d, string key) => d != null && d.IsObject && d.ContainsKey(key) && d[key] != null ? d[key].ToString() : null;

        public static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public void Dispose()
        {
            listener.Abort();
        }
    }
}
