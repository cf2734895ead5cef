// Stands in for the game's server, which can't be had (see README): the chat service's channels, which the client's PubNub
// stand-in reaches on this port (publish, subscribe as a long poll, history, presence), and what the routes publish on them:
// the player's chats, and notices on the player's channel (the tutorial's commands when it is restored or advanced).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public sealed partial class Server
	{
		/// <summary>A channel: what was published on it (timetoken, message), and the uuids subscribed to it.</summary>
		sealed class Channel
		{
			public readonly List<(long tt, JsonNode message)> Log = new List<(long, JsonNode)>();
			public readonly HashSet<string> Present = new HashSet<string>();
		}

		const string Pres = "-pnpres";
		const int Kept = 100;
		static readonly TimeSpan PollWait = TimeSpan.FromSeconds(20), PresenceTimeout = TimeSpan.FromSeconds(60);
		readonly Dictionary<string, Channel> _channels = new Dictionary<string, Channel>();
		// Each uuid's latest subscribe: when, which channels, and a count that tells an older poll of the same uuid to end.
		readonly Dictionary<string, (DateTime seen, string set, int poll)> _subscribers = new Dictionary<string, (DateTime, string, int)>();
		long _lastTimetoken;
		int _notices;

		static string PlayerChannel(JsonNode player) => "player-" + Num(player, "dbid");

		void BuildChannelRoutes()
		{
			// The service (the routes run under _lock, which a waiting subscribe gives up while it waits).
			Route(Subscribe, "subscribe/");
			Route(r => {
				var p = r.Rest.Split('/', 6);
				if (p.Length < 6) throw new Refused("bad_publish");
				var tt = Publish(Uri.UnescapeDataString(p[3]), JsonNode.Parse(Uri.UnescapeDataString(p[5])));
				return new JsonArray(1, "Sent", tt.ToString());
			}, "publish/");
			Route(r => {
				// sub-key/{sub}/channel/{channel}: [[{"message", "timetoken"}...], first, last], the last `count` oldest first.
				var log = Chan(Uri.UnescapeDataString(r.Rest.Split('/')[3])).Log;
				int count = r.Int("count") > 0 ? r.Int("count") : Kept;
				var last = log.Skip(Math.Max(0, log.Count - count)).ToList();
				var tokens = r["include_token"] == "true";
				var items = last.Select(m => tokens ? new JsonObject { ["message"] = Copy(m.message), ["timetoken"] = m.tt } : Copy(m.message));
				return new JsonArray(new JsonArray(items.ToArray()), last.Count > 0 ? last[0].tt : 0, last.Count > 0 ? last[^1].tt : 0);
			}, "v2/history/");
			Route(Presence, "v2/presence/");

			// The chats the player sends (TalreRia.Notification.PublishChat).
			Route(r => Chat(OwnChat(r["channel"], null), r["chatType"], r["message"], r.Int("severity")), "notification/publish_chat");
			Route(r => Chat(OwnChat(r["channel"], "DBENGINE.GAME"), "DBENGINE.GAME", r["message"], r.Int("severity")), "notification/publish_game_chat");
			Route(r => {
				var to = r.Int("destinationDbid");
				var msg = ChatMessage("DBENGINE.PRIVATE", r["message"], r.Int("severity"), to);
				int me = Num(Player, "dbid");
				foreach (var ch in new[] { "player-" + to, "player-" + me, $"playerHist.{Math.Max(me, to)}.{Math.Min(me, to)}" }.Distinct()) Publish(ch, Escaped(msg));
				return Reply();
			}, "notification/publish_private_chat");

			// Routes that a tutorial step waits for: once answered, the tutorial goes on to its next step.
			foreach (var route in Doc("tutorials").SelectMany(t => t.Value.AsArray()).Select(s => (string)s["until"]).Where(r => r != null).Distinct().ToList()) {
				var answer = _routes[route];
				_routes[route] = r => {
					var reply = answer(r);
					AdvanceTutorial(route);
					return reply;
				};
			}
		}

		// ---- the service ----

		Channel Chan(string name) => _channels.TryGetValue(name, out var c) ? c : _channels[name] = new Channel();

		static IEnumerable<string> Names(string list) => list.Split(',', StringSplitOptions.RemoveEmptyEntries);

		long NextTimetoken()
		{
			// Ten-millionths of a second since 1970, as the service counts, and always rising.
			long now = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks;
			return _lastTimetoken = Math.Max(now, _lastTimetoken + 1);
		}

		/// <summary>Keeps the message on the channel and wakes the subscribes that wait. Runs under _lock.</summary>
		long Publish(string channel, JsonNode message)
		{
			var tt = NextTimetoken();
			var log = Chan(channel).Log;
			log.Add((tt, message));
			if (log.Count > Kept) log.RemoveAt(0);
			Monitor.PulseAll(_lock);
			return tt;
		}

		/// <summary>subscribe/{sub}/{channels}/0/{timetoken}?uuid=: [[messages...], "timetoken", "channel of each message, comma-separated"].
		/// Timetoken 0 answers at once with the latest timetoken; later ones wait (up to PollWait) for a message newer than it,
		/// unless the uuid's channels changed, so that the client learns at once that it is subscribed.</summary>
		JsonNode Subscribe(Req r)
		{
			var p = r.Rest.Split('/');
			var set = Uri.UnescapeDataString(p.Length > 1 ? p[1] : "");
			long tt = p.Length > 3 && long.TryParse(p[3], out var t) ? t : 0;
			var uuid = r["uuid"] ?? "";
			Sweep();
			_subscribers.TryGetValue(uuid, out var before);
			int poll = before.poll + 1;
			_subscribers[uuid] = (DateTime.UtcNow, set, poll);
			foreach (var name in Names(set).Where(n => !n.EndsWith(Pres)))
				if (Chan(name).Present.Add(uuid)) Announce(name, "join", uuid);
			if (tt == 0) return new JsonArray(new JsonArray(), _lastTimetoken.ToString(), "");
			var until = DateTime.UtcNow + PollWait;
			while (true) {
				var found = Names(set).SelectMany(n => Chan(n).Log.Where(m => m.tt > tt).Select(m => (n, m.tt, m.message))).OrderBy(m => m.tt).Take(Kept).ToList();
				var left = until - DateTime.UtcNow;
				if (found.Count > 0 || set != before.set || left <= TimeSpan.Zero || _subscribers[uuid].poll != poll) {
					if (_subscribers[uuid].poll == poll) _subscribers[uuid] = (DateTime.UtcNow, set, poll);
					return new JsonArray(new JsonArray(found.Select(m => Copy(m.message)).ToArray()),
						(found.Count > 0 ? found[^1].tt : tt).ToString(), string.Join(",", found.Select(m => m.n)));
				}
				Monitor.Wait(_lock, left);
			}
		}

		/// <summary>v2/presence/sub-key/{sub}/channel/{channels}/leave?uuid=, .../channel/{channel} (here now), .../uuid/{uuid} (where now).</summary>
		JsonNode Presence(Req r)
		{
			var p = r.Rest.Split('/');
			if (p.Length < 4) throw new Refused("bad_presence");
			var name = Uri.UnescapeDataString(p[3]);
			Sweep();
			if (p[2] == "uuid") {
				// A uuid also matches the client uuids "<uuid>.<device>".
				var channels = _channels.Where(c => c.Value.Present.Any(u => u == name || u.StartsWith(name + "."))).Select(c => (JsonNode)c.Key);
				return new JsonObject { ["status"] = 200, ["payload"] = new JsonObject { ["channels"] = new JsonArray(channels.ToArray()) } };
			}
			if (p.Length > 4 && p[4] == "leave") {
				foreach (var ch in Names(name))
					if (Chan(ch).Present.Remove(r["uuid"] ?? "")) Announce(ch, "leave", r["uuid"]);
				return new JsonObject { ["status"] = 200, ["action"] = "leave" };
			}
			var present = Chan(name).Present;
			var here = new JsonObject { ["status"] = 200, ["occupancy"] = present.Count };
			if (r["disable_uuids"] != "1") here["uuids"] = new JsonArray(present.Select(u => (JsonNode)new JsonObject { ["uuid"] = u }).ToArray());
			return here;
		}

		/// <summary>Tells the channel's presence watchers that a uuid came, went or timed out.</summary>
		void Announce(string channel, string action, string uuid) => Publish(channel + Pres, new JsonObject {
			["action"] = action, ["uuid"] = uuid, ["occupancy"] = Chan(channel).Present.Count, ["timestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
		});

		/// <summary>A uuid that hasn't subscribed for PresenceTimeout leaves its channels (a "timeout").</summary>
		void Sweep()
		{
			foreach (var (uuid, s) in _subscribers.Where(s => DateTime.UtcNow - s.Value.seen > PresenceTimeout).ToList()) {
				_subscribers.Remove(uuid);
				foreach (var c in _channels.Where(c => c.Value.Present.Remove(uuid)).Select(c => c.Key).ToList()) Announce(c, "timeout", uuid);
			}
		}

		// ---- what the routes publish ----

		/// <summary>A channel of the player's chats (of the given type, if one is given).</summary>
		string OwnChat(string channel, string chatType)
		{
			var chats = (JsonArray)Player["chats"]?["chatInfoList"] ?? new JsonArray();
			if (!chats.Any(c => (string)c["channel"] == channel && (chatType == null || (string)c["chatType"] == chatType))) throw new Refused("no_chat");
			return channel;
		}

		/// <summary>A chat as ChatMsg and ChatPanel read it: the sender, the text, and (messageParams[0]) the sender as ChatPanel.ChatMember.</summary>
		JsonObject ChatMessage(string chatType, string text, int severity, int destinationDbid = 0)
		{
			var member = new JsonObject { ["id"] = Id(Player), ["display_name"] = Copy(Char["display_name"]), ["crew_avatar"] = Copy(Char["crew_avatar"]) };
			return new JsonObject {
				["chatType"] = chatType, ["sourceDbid"] = Num(Player, "dbid"), ["sourceName"] = Copy(Char["display_name"]), ["destinationDbid"] = destinationDbid,
				["message"] = text ?? "", ["severity"] = severity, ["timeSent"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				["messageParams"] = new JsonArray(member.ToJsonString(Plain)),
			};
		}

		JsonArray Chat(string channel, string chatType, string text, int severity)
		{
			Publish(channel, Escaped(ChatMessage(chatType, text, severity)));
			return Reply();
		}

		/// <summary>The game reads each message as a string of URL-escaped JSON (WWW.UnEscapeURL, then MiniJSON).</summary>
		static JsonNode Escaped(JsonObject message) => JsonValue.Create(Uri.EscapeDataString(message.ToJsonString(Plain)));

		/// <summary>A notice on the player's channel, as NotificationMsg reads it; the client handles it when pid is its realm's.
		/// messageFull tells one notice from another (TutorialManager drops a repeat of the last one it took).</summary>
		void Notice(JsonNode player, string context, string key, IEnumerable<string> parameters)
		{
			Publish(PlayerChannel(player), Escaped(new JsonObject {
				["pid"] = Copy(Doc("config")["platform"]["realm"]["pid"]), ["context"] = context, ["locale"] = Copy(player["locale"]),
				["messageKey"] = key, ["messageParams"] = new JsonArray(parameters.Select(p => (JsonNode)p).ToArray()),
				["messageFull"] = $"{context}:{key}:{++_notices}",
			}));
		}

		// ---- the tutorial ----

		/// <summary>tutorial/{cid}/{pid}/{dbid}/restore or /skip (RestoreTutorial, SkipTutorial: no token, the player by dbid).</summary>
		JsonObject Tutorial(Req r)
		{
			var p = r.Rest.Split('/');
			var player = _users.Select(u => u.Player).FirstOrDefault(u => p.Length == 4 && Num(u, "dbid").ToString() == p[2]) ?? throw new Refused("no_player");
			var env = (JsonObject)player["environment"];
			if (p[3] == "restore") {
				PublishTutorialStep(player);
			} else if (p[3] == "skip") {
				var current = (string)env["current_tutorial"];
				int step = Num(env, "tutorial_step");
				player["npe_complete"] = true;
				env["current_tutorial"] = null;
				env.Remove("tutorial_step");
				// The client has dropped its queue; the tutorial's end tells it the player is past it.
				Notice(player, "TUTORIAL.CMDS", current == null ? null : current + ":" + step, new[] { new JsonObject { ["cmd"] = "npe_complete" }.ToJsonString(Plain) });
			}
			return new JsonObject { ["ok"] = true };
		}

		/// <summary>The commands of the current step of the player's tutorial (data/tutorials.json: tutorial -> steps -> commands),
		/// as a TUTORIAL.CMDS notice keyed "tutorial:step". A modal with no speaker gets the captain's avatar; {captain} in a
		/// text is the captain's name.</summary>
		void PublishTutorialStep(JsonObject player)
		{
			var env = player["environment"];
			var name = (string)env["current_tutorial"];
			var steps = name == null ? null : Doc("tutorials")[name] as JsonArray;
			int step = Num(env, "tutorial_step");
			if (steps == null || step >= steps.Count) return;
			var character = player["character"];
			var avatar = character["crew_avatar"] ?? ((JsonArray)Doc("social")["crew_avatars"]).FirstOrDefault(a => (bool?)a["default_avatar"] == true);
			var commands = steps[step]["commands"].AsArray().Select(c => {
				var cmd = (JsonObject)c.DeepClone();
				foreach (var key in new[] { "text", "instruction" })
					if (cmd[key] != null) cmd[key] = ((string)cmd[key]).Replace("{captain}", (string)character["display_name"]);
				if ((string)cmd["cmd"] == "modal" && cmd["character_name"] == null && avatar != null) {
					cmd["character_name"] = Copy(avatar["name"]);
					cmd["character_image"] = Copy(avatar["portrait"]);
				}
				return cmd.ToJsonString(Plain);
			});
			Notice(player, "TUTORIAL.CMDS", name + ":" + step, commands);
		}

		/// <summary>The route that the player's current step waits for was answered: the next step, or the tutorial's end.</summary>
		void AdvanceTutorial(string route)
		{
			var env = (JsonObject)Player["environment"];
			var steps = env["current_tutorial"] == null ? null : Doc("tutorials")[(string)env["current_tutorial"]] as JsonArray;
			int step = Num(env, "tutorial_step");
			if (steps == null || step >= steps.Count || (string)steps[step]["until"] != route) return;
			if (step + 1 < steps.Count) {
				env["tutorial_step"] = step + 1;
				PublishTutorialStep(Player);
			} else {
				env["current_tutorial"] = null;
				env.Remove("tutorial_step");
				Player["npe_complete"] = true;
			}
		}
	}
}
