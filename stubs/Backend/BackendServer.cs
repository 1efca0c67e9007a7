// Stand-in for the game's backend server (a game's server is not rebuilt here): a plain HTTP server on
// 127.0.0.1 that serves the settings document from a data file and keeps players, rewards and the
// leaderboard in memory from what it is sent; given a file, it also keeps the players there.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace Backend {

    /// <summary>
    /// Routes: GET /settings (the settings document); POST /player (id, secret: 0 registers a new
    /// player, else the player re-identifies) -> {id, secret, name, nameType}; POST /rewards (id, secret)
    /// -> {coins, meats} granted since the last call, then cleared; POST /leaderboard (id, secret, rank)
    /// -> {position, count}. Players and grants survive Stop/Start of the same object.
    /// </summary>
    public class BackendServer {

        public class Player {
            public int id;
            public string secret;
            public string name;
            public int nameType;
            public int rank;
            public bool ranked;
            public int pendingCoins;
            public int pendingMeats;
        }

        private readonly object gate = new object();
        private readonly Dictionary<int, Player> players = new Dictionary<int, Player>();
        private static readonly JsonSerializerOptions playersFormat = new JsonSerializerOptions { IncludeFields = true };
        private readonly string playersPath;
        private JsonObject settings;
        private HttpListener listener;
        private Thread thread;

        public int Port { get; private set; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        /// <summary>With a playersPath the players are kept in that file, as a server's database keeps them.</summary>
        public BackendServer(string playersPath = null) {
            settings = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "src", "Data", "backend-settings.json"))).AsObject();
            this.playersPath = playersPath;
            if(File.Exists(playersPath)) {
                players = JsonSerializer.Deserialize<Dictionary<int, Player>>(File.ReadAllText(playersPath), playersFormat);
            }
        }

        /// <summary>port 0 picks a free port; the chosen one is kept in Port / Url.</summary>
        public void Start(int port = 0) {
            if(port == 0) {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(Url);
            listener.Start();
            HttpListener current = listener;
            thread = new Thread(() => Serve(current)) { IsBackground = true, Name = "BackendServer" };
            thread.Start();
        }

        public void Stop() {
            if(listener == null) return;
            listener.Close();
            thread.Join();
            listener = null;
        }

        public void SetVersion(int version) {
            lock(gate) settings["version"] = version;
        }

        public void SetMaintenance(bool maintenance) {
            lock(gate) settings["maintenance"] = maintenance;
        }

        /// <summary>Rewards handed to the player on its next rewards request.</summary>
        public void GrantReward(int playerId, int coins, int meats) {
            lock(gate) {
                players[playerId].pendingCoins += coins;
                players[playerId].pendingMeats += meats;
            }
        }

        /// <summary>A name given on the backend's side; the player gets it when it re-identifies.</summary>
        public void SetPlayerName(int playerId, string name, int nameType) {
            lock(gate) {
                players[playerId].name = name;
                players[playerId].nameType = nameType;
            }
        }

        public Player GetPlayer(int playerId) {
            lock(gate) return players.TryGetValue(playerId, out Player player) ? player : null;
        }

        public int PlayerCount {
            get { lock(gate) return players.Count; }
        }

        private void Serve(HttpListener current) {
            while(true) {
                HttpListenerContext context;
                try {
                    context = current.GetContext();
                } catch(Exception) {
                    return; // listener closed
                }
                int status = 200;
                string body;
                lock(gate) {
                    body = Answer(context.Request, ref status);
                    if(playersPath != null) {
                        File.WriteAllText(playersPath, JsonSerializer.Serialize(players, playersFormat));
                    }
                }
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                try {
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                } catch(Exception) {
                    // the client went away or Stop closed the listener meanwhile
                }
            }
        }

        private string Answer(HttpListenerRequest request, ref int status) {
            string path = request.Url.AbsolutePath.Trim('/');
            if(request.HttpMethod == "GET" && path == "settings") {
                return settings.ToJsonString();
            }
            if(request.HttpMethod != "POST") {
                status = 404;
                return "{}";
            }
            NameValueCollection form;
            using(StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8)) {
                form = System.Web.HttpUtility.ParseQueryString(reader.ReadToEnd());
            }
            int.TryParse(form["id"], out int id);
            Player player;
            if(path == "player" && id == 0) {
                player = new Player { id = players.Count + 1, secret = Guid.NewGuid().ToString("N") };
                player.name = "Player" + player.id;
                players[player.id] = player;
            } else if(!players.TryGetValue(id, out player) || player.secret != form["secret"]) {
                status = 403;
                return "{}";
            }
            switch(path) {
                case "player":
                    return new JsonObject { ["id"] = player.id, ["secret"] = player.secret, ["name"] = player.name, ["nameType"] = player.nameType }.ToJsonString();
                case "rewards":
                    JsonObject rewards = new JsonObject { ["coins"] = player.pendingCoins, ["meats"] = player.pendingMeats };
                    player.pendingCoins = 0;
                    player.pendingMeats = 0;
                    return rewards.ToJsonString();
                case "leaderboard":
                    int.TryParse(form["rank"], out player.rank);
                    player.ranked = true;
                    List<Player> ranked = players.Values.Where(p => p.ranked).OrderByDescending(p => p.rank).ThenBy(p => p.id).ToList();
                    return new JsonObject { ["position"] = ranked.IndexOf(player) + 1, ["count"] = ranked.Count }.ToJsonString();
            }
            status = 404;
            return "{}";
        }
    }
}
