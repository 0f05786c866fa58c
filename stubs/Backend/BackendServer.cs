// Stand-in for UPF's PHP database middleware (not available here): an in-memory
// HTTP server on 127.0.0.1 answering the same /upf/*.php pages the client calls.
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Web;

namespace Backend
{
    public class BackendServer : IDisposable
    {
        class Account
        {
            public string Password;
            public int Coins, Gems, Metal, Trophies, Xp, MostTime, Double, Triple, Quad, Penta;
            public string Buildings = "[]", ExpPass = "", Inventory = "[]", Skins = "";
        }

        class Trade
        {
            public int Id, Coins, Gems, Metals, Oxygen;
            public string Seller, Item;
        }

        // page -> (field DBmanager posts, setter returning false if an int is needed but not given)
        static readonly Dictionary<string, (string Field, Func<Account, string, bool> Set)> Setters = new()
        {
            ["set_xp.php"] = Int("xp", (a, v) => a.Xp = v),
            ["set_coins.php"] = Int("coins", (a, v) => a.Coins = v),
            ["set_gems.php"] = Int("gems", (a, v) => a.Gems = v),
            ["set_metal.php"] = Int("metal", (a, v) => a.Metal = v),
            ["set_trophies.php"] = Int("trophies", (a, v) => a.Trophies = v),
            ["set_mostTime.php"] = Int("mostTime", (a, v) => a.MostTime = v),
            ["set_double_kills.php"] = Int("value", (a, v) => a.Double = v),
            ["set_triple_kills.php"] = Int("value", (a, v) => a.Triple = v),
            ["set_quad_kills.php"] = Int("value", (a, v) => a.Quad = v),
            ["set_penta_kills.php"] = Int("value", (a, v) => a.Penta = v),
            ["set_skins_purchased.php"] = Text("skins", (a, v) => a.Skins = v),
            ["set_expPassCollected.php"] = Text("expPass", (a, v) => a.ExpPass = v),
            ["set_buildings.php"] = Text("buildings", (a, v) => a.Buildings = v),
            ["set_inventory.php"] = Text("inventory", (a, v) => a.Inventory = v),
        };

        static (string, Func<Account, string, bool>) Int(string field, Action<Account, int> set) =>
            (field, (a, v) => { bool ok = int.TryParse(v, out int n); if (ok) set(a, n); return ok; });

        static (string, Func<Account, string, bool>) Text(string field, Action<Account, string> set) =>
            (field, (a, v) => { set(a, v); return true; });

        readonly object stateLock = new object();
        readonly Dictionary<string, Account> accounts = new(StringComparer.Ordinal);
        readonly List<Trade> trades = new();
        readonly Dictionary<string, Dictionary<string, DateTime>> queues = new();
        readonly HashSet<string> matchedPending = new(StringComparer.Ordinal);
        readonly HttpListener listener = new HttpListener();
        int nextTradeId = 1;
        string status;

        public int Port { get; }
        public int RankedPort { get; set; }
        public string Status
        {
            get { lock (stateLock) return status; }
            set { lock (stateLock) status = value; }
        }

        public BackendServer(int port, int rankedPort = 7777, string status = "200")
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            RankedPort = rankedPort;
            this.status = status;
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/upf/");
        }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "BackendServer" }.Start();
        }

        public void Dispose()
        {
            try { listener.Close(); } catch (ObjectDisposedException) { }
        }

        void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // listener stopped
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        void Serve(HttpListenerContext context)
        {
            int code = 200;
            string text;
            try
            {
                var fields = new NameValueCollection(HttpUtility.ParseQueryString(context.Request.Url.Query));
                if (context.Request.HasEntityBody)
                {
                    using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                    fields.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
                string path = context.Request.Url.AbsolutePath;
                string page = path.Substring(path.LastIndexOf('/') + 1);
                lock (stateLock)
                    text = Handle(page, fields);
                if (text == null)
                {
                    code = 404;
                    text = "unknown page '" + page + "'";
                }
            }
            catch (Exception e)
            {
                code = 500;
                text = e.Message;
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                context.Response.StatusCode = code;
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { } // client went away
        }

        // Returns the answer text, or null for an unknown page. Called under stateLock.
        string Handle(string page, NameValueCollection fields)
        {
            // The last value wins when a field is in both query string and body.
            string Field(string key) => fields.GetValues(key)?.Last();
            string name = Field("name");
            accounts.TryGetValue(name ?? "", out Account user);

            if (Setters.TryGetValue(page, out var setter))
            {
                string value = Field(setter.Field);
                if (user == null) return "unknown user";
                if (value == null) return $"missing field '{setter.Field}'";
                return setter.Set(user, value) ? "0" : $"'{setter.Field}' must be an integer";
            }

            switch (page)
            {
                case "register.php":
                    string password = Field("password");
                    if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) return "name and password are required";
                    if (user != null) return "name already taken";
                    accounts[name] = new Account { Password = password };
                    return "0";

                case "login.php":
                    if (user == null) return "unknown user";
                    if (user.Password != Field("password")) return "wrong password";
                    return string.Join("\t", "0", user.Coins, user.Gems, user.Metal, user.Trophies, user.Buildings, user.Xp,
                        user.ExpPass, user.Inventory, user.Skins, user.MostTime, user.Double, user.Triple, user.Quad, user.Penta);

                case "get_time.php":
                    return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();

                case "get_server_status.php":
                    return status;

                case "add_trade.php":
                    if (user == null) return "unknown user";
                    var amounts = new int[4];
                    string[] keys = { "coins", "gems", "metals", "oxygen" };
                    for (int i = 0; i < keys.Length; i++)
                    {
                        string raw = Field(keys[i]);
                        if (raw != null && (!int.TryParse(raw, out amounts[i]) || amounts[i] < 0))
                            return $"'{keys[i]}' must be a non-negative integer";
                    }
                    trades.Add(new Trade
                    {
                        Id = nextTradeId++, Seller = name, Item = Field("item") ?? "",
                        Coins = amounts[0], Gems = amounts[1], Metals = amounts[2], Oxygen = amounts[3],
                    });
                    return "0";

                case "get_trades.php":
                    if (trades.Count == 0) return "0 results";
                    return string.Concat(trades.Select(t => "<td>" + JsonSerializer.Serialize(new
                    {
                        id = t.Id, seller = t.Seller, item = t.Item,
                        coins = t.Coins, gems = t.Gems, metals = t.Metals, oxygen = t.Oxygen,
                    })));

                case "accept_trade.php":
                    if (!int.TryParse(Field("id"), out int id)) return "trade id must be an integer";
                    Trade trade = trades.Find(t => t.Id == id);
                    if (trade == null) return "trade not found";
                    if (user == null) return "unknown user";
                    if (name == trade.Seller) return "cannot accept your own trade";
                    if (user.Coins < trade.Coins) return "not enough coins";
                    if (user.Gems < trade.Gems) return "not enough gems";
                    if (user.Metal < trade.Metals) return "not enough metal";
                    if (user.Trophies < trade.Oxygen) return "not enough oxygen (trophies)";
                    Pay(user, trade, -1);
                    if (accounts.TryGetValue(trade.Seller, out Account seller))
                        Pay(seller, trade, 1);
                    trades.Remove(trade);
                    return "0";

                case "get_leaderboard.php":
                    var ranked = accounts.OrderByDescending(a => a.Value.Trophies).ThenBy(a => a.Key, StringComparer.Ordinal);
                    return string.Concat(ranked.Select((a, i) => "<td>" + JsonSerializer.Serialize(new
                    {
                        username = a.Key, trophies = a.Value.Trophies, position = i + 1,
                    })));

                case "matchmake.php":
                    return Matchmake(name, Field("region"));
            }
            return null;
        }

        static void Pay(Account a, Trade t, int sign)
        {
            a.Coins += sign * t.Coins;
            a.Gems += sign * t.Gems;
            a.Metal += sign * t.Metals;
            a.Trophies += sign * t.Oxygen; // the client pays "oxygen" in trophies
        }

        string Matchmake(string name, string region)
        {
            if (string.IsNullOrEmpty(name) || region == null) return "name and region are required";
            if (matchedPending.Remove(name)) return RankedPort.ToString();

            if (!queues.TryGetValue(region, out var queue))
                queues[region] = queue = new Dictionary<string, DateTime>();
            DateTime now = DateTime.UtcNow;
            foreach (string stale in queue.Where(q => now - q.Value > TimeSpan.FromSeconds(10)).Select(q => q.Key).ToList())
                queue.Remove(stale);

            string other = queue.Keys.FirstOrDefault(n => n != name);
            if (other == null)
            {
                queue[name] = now;
                return "0";
            }
            queue.Remove(other);
            queue.Remove(name);
            matchedPending.Add(other);
            return RankedPort.ToString();
        }
    }
}
