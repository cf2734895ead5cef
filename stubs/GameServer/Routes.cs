// Stands in for the game's server, which can't be had (see README): the route table, one plain answer each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class Server
	{
		readonly Dictionary<string, Func<Req, object>> _routes = new Dictionary<string, Func<Req, object>>();
		int _nextId = 9000;
		int _tokens;

		void Route(Func<Req, object> answer, params string[] routes)
		{
			foreach (var r in routes) _routes[r] = answer;
		}

		void BuildRoutes()
		{
			// Sign-in (OAuth2Client, PlatformUser, UpdateAccountPanel): a guest, a token, the user.
			Route(r => r.Method == "GET" ? Doc("platform")["user"].DeepClone() : Token(), "api/user");
			Route(r => Token(), "oauth2/token");
			Route(r => {
				foreach (var key in new[] { "username", "email" }) {
					if (r[key] != null) Doc("platform")["user"][key] = r[key];
				}
				return Doc("platform")["user"].DeepClone();
			}, "api/user/update");

			// Config and the player (LoginMessages, AutoSignInPanel).
			Route(r => Reply(Update("config", Doc("config")), Update("item_archetype_cache", Doc("archetypes"))), "login/config");
			Route(r => Reply(Update("player", Player), Update("item_archetype_cache", Doc("archetypes"))), "login/player");
			Route(r => Reply(Update("config", new JsonObject { ["id"] = Id(Doc("config")), ["platform"] = Copy(Doc("config")["platform"]) })), "config/platform");

			// Analytics, presence, tutorial skip, purchases, status, bundles and images.
			Route(r => new JsonObject { ["ok"] = true }, "report/custom/", "presence/heartbeat/", "thorium/payment/");
			Route(r => new JsonObject { ["nonce"] = "n" + (++_tokens), ["txid"] = _tokens }, "thorium/iapnonce");
			Route(r => {
				if (r.Rest.EndsWith("/skip")) { Player["npe_complete"] = true; Player["environment"]["current_tutorial"] = null; }
				return new JsonObject { ["ok"] = true };
			}, "tutorial/");
			Route(r => Doc("platform")["status"].DeepClone(), "status/stt.txt");
			Route(r => Array.Empty<byte>(), "bundles/");
			Route(r => BlankPng, "images/");
			Route(r => Reply(PlayerFields("locationInfo")), "location/players/");
			Route(r => Reply(PlayerFields("entitlements")), "entitlement/refresh");
			// Notification and chat (TalreRia.Notification) read these replies as plain dictionaries.
			Route(r => new JsonObject { ["subscribeKey"] = "sub-local", ["playerChannel"] = "player-" + Num(Player, "dbid"), ["gameNotificationChannel"] = "game-notifications", ["authenticationKey"] = "auth-local" },
				"notification/subscriber_details");
			Route(r => new JsonObject { ["renewals"] = new JsonArray(), ["dailies"] = new JsonArray() }, "notification/monthly_card_info");
			Route(r => new JsonObject { ["onlineFriendsList"] = new JsonArray(((JsonArray)Player["friends"]["players"]).Where(f => Num(f, "heartbeat") > 0).Select(f => (JsonNode)Num(f, "id")).ToArray()) },
				"friend/online_friends");
			Route(r => Reply(PlayerFields("chats")), "notification/refresh_chat");
			Route(r => Reply(Ephemeral(new JsonObject { ["ad_config"] = new JsonObject { ["ios"] = new JsonObject(), ["android"] = new JsonObject() } })), "ad/");
			Route(r => {
				var archetype = Find((JsonArray)Doc("archetypes")["archetypes"], r.Int("archetype_id", "archetype")) ?? throw new Refused("no_archetype");
				AddItem(RewardOf(archetype), Math.Max(1, r.Int("quantity")));
				return Reply(CharFields("items", Char["items"]));
			}, "admin/give_item");
			Route(r => Reply(), "device_manager/add_device", "notification/", "admin/", "crew/remove_all_npe", "commerce/claim_monthly_card");

			// Character and crew.
			Route(r => {
				Char["display_name"] = r["n"];
				Char["using_default_name"] = false;
				return Reply(Update("character", new JsonObject { ["id"] = Id(Char), ["display_name"] = r["n"], ["using_default_name"] = false }));
			}, "character/update_name");
			Route(r => Reply(Ephemeral(new JsonObject { ["crew_avatars"] = Copy(Doc("social")["crew_avatars"]) })), "character/get_avatar_crew_archetypes");
			Route(r => {
				var avatar = FindBy((JsonArray)Doc("social")["crew_avatars"], "symbol", r["s"]);
				Char["crew_avatar"] = Copy(avatar);
				return Reply(CharFields("crew_avatar", avatar));
			}, "character/update_crew_avatar");
			Route(r => Reply(CharFields("daily_activities", Char["daily_activities"])), "character/update_all_daily_refresh", "daily_activity/refresh");
			Route(r => { Player["npe_complete"] = true; return Reply(PlayerFields("npe_complete")); }, "character/skip_npe_content");
			Route(r => SellCrew(r.Int("id")), "crew/sell");
			Route(r => {
				var crew = CrewById(r.Int("id"));
				crew["rarity"] = Math.Min(Num(crew, "rarity") + 1, Num(crew, "max_rarity"));
				List(Char, "crew").Remove(CrewById(r.Int("other_crew_id")));
				return Reply(CharFields("crew", new JsonArray(Copy(crew))), DeleteFromChar("crew", r.Int("other_crew_id")));
			}, "crew/fuse");
			Route(r => {
				var crew = CrewById(r.Int("id"));
				crew["equipment_rank"] = Num(crew, "equipment_rank") + 1;
				foreach (var slot in (JsonArray)crew["equipment_slots"]) slot["archetype"] = 0;
				return Reply(Update("crew", crew));
			}, "crew/rank_up");
			Route(r => {
				var crew = CrewById(r.Int("crew_id"));
				crew["xp"] = Num(crew, "xp") + 100;
				return Reply(Update("crew", crew), UseItem(r.Int("training_id"), 1));
			}, "crew/use_experience_training");
			Route(r => {
				var crew = CrewById(r.Int("crew"));
				crew["passive_status"] = "InBattleStation";
				crew["passive_id"] = Id(Char);
				crew["passive_index"] = r.Int("index");
				return Reply(Update("crew", crew));
			}, "battle_stations/add_crew");
			Route(r => {
				var crew = CrewById(r.Int("crew"));
				crew["passive_status"] = "Idle";
				crew["passive_id"] = 0;
				return Reply(Update("crew", crew));
			}, "battle_stations/remove_crew");

			// Daily activities and rewards.
			Route(r => {
				var activity = Find((JsonArray)Char["daily_activities"], r.Int("id"));
				activity["status"] = "claimed";
				return Rewarded(Copy(activity["rewards"]) as JsonArray, Update("daily_activity", activity));
			}, "daily_activity/complete");
			Route(r => Reply(CharFields("daily_rewards_state", Char["daily_rewards_state"])), "daily_rewards/refresh", "daily_rewards/seconds_until_next_reward");
			Route(r => {
				var state = Char["daily_rewards_state"];
				int day = Num(state, "today_reward_day_index");
				var rewards = ((JsonArray)state["reward_days"])[day % ((JsonArray)state["reward_days"]).Count]["rewards"].DeepClone().AsArray();
				state["today_reward_day_index"] = day + 1;
				state["seconds_until_next_reward"] = 86400;
				return Rewarded(rewards, CharFields("daily_rewards_state", state));
			}, "daily_rewards/claim_today");

			// Disputes and events.
			Route(r => Reply(Ephemeral(new JsonObject { ["leaderboard"] = Copy(Doc("social")["leaderboard"]) })), "dispute/leaderboard");
			Route(r => {
				var dispute = Find((JsonArray)Char["disputes"], r.Int("id"));
				dispute["started"] = true;
				return Reply(Update("dispute", dispute));
			}, "dispute/accept");
			Route(r => Reply(StartMission(r.Int("mission_id"))), "dispute/start_resolution");
			Route(r => EventChange(r, e => e["status"] = "StageReady"), "event/open");
			Route(r => EventChange(r, e => e["ticket_id"] = r.Int("ticket_id")), "event/redeem_ticket");
			Route(r => {
				// The event's current stage (its stages in order, the next once one is won) as a ship battle against the stage's opponent.
				var reply = EventChange(r, e => {
					if (e["stages"] == null || (string)e["status"] == "Unstarted" || (string)e["status"] == "Complete") throw new Refused("no_stage");
					e["status"] = "StageInProgress";
					e["stage"] = Stage((JsonArray)e["stages"], Num(e["stage"], "index"));
				});
				var started = List(Char, "events").OfType<JsonObject>().First(o => Id(o) == r.Int("id") || (string)o["symbol"] == r["symbol"]);
				var quest = started["stage"]["quest"];
				Char[BattleKey] = new JsonObject { ["type"] = "Event", ["event_id"] = Id(started), ["quest_id"] = Id(quest) };
				reply.Add(Ephemeral(new JsonObject { ["ship_battle"] = Battle("Event", Id(quest), Id(started), Mastery(quest, 0)["opponent"]) }));
				return reply;
			}, "event/start_stage");
			Route(r => EventChange(r, e => {
				if (e["stage"] == null || !Pay(e["stage"]["restore_cost"])) Error("insufficient_funds");
				var stage = e["stages"][Num(e["stage"], "index")];
				e["stage"]["hull"] = Copy(stage["hull"]);
				e["stage"]["shields"] = Copy(stage["shields"]);
			}), "event/restore");

			// Store (CommerceMessages).
			Route(r => Reply(Ephemeral(Layout(r.Rest))), "commerce/store_layout/", "commerce/refresh_store_layout/");
			Route(r => Reply(Currencies()), "player/resync_currency");
			Route(r => Reply(CharFields("items", Char["items"])), "player/resync_inventory");
			Route(r => Reply(PlayerFields("featured_offers")), "commerce/refresh_featured_offers");
			Route(r => Exchange(r.Int("source"), r.Int("target"), Math.Max(1, r.Int("count"))), "player/exchange_currency");
			Route(r => Buy(r["id"] ?? r["hash_key"]), "commerce/buy_item_bundle", "commerce/buy_game_item", "commerce/buy_direct_offer", "commerce/redeem_layaway");
			Route(r => {
				// A currency bundle bought with an entitlement: its "obtain" amounts are added.
				var bundle = FindBy((JsonArray)Doc("config")["platform"]["commerce"]["currency_bundles"], "symbol", r["id"]) ?? throw new Refused("no_offer");
				foreach (var amount in (JsonArray)bundle["obtain"]) {
					var key = CurrencyKey((string)amount["currency"]);
					Player[key] = Num(Player, key) + Num(amount, "amount");
				}
				return Reply(Currencies());
			}, "commerce/e_buy_cur_bundle");


			BuildGameRoutes();
		}

		// ---- plain changes ----

		JsonObject Token()
		{
			var n = ++_tokens;
			// expires_in is a lifetime in milliseconds (AccessToken): 30 days.
			return new JsonObject { ["access_token"] = "token-" + n, ["refresh_token"] = "refresh-" + n, ["expires_in"] = 2592000000L, ["token_type"] = "bearer" };
		}

		static int Num(JsonNode o, string key) => o?[key]?.GetValue<int>() ?? 0;
		JsonObject CrewById(int id) => Find(List(Char, "crew"), id) ?? throw new Exception("no crew " + id);

		JsonArray SellCrew(int id)
		{
			var crew = CrewById(id);
			List(Char, "crew").Remove(crew);
			Player["money"] = Num(Player, "money") + 50 * Math.Max(1, Num(crew, "rarity"));
			return Reply(DeleteFromChar("crew", id), Currencies());
		}

		/// <summary>Takes count of an item; the last one leaves the inventory.</summary>
		JsonObject UseItem(int id, int count)
		{
			var item = Find(List(Char, "items"), id);
			if (item == null) return null;
			var left = Num(item, "quantity") - count;
			if (left > 0) {
				item["quantity"] = left;
				return Update("item", item);
			}
			List(Char, "items").Remove(item);
			return DeleteFromChar("items", id);
		}

		/// <summary>Adds a reward list (Reward rows) to the player; answers the changes, the currencies and items, and {"rewards": {"loot": ...}}.</summary>
		JsonArray Rewarded(JsonArray loot, params JsonObject[] changes)
		{
			loot ??= new JsonArray();
			foreach (var reward in loot) {
				var type = (string)reward["type"];
				var amount = Num(reward, "quantity");
				if (type == "currency") {
					var key = CurrencyKey((string)reward["symbol"]);
					Player[key] = Num(Player, key) + amount;
				} else if (type == "item") {
					AddItem(reward, amount);
				}
			}
			return Reply(changes.Append(Currencies()).Append(CharFields("items", Char["items"]))
				.Append(Ephemeral(new JsonObject { ["rewards"] = new JsonObject { ["loot"] = loot, ["character_xp"] = 0 } })).ToArray());
		}

		/// <summary>A Reward row ("item") for an item archetype.</summary>
		static JsonObject RewardOf(JsonNode archetype) => new JsonObject {
			["type"] = "item", ["id"] = Id(archetype), ["symbol"] = Copy(archetype["symbol"] ?? archetype["name"]), ["name"] = Copy(archetype["name"]), ["rarity"] = Num(archetype, "rarity"),
			["item_type"] = Copy(archetype["type"]), ["icon"] = Copy(archetype["icon"]), ["quantity"] = 1,
		};

		void AddItem(JsonNode reward, int amount)
		{
			var items = List(Char, "items");
			var item = items.OfType<JsonObject>().FirstOrDefault(i => Num(i, "archetype_id") == Num(reward, "id"));
			if (item != null) {
				item["quantity"] = Num(item, "quantity") + amount;
				return;
			}
			items.Add(new JsonObject {
				["id"] = ++_nextId, ["archetype_id"] = Num(reward, "id"), ["symbol"] = Copy(reward["symbol"]), ["name"] = Copy(reward["name"]),
				["rarity"] = Num(reward, "rarity"), ["quantity"] = Math.Max(1, amount), ["type"] = Copy(reward["item_type"]) ?? "Equipment",
				["icon"] = Copy(reward["icon"]), ["flavor"] = Copy(reward["flavor"]),
			});
		}

		JsonObject StartMission(int missionId)
		{
			var mission = Find(List(Char, "accepted_missions"), missionId);
			if (mission == null) return null;
			if ((string)mission["state"] == "Unstarted") mission["state"] = "Started";
			// Its current quest: the first of its quests not yet won (at any mastery level).
			var first = ((JsonArray)mission["quests"]).FirstOrDefault(q => !((JsonArray)q["mastery_levels"] ?? new JsonArray()).Any(Done));
			if (mission["current_quest"] == null && first != null && (string)mission["state"] == "Started") mission["current_quest"] = QuestBody(first, "Unstarted");
			return Update("mission", mission);
		}

		/// <summary>Applies a change to the event named by id (or symbol) and answers the character's events and currencies.</summary>
		JsonArray EventChange(Req r, Action<JsonObject> change)
		{
			var e = List(Char, "events").OfType<JsonObject>().FirstOrDefault(o => Id(o) == r.Int("id") || (string)o["symbol"] == r["symbol"]) ?? throw new Refused("no_event");
			change(e);
			return Reply(CharFields("events", new JsonArray(Copy(e))), Currencies());
		}

		JsonObject Layout(string symbol)
		{
			var layout = Doc("store")["layouts"][symbol] ?? Doc("store")["layouts"]["default"];
			var o = (JsonObject)layout.DeepClone();
			o["symbol"] = symbol;
			return o;
		}

		static readonly string[] CurrencyNames = { "Invalid", "Nonpremium", "PremiumEarnable", "PremiumPurchasable", "Energy" };

		/// <summary>player/exchange_currency: pays the exchange's input for count exchanges and adds its output.</summary>
		JsonArray Exchange(int source, int target, int count)
		{
			var name = target >= 0 && target < CurrencyNames.Length ? CurrencyNames[target] : "Energy";
			var exchange = List(Player, "currency_exchanges").OfType<JsonObject>().FirstOrDefault(e => (string)e["output"] == name);
			if (exchange == null) return Error("no_exchange");
			var cost = new JsonObject { ["currency"] = Copy(exchange["input"]), ["amount"] = Num(exchange, "amount") * count };
			if (!Pay(cost)) return Error("insufficient_funds");
			exchange["exchanges_today"] = Num(exchange, "exchanges_today") + count;
			var gained = Num(exchange, "limit") * count;
			if (name == "Energy") {
				Char["replay_energy_overflow"] = Num(Char, "replay_energy_overflow") + gained;
				return Reply(Currencies(), PlayerFields("currency_exchanges"), Update("character", new JsonObject { ["id"] = Id(Char), ["replay_energy_overflow"] = Num(Char, "replay_energy_overflow") }));
			}
			var key = CurrencyKey(name);
			Player[key] = Num(Player, key) + gained;
			return Reply(Currencies(), PlayerFields("currency_exchanges"));
		}

		/// <summary>The store's buy routes: finds the offer by symbol or hash key, pays its cost, adds its item.</summary>
		JsonArray Buy(string key)
		{
			var content = ((JsonObject)Doc("store")["layouts"]).SelectMany(l => (JsonArray)l.Value["grids"])
				.SelectMany(g => ((JsonArray)g["primary_content"]).Concat((JsonArray)g["secondary_content"] ?? new JsonArray()))
				.FirstOrDefault(c => (string)c["symbol"] == key || (string)c["game_item"]?["hash_key"] == key);
			if (content == null) return Error("no_offer");
			var cost = content["cost"] ?? content["offer"]?["cost"] ?? content["item_bundle"]?["cost"];
			if (!Pay(cost)) return Error("insufficient_funds");
			var item = (JsonObject)Copy(content["game_item"] ?? content["offer"]?["game_item"]);
			if (item != null) item["quantity"] = Math.Max(1, Num(content, "count"));
			return Rewarded(item == null ? new JsonArray() : new JsonArray(item));
		}
	}
}
