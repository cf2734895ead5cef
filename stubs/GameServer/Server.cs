// Stands in for the game's server, which can't be had (see README): HTTP on 127.0.0.1, the player in data/*.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
	/// <summary>One request as the routes see it: the route after the host, the query and form fields, the verb, the Authorization bearer.</summary>
	public sealed class Req
	{
		public string Route, Rest, Method, Bearer;
		public Dictionary<string, string> Fields = new Dictionary<string, string>();

		/// <summary>The first of the given fields that was sent.</summary>
		public string this[params string[] keys] => keys.Select(k => Fields.TryGetValue(k, out var v) ? v : null).FirstOrDefault(v => v != null);
		public int Int(params string[] keys) => int.TryParse(this[keys], out var v) ? v : 0;
		public int[] Ints(string key) => Fields.Where(p => p.Key == key || p.Key.StartsWith(key + "[")).SelectMany(p => p.Value.Split(','))
			.Select(v => int.TryParse(v, out var i) ? i : 0).ToArray();
	}

	/// <summary>The HTTP side, on the framework's own web server (Kestrel): reads each request, finds its route in the table,
	/// writes the reply.</summary>
	public sealed partial class Server
	{
		readonly WebApplication _app;
		readonly Dictionary<string, JsonNode> _data = new Dictionary<string, JsonNode>();
		readonly object _lock = new object();
		public int Port { get; }
		public TextWriter Log = Console.Out;

		public Server(int port, string dataDir = null)
		{
			Port = port;
			dataDir ??= Path.Combine(AppContext.BaseDirectory, "data");
			foreach (var file in Directory.GetFiles(dataDir, "*.json")) {
				_data[Path.GetFileNameWithoutExtension(file)] = JsonNode.Parse(File.ReadAllText(file));
			}
			// The bundles and images are this server's own (config.json names the port that ./start uses).
			Doc("config")["asset_server"] = $"http://127.0.0.1:{port}/";
			LoadUsers();
			BuildRoutes();
			var web = WebApplication.CreateSlimBuilder();
			web.Logging.ClearProviders();
			web.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, port));
			web.Services.Configure<HostOptions>(h => h.ShutdownTimeout = TimeSpan.Zero);   // a subscribe waiting for messages is dropped
			_app = web.Build();
			_app.Run(Answer);
		}

		public void Start() => _app.StartAsync().GetAwaiter().GetResult();

		public void Stop() => _app.StopAsync().GetAwaiter().GetResult();

		public void WaitForShutdown() => _app.WaitForShutdown();

		async Task Answer(HttpContext ctx)
		{
			string auth = ctx.Request.Headers.Authorization;
			var req = new Req { Method = ctx.Request.Method, Route = ctx.Request.Path.Value.TrimStart('/'),
				Bearer = auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : null };
			AddFields(req, ctx.Request.QueryString.Value.TrimStart('?'));
			using var reader = new StreamReader(ctx.Request.Body, Encoding.UTF8);
			AddFields(req, await reader.ReadToEndAsync());
			object reply;
			try {
				lock (_lock) { reply = Dispatch(req); }
			} catch (Exception e) {
				Log.WriteLine($"error {req.Route}: {e.Message}");
				reply = new JsonObject { ["error"] = Copy((e as Refused)?.Errors) ?? e.Message, ["message"] = e.Message.Replace('_', ' '), ["ecode"] = (e as Refused)?.Ecode ?? 500 };
				ctx.Response.StatusCode = e is Refused ? 400 : 500;
			}
			var bytes = reply as byte[] ?? Encoding.UTF8.GetBytes(((JsonNode)reply).ToJsonString(Plain));
			ctx.Response.ContentType = reply is byte[] ? "application/octet-stream" : "application/json";
			ctx.Response.ContentLength = bytes.Length;
			await ctx.Response.Body.WriteAsync(bytes);
		}

		// Text as written (no \u escapes for quotes and the like).
		static readonly JsonSerializerOptions Plain = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		static void AddFields(Req req, string text)
		{
			if (string.IsNullOrEmpty(text) || !text.Contains('=')) return;
			var form = HttpUtility.ParseQueryString(text);
			foreach (string key in form.AllKeys) {
				if (key != null) req.Fields[key] = form[key];
			}
		}

		object Dispatch(Req req)
		{
			// The longest entry of the table that is the route, or ends in '/' and starts it.
			var key = _routes.Keys.Where(k => k == req.Route || (k.EndsWith("/") && req.Route.StartsWith(k)))
				.OrderByDescending(k => k.Length).FirstOrDefault();
			if (key == null && (req.Route.EndsWith(".png") || req.Route.EndsWith(".jpg"))) key = "images/";
			if (key == null) {
				Log.WriteLine($"unknown route: {req.Method} {req.Route}");
				return new JsonArray();
			}
			req.Rest = req.Route.Substring(key.Length);
			Log.WriteLine($"{req.Method} {req.Route}");
			_user = UserOf(req);
			Tick();
			_progressed.Clear();
			var reply = _routes[key](req);
			if (_progressed.Count > 0 && reply is JsonArray changes) changes.Add(CharFields("daily_activities", new JsonArray(_progressed.Select(Copy).ToArray())));
			return reply;
		}

		// ---- the accounts: a platform user and the player behind each token ----

		/// <summary>One account: its platform user (data/platform.json's "user" for the stock one), its player, and the
		/// moments its timers run to (the data holds seconds from now; Tick writes them back as of each request).</summary>
		sealed class User
		{
			public JsonObject Platform, Player;
			public DateTime Day, NextReward, BoostClaimed;
			public readonly List<JsonObject> Claimed = new List<JsonObject>();
			public readonly Dictionary<int, DateTime> ShuttleEnds = new Dictionary<int, DateTime>();
			public readonly Dictionary<string, int> Bought = new Dictionary<string, int>();
			public readonly Dictionary<string, DateTime> Stocked = new Dictionary<string, DateTime>();   // when each refreshable layout was restocked
		}

		readonly List<User> _users = new List<User>();
		readonly Dictionary<string, User> _sessions = new Dictionary<string, User>();
		User _user;
		JsonObject _stockPlayer;
		DateTime _dayEnd;
		int _staff;

		/// <summary>The stock user and player of data/ (the returning player), and the first daily reset.</summary>
		void LoadUsers()
		{
			var now = DateTime.UtcNow;
			_dayEnd = now.AddSeconds(Num(Doc("platform")["timers"]["global_daily_reset"], "secsTillFire"));
			_stockPlayer = (JsonObject)Copy(_data["player"]);
			_users.Add(NewUser((JsonObject)Doc("platform")["user"], (JsonObject)_data["player"]));
			// The staff's accounts (data/platform.json "staff", e.g. an admin): each a copy of the stock player under the
			// account's dbid and name, with the account's entitlements.
			foreach (var staff in ((JsonArray)Doc("platform")["staff"] ?? new JsonArray()).OfType<JsonObject>()) {
				var user = (JsonObject)Copy(staff["user"]);
				var player = (JsonObject)Copy(_stockPlayer);
				player["id"] = Num(user, "id") - 1000;
				player["character"]["id"] = Num(user, "id") - 1000;
				player["dbid"] = Num(user, "id");
				player["character"]["display_name"] = Copy(user["username"]);
				player["entitlements"] = Copy(staff["entitlements"]);
				_users.Add(NewUser(user, player));
				_staff++;
			}
		}

		User NewUser(JsonObject platform, JsonObject player)
		{
			var seconds = Num(player["character"]["daily_rewards_state"], "seconds_until_next_reward");
			return new User { Platform = platform, Player = player, Day = _dayEnd, NextReward = DateTime.UtcNow.AddSeconds(seconds) };
		}

		/// <summary>A new guest (api/user POST): a copy of the stock player under a new id and dbid, who has not
		/// finished the tutorial (the first of its tutorials is current) and still has the default name.</summary>
		User NewGuest()
		{
			int id = 100 + _users.Count - _staff, dbid = 1000 + id;
			var player = (JsonObject)Copy(_stockPlayer);
			player["id"] = id;
			player["dbid"] = dbid;
			player["npe_complete"] = false;
			player["environment"]["current_tutorial"] = Copy(player["environment"]["tutorials"]?[0]);
			player["character"]["id"] = id;
			player["character"]["display_name"] = "Captain " + dbid;
			player["character"]["using_default_name"] = true;
			var platform = new JsonObject { ["id"] = dbid, ["email"] = dbid + "@jalvolio.com", ["username"] = "", ["firstName"] = "", ["lastName"] = "" };
			var user = NewUser(platform, player);
			_users.Add(user);
			return user;
		}

		/// <summary>An access and a refresh token for the user. expires_in is a lifetime in milliseconds (AccessToken): 30 days.</summary>
		JsonObject Session(User user)
		{
			string access = Guid.NewGuid().ToString("N"), refresh = Guid.NewGuid().ToString("N");
			_sessions[access] = user;
			_sessions["refresh:" + refresh] = user;
			return new JsonObject { ["access_token"] = access, ["refresh_token"] = refresh, ["expires_in"] = 2592000000L, ["token_type"] = "bearer" };
		}

		/// <summary>The user whose token the request carries: NetMsg sends it base64'd in Authorization on a POST and as
		/// access_token on a GET, the platform requests plain in Authorization. A token this server did not hand out (none,
		/// or one from before it started) is the stock user's, the returning player of data/.</summary>
		User UserOf(Req r)
		{
			var decoded = r.Bearer == null ? null : FromBase64(r.Bearer);
			foreach (var token in new[] { r["access_token"], r.Bearer, decoded }) {
				if (token != null && _sessions.TryGetValue(token, out var user)) return user;
			}
			return _users[0];
		}

		static string FromBase64(string text)
		{
			try { return Encoding.UTF8.GetString(Convert.FromBase64String(text)); } catch (FormatException) { return null; }
		}

		static long Epoch(DateTime t) => (long)(t - DateTime.UnixEpoch).TotalSeconds;
		static int SecondsUntil(DateTime t, DateTime now) => (int)Math.Max(0, Math.Ceiling((t - now).TotalSeconds));

		/// <summary>Brings the request's player up to now: friends' heartbeats (the epoch second they were last seen, from
		/// their last_seen_seconds), running shuttles' expires_in, the daily rewards' wait, the time since the last energy boost
		/// claimed, the scan's cooldown, the monthly card's window, and a new day once the reset has passed (claimed daily
		/// activities come back, progress starts over, the day's counts and exchanges are 0, a claimed monthly card opens its
		/// next day).</summary>
		void Tick()
		{
			var now = DateTime.UtcNow;
			while (_dayEnd <= now) _dayEnd = _dayEnd.AddDays(1);
			foreach (var list in new[] { "players", "blocked" }) {
				foreach (var friend in ((JsonArray)Player["friends"]?[list] ?? new JsonArray()).OfType<JsonObject>().Where(f => f["last_seen_seconds"] != null)) {
					friend["heartbeat"] = Epoch(now) - Num(friend, "last_seen_seconds");
				}
			}
			foreach (var shuttle in List(Char, "shuttle_adventures").SelectMany(a => (JsonArray)a["shuttles"]).OfType<JsonObject>()) {
				if ((string)shuttle["state"] == "InProcess" && _user.ShuttleEnds.TryGetValue(Id(shuttle), out var end)) shuttle["expires_in"] = SecondsUntil(end, now);
			}
			Char["daily_rewards_state"]["seconds_until_next_reward"] = SecondsUntil(_user.NextReward, now);
			if (_user.BoostClaimed != default) Char["seconds_from_last_boost_claim"] = (int)(now - _user.BoostClaimed).TotalSeconds;
			if (Char["scan_ready_at"] != null) Char["seconds_to_scan_cooldown"] = Math.Max(0, Char["scan_ready_at"].GetValue<long>() - Epoch(now));
			var card = Entitlement("monthly_card_daily_collect");   // its day's window closes at the daily reset
			if (card != null) card["cwinSecsTillClose"] = SecondsUntil(_dayEnd, now);
			if (_user.Day < _dayEnd) {
				var day = card?["history"]?[0];
				if ((string)card?["state"] == "claimed" && Num(day, "ecount") < Num(day, "days")) {
					day["ecount"] = Num(day, "ecount") + 1;
					MoveEntitlement(card, "granted");
				}
				var activities = List(Char, "daily_activities");
				foreach (var claimed in _user.Claimed) activities.Add(claimed);
				_user.Claimed.Clear();
				foreach (var activity in activities) {
					activity["progress"] = 0;
					activity["status"] = "active";
				}
				_user.Day = _dayEnd;
				Char["scan_speedups_today"] = 0;
				Char["pvp_battles_today"] = 0;
				foreach (var exchange in List(Player, "currency_exchanges")) exchange["exchanges_today"] = 0;
			}
			Char["next_daily_activity_reset"] = SecondsUntil(_dayEnd, now);
		}

		// The daily activities that the request's route moved on, sent back with its reply.
		readonly List<JsonObject> _progressed = new List<JsonObject>();

		/// <summary>A route did what the daily activities of a category count (a scan, a shuttle sent...): each of the day's
		/// activities of it moves on, up to its goal, where it is completed (claimable).</summary>
		void Progress(string category)
		{
			foreach (var activity in List(Char, "daily_activities").OfType<JsonObject>().Where(a => (string)a["category"] == category && Num(a, "progress") < Num(a, "goal"))) {
				activity["progress"] = Num(activity, "progress") + 1;
				if (Num(activity, "progress") == Num(activity, "goal")) activity["status"] = "completed";
				if (!_progressed.Contains(activity)) _progressed.Add(activity);
			}
		}

		// ---- the player's data and the reply shapes NetMsg reads ----

		JsonObject Player => _user.Player;
		JsonObject Char => (JsonObject)Player["character"];
		JsonObject Doc(string name) => (JsonObject)_data[name];
		JsonArray List(JsonObject o, string key) => (JsonArray)(o[key] ??= new JsonArray());

		static JsonNode Copy(JsonNode n) => n?.DeepClone();
		static JsonArray Reply(params JsonNode[] items) => new JsonArray(items.Where(i => i != null).ToArray());

		/// <summary>{"action": "update", type: obj}: NetMsg merges obj into the object of that type and id.</summary>
		static JsonObject Update(string type, JsonNode obj) => new JsonObject { ["action"] = "update", [type] = Copy(obj) };

		/// <summary>{"action": "ephemeral", ...}: an ad-hoc dictionary the caller reads with DeserializeInto. The marker wins
		/// over a field of the same name (a quest's own "action"), which NetMsg would take for the verb.</summary>
		static JsonObject Ephemeral(JsonObject fields)
		{
			var o = new JsonObject();
			foreach (var p in fields) o[p.Key] = Copy(p.Value);
			o["action"] = "ephemeral";
			return o;
		}

		/// <summary>Deletes children of a list of the character, e.g. ("items", 5): NetMsg's child-most delete.</summary>
		JsonObject DeleteFromChar(string listKey, params int[] ids) => new JsonObject {
			["action"] = "delete",
			["character"] = new JsonObject { ["id"] = Id(Char), [listKey] = new JsonArray(ids.Select(i => (JsonNode)new JsonObject { ["id"] = i }).ToArray()) },
		};

		/// <summary>Changed fields of the player (currencies and the like).</summary>
		JsonObject PlayerFields(params string[] keys)
		{
			var o = new JsonObject { ["id"] = Id(Player) };
			foreach (var k in keys) o[k] = Copy(Player[k]);
			return Update("player", o);
		}

		/// <summary>Changed fields of the character; a list key sends only the given rows (merged by id).</summary>
		JsonObject CharFields(string key, JsonNode value) => Update("character", new JsonObject { ["id"] = Id(Char), [key] = Copy(value) });

		static int Id(JsonNode o) => o?["id"]?.GetValue<int>() ?? 0;
		static JsonObject Find(JsonArray list, int id) => list.OfType<JsonObject>().FirstOrDefault(o => Id(o) == id);
		static JsonObject FindBy(JsonArray list, string key, string value) => list.OfType<JsonObject>().FirstOrDefault(o => (string)o[key] == value);

		/// <summary>Takes a cost {"currency", "amount"} from the player's currencies; false when it can't be paid.</summary>
		bool Pay(JsonNode cost)
		{
			if (cost == null) return true;
			var key = CurrencyKey((string)cost["currency"]);
			int amount = cost["amount"]?.GetValue<int>() ?? 0, have = Player[key]?.GetValue<int>() ?? 0;
			if (have < amount) return false;
			Player[key] = have - amount;
			return true;
		}

		static string CurrencyKey(string currency) => currency switch {
			"PremiumPurchasable" or "premium_purchasable" => "premium_purchasable",
			"PremiumEarnable" or "premium_earnable" => "premium_earnable",
			_ => "money",
		};

		JsonObject Currencies() => PlayerFields("money", "premium_purchasable", "premium_earnable");

		/// <summary>A refused change: answered 400 with {"error", "message"}, which NetMsg hands to the error callback and ErrorPanel shows.</summary>
		static JsonArray Error(string code) => throw new Refused(code);

		/// <summary>The ecode the callers read: 300 = not enough currency, 206 = can't join the fleet, 210 = already in a fleet.
		/// Errors, when given, goes out as "error": {field: [messages]}, the shape ErrorHandlingUtil lists.</summary>
		sealed class Refused : Exception
		{
			public readonly int Ecode;
			public readonly JsonObject Errors;
			public Refused(string code, JsonObject errors = null) : base(code) { Ecode = code switch { "insufficient_funds" => 300, "no_fleet" => 206, "in_fleet" => 210, _ => 400 }; Errors = errors; }
		}

		/// <summary>A blank 1x1 PNG for every image the client asks for.</summary>
		static readonly byte[] BlankPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
	}
}
