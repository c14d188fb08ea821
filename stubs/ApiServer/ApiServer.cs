// Stand-in for the web API and its blob store (the real server cannot be had here): an
// HttpListener on 127.0.0.1 that keeps its state in memory and answers the calls the library
// makes, each computed from the request. Sign-in is a plain stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using EvveLio.Request;
using EvveLio.Request.Core;
using EvveLio.Request.RequestObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiStandIn
{
    public partial class ApiServer : IDisposable
    {
        public partial class User
        {
            public long id;
            public string name;
            public int invites_left = 5;
            public string syncRoot;
            // sync change events, in the order they happened
            public List<ChangeLogItem> changes = new List<ChangeLogItem>();
        }

        // one folder or file of a user's resource tree
        public partial class Node
        {
            public string id;
            public User user;
            public string parent;
            public string name;
            public bool folder;
            public DataSet dataset;
            public ResourceStatus state = ResourceStatus.active;
            public string checksum;
            public string sighash;
            public long size;
            public double microtime;
        }

        public partial class DeviceState
        {
            public string id;
            public User user;
            public string name = "";
            public DeviceType device_type;
            public string root;
        }

        class Session
        {
            public string secret;
            public User user;
            public DeviceState device;
        }

        // one call as a handler sees it: who made it, and its JSON body
        public class Call
        {
            public User user;
            public DeviceState device;
            public JObject body;
            public long appTime;
            public string tokenSecret;

            public T arg<T>(string name)
            {
                JToken t = body[name];
                return t == null || t.Type == JTokenType.Null ? default(T) : t.ToObject<T>();
            }
        }

        readonly HttpListener listener = new HttpListener();
        readonly object stateLock = new object();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, DeviceState> devices = new Dictionary<string, DeviceState>();
        internal readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Func<Call, object>> routes = new Dictionary<string, Func<Call, object>>();
        // paths outside the API envelope (blob store, back-off file), by their first segment
        readonly Dictionary<string, Action<HttpListenerContext, string>> rawRoutes = new Dictionary<string, Action<HttpListenerContext, string>>();
        long lastId;

        public readonly int port;
        public string host { get { return "127.0.0.1:" + port; } }
        public string baseUrl { get { return "http://" + host + "/"; } }

        public ApiServer(int port = 0)
        {
            this.port = port == 0 ? freePort() : port;
            routes["auth/token"] = signIn;
            routes["account/details"] = c => new AccountDetailsResponse { user_id = c.user.id, username = c.user.name };
            routes["grid/ping"] = c => new GridPingResponse { server_time = microtime() };
            routes["resource/roots"] = c => new RootResourcesResponse { device_root = deviceRoot(c.device), sync_root = syncRoot(c.user) };
            addAccountRoutes();
            addTreeRoutes();
            addBlobRoutes();
            listener.Prefixes.Add(baseUrl);
        }

        public static void Main(string[] args)
        {
            // ApiServer.exe PORT [PERCENT [REFRESH_MINUTES]]: the port and the grid back-off setting
            var server = new ApiServer(args.Length > 0 ? int.Parse(args[0]) : 8080);
            if (args.Length > 1) server.gridTrafficPercent = int.Parse(args[1]);
            if (args.Length > 2) server.gridRefreshInterval = int.Parse(args[2]);
            server.start();
            Console.WriteLine("web API stand-in listening on " + server.baseUrl);
            Thread.Sleep(Timeout.Infinite);
        }

        static int freePort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        public void start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var ctx = listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => handle(ctx));
                    }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        internal string newId(string prefix)
        {
            return prefix + Interlocked.Increment(ref lastId);
        }

        internal static double microtime()
        {
            return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        internal Node addNode(User user, string parent, string name, bool folder, DataSet dataset)
        {
            var n = new Node { id = newId(folder ? "fo" : "fi"), user = user, parent = parent, name = name, folder = folder, dataset = dataset, microtime = microtime() };
            nodes[n.id] = n;
            if (parent != null) recordChange(n, "add");
            return n;
        }

        // the roots are made on first use and stay the same ever after
        internal string deviceRoot(DeviceState d)
        {
            if (d.root == null) d.root = addNode(d.user, null, d.id, true, DataSet.backup).id;
            return d.root;
        }

        internal string syncRoot(User u)
        {
            if (u.syncRoot == null) u.syncRoot = addNode(u, null, "sync", true, DataSet.sync).id;
            return u.syncRoot;
        }

        // stamps the node's change; every add, rename, change and delete in the sync dataset also
        // becomes a change event
        internal void recordChange(Node n, string evt)
        {
            n.microtime = microtime();
            if (n.dataset != DataSet.sync) return;
            n.user.changes.Add(new ChangeLogItem { resource_id = n.id, resource_type = n.folder ? ResourceType.folder : ResourceType.file, resource_name = n.name, parent = n.parent, microtime = n.microtime, @event = evt });
        }

        void handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                string first = path.Split('/')[0];
                if (rawRoutes.ContainsKey(first))
                {
                    rawRoutes[first](ctx, path.Substring(first.Length).TrimStart('/'));
                    return;
                }
                object result = null;
                var error = new Error { code = 200, message = "" };
                try
                {
                    string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    Func<Call, object> route;
                    if (!routes.TryGetValue(path, out route)) throw new ApiException(404, "unknown call " + path);
                    var call = authenticate(ctx.Request, body, path);
                    lock (stateLock)
                    {
                        result = route(call);
                    }
                }
                catch (ApiException e)
                {
                    error = new Error { code = e.code, message = e.Message };
                }
                catch (Exception e)
                {
                    error = new Error { code = 500, message = e.Message };
                }
                write(ctx, 200, JsonConvert.SerializeObject(new Response<object> { result = result, error = error }));
            }
            catch (Exception) { }
        }

        internal static void write(HttpListenerContext ctx, int status, string text)
        {
            write(ctx, status, Encoding.UTF8.GetBytes(text));
        }

        internal static void write(HttpListenerContext ctx, int status, byte[] data)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        // every call but sign-in needs a known token and a body signed with its secret
        Call authenticate(HttpListenerRequest req, string body, string path)
        {
            var call = new Call { body = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body) };
            long.TryParse(req.Headers["X-App-Time"], out call.appTime);
            string secret;
            Session session = null;
            if (path == "auth/token")
            {
                secret = req.Headers["X-Token-Secret"];
            }
            else
            {
                lock (stateLock)
                {
                    sessions.TryGetValue(req.Headers["X-Access-Token"] ?? "", out session);
                }
                if (session == null) throw new ApiException(401, "unknown access token");
                secret = session.secret;
                call.user = session.user;
                call.device = session.device;
            }
            if (string.IsNullOrEmpty(secret) || RequestParams<object>.sign(body, secret) != req.Headers["X-Signature"])
            {
                throw new ApiException(401, "bad signature");
            }
            call.tokenSecret = secret;
            return call;
        }

        object signIn(Call c)
        {
            string name = c.arg<string>("username");
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(c.arg<string>("app_secret")))
            {
                throw new ApiException(401, "sign-in refused");
            }
            User user;
            if (!users.TryGetValue(name, out user))
            {
                user = new User { id = users.Count + 1, name = name };
                users[name] = user;
            }
            string deviceId = c.arg<string>("device_id");
            if (string.IsNullOrEmpty(deviceId)) deviceId = newId("dev");
            DeviceState device;
            if (!devices.TryGetValue(deviceId, out device))
            {
                device = new DeviceState { id = deviceId, user = user };
                devices[deviceId] = device;
            }
            string token = Guid.NewGuid().ToString("N");
            sessions[token] = new Session { secret = c.tokenSecret, user = user, device = device };
            return new AuthResponse { token = token };
        }
    }
}
