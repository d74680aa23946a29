// Stands in for the game's server: the HTTP listener on 127.0.0.1 that answers the game's commands, the update files and the dev profiles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace GameServer {
    /// <summary>
    /// The server. Start(port, dataFolder) listens on http://127.0.0.1:port/; Stop() ends it.
    ///   POST (any path but /sc14m/server) with cmd=...  a game command, answered as J.DigaCommandSender reads it
    ///   GET or POST on /sc14m/server                   the dev-profile server (GetProfile, PutProfile)
    ///   GET on any other path                          a file from the files folder (update and live-asset server)
    /// </summary>
    public class Server {
        private class Entry {
            public Handler Handler;
            public bool NeedsLogin;
        }

        private readonly Dictionary<string, Entry> handlers = new Dictionary<string, Entry>(StringComparer.Ordinal);
        private readonly object gate = new object();
        private HttpListener listener;
        private Thread thread;

        public string DataFolder;
        public string FilesFolder;
        /// <summary>The Assets folder whose folders are the bundles (GAME_SERVER_ASSETS, else as set, else ./Assets when it exists).</summary>
        public string AssetsFolder;
        /// <summary>The country the "country" command answers (GAME_SERVER_COUNTRY, default DE).</summary>
        public string Country = "DE";
        /// <summary>Every login asks for the terms again (GAME_SERVER_ASK_TERMS=1).</summary>
        public bool AskTerms;
        /// <summary>Track ids the calendar and the duels use (GAME_SERVER_TRACKS, default 1,2,3).</summary>
        public int[] Tracks = { 1, 2, 3 };

        public Accounts Accounts;
        public Shop Shop;
        public Ranking Ranking;
        public Ghosts Ghosts;
        public Duels Duels;
        public Calendar Calendar;
        public Updates Updates;
        public DevProfiles DevProfiles;

        public int Port { get; private set; }

        public void Start(int port, string dataFolder) {
            Start(port, dataFolder, null);
        }

        /// <summary>
        /// filesFolder: where update files are served from; null takes GAME_SERVER_FILES, else
        /// ./stubs/GameServer/files when it exists, else none.
        /// </summary>
        public void Start(int port, string dataFolder, string filesFolder) {
            Port = port;
            DataFolder = Path.GetFullPath(string.IsNullOrEmpty(dataFolder) ? "./.server-data" : dataFolder);
            Directory.CreateDirectory(DataFolder);
            FilesFolder = filesFolder ?? Environment.GetEnvironmentVariable("GAME_SERVER_FILES");
            if (string.IsNullOrEmpty(FilesFolder) && Directory.Exists("./stubs/GameServer/files")) {
                FilesFolder = "./stubs/GameServer/files";
            }
            FilesFolder = string.IsNullOrEmpty(FilesFolder) ? null : Path.GetFullPath(FilesFolder);
            AssetsFolder = Environment.GetEnvironmentVariable("GAME_SERVER_ASSETS") ?? AssetsFolder ?? (Directory.Exists("./Assets") ? Path.GetFullPath("./Assets") : null);
            string country = Environment.GetEnvironmentVariable("GAME_SERVER_COUNTRY");
            if (!string.IsNullOrEmpty(country)) {
                Country = country;
            }
            AskTerms = Environment.GetEnvironmentVariable("GAME_SERVER_ASK_TERMS") == "1";
            string tracks = Environment.GetEnvironmentVariable("GAME_SERVER_TRACKS");
            if (!string.IsNullOrEmpty(tracks)) {
                List<int> ids = new List<int>();
                foreach (string id in tracks.Split(',')) {
                    int value;
                    if (int.TryParse(id.Trim(), out value)) {
                        ids.Add(value);
                    }
                }
                Tracks = ids.ToArray();
            }
            handlers.Clear();
            Accounts = new Accounts(this);
            Shop = new Shop(this);
            Ranking = new Ranking(this);
            Ghosts = new Ghosts(this);
            Duels = new Duels(this);
            Calendar = new Calendar(this);
            Updates = new Updates(this);
            DevProfiles = new DevProfiles(this);

            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
        }

        public void Stop() {
            if (listener == null) {
                return;
            }
            listener.Close();
            listener = null;
            thread.Join(2000);
            thread = null;
        }

        /// <summary>
        /// Adds the handler of a command; needsLogin: refused with ERROR_INVALIDLOGIN without a
        /// session of a logged-in account.
        /// </summary>
        public void On(string command, Handler handler, bool needsLogin) {
            handlers[command] = new Entry { Handler = handler, NeedsLogin = needsLogin };
        }

        public IEnumerable<string> CommandNames {
            get { return handlers.Keys; }
        }

        private void Serve() {
            HttpListener own = listener;
            while (own.IsListening) {
                HttpListenerContext context;
                try {
                    context = own.GetContext();
                } catch (HttpListenerException) {
                    return;
                } catch (ObjectDisposedException) {
                    return;
                } catch (InvalidOperationException) {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context) {
            try {
                HttpListenerRequest request = context.Request;
                string path = request.Url.AbsolutePath;
                string body = string.Empty;
                if (request.HasEntityBody) {
                    using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
                        body = reader.ReadToEnd();
                    }
                }
                Dictionary<string, string> form = Call.ParseForm(body);
                foreach (KeyValuePair<string, string> query in Call.ParseForm(request.Url.Query.TrimStart('?'))) {
                    if (!form.ContainsKey(query.Key)) {
                        form[query.Key] = query.Value;
                    }
                }
                lock (gate) {
                    if (path.TrimEnd('/').EndsWith("/sc14m/server", StringComparison.Ordinal)) {
                        DevProfiles.Answer(context, form);
                    } else if (request.HttpMethod == "POST" && form.ContainsKey("cmd")) {
                        WriteText(context, 200, RunCommand(form).Render());
                    } else if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD") {
                        Updates.Answer(context, path);
                    } else {
                        Reply reply = new Reply();
                        reply.Fail(ErrorCode.INVALIDPARAMETER, "no command");
                        WriteText(context, 200, reply.Render());
                    }
                }
            } catch (Exception e) {
                Console.Error.WriteLine("GameServer: " + e);
                try {
                    WriteText(context, 500, e.Message);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Runs one command from its form fields and keeps what it changed.
        /// </summary>
        public Reply RunCommand(Dictionary<string, string> form) {
            Call call = new Call(form.ContainsKey("cmd") ? form["cmd"] : string.Empty, form);
            Reply reply = new Reply();
            call.Session = call.Text("session");
            call.Account = Accounts.BySession(call.Session);
            Entry entry;
            if (!handlers.TryGetValue(call.Command, out entry)) {
                reply.Fail(ErrorCode.UNKNOWN, "unknown command " + call.Command);
                return reply;
            }
            if (entry.NeedsLogin && call.Account == null) {
                reply.Fail(ErrorCode.INVALIDLOGIN, "not logged in");
                return reply;
            }
            entry.Handler(call, reply);
            Save();
            return reply;
        }

        private void Save() {
            Accounts.Save();
            Shop.Save();
            Ranking.Save();
            Duels.Save();
        }

        public static void WriteText(HttpListenerContext context, int status, string text) {
            WriteBytes(context, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        public static void WriteBytes(HttpListenerContext context, int status, string type, byte[] bytes) {
            context.Response.StatusCode = status;
            context.Response.ContentType = type;
            context.Response.ContentLength64 = bytes.Length;
            if (context.Request.HttpMethod != "HEAD") {
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.OutputStream.Close();
        }
    }
}
