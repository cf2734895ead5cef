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
		readonly Dictionary<string, JsonObject> _arriving = new Dictionary<string, JsonObject>();   // a place's map: the player moving there within its system
		readonly HashSet<long> _paid = new HashSet<long>();   // the nonce pairs that a payment has used
		readonly DateTime _started = DateTime.UtcNow;   // the offers end their seconds_remain of data/ after it

		void Route(Func<Req, object> answer, params string[] routes)
		{
			foreach (var r in routes) _routes[r] = answer;
		}

		void BuildRoutes()
		{
			// Sign-in (OAuth2Client, PlatformUser, UpdateAccountPanel): a new guest and its player, a token for a user
			// name (or e-mail) and password that match, a refreshed token, the token's user.
			Route(r => r.Method == "GET" ? PublicUser(_user) : Session(Register(r["username"], r["password"])), "api/user");
			Route(r => Session(r["grant_type"] switch {
				"password" => _users.FirstOrDefault(u => SignsIn(u, r["username"], r["password"])),
				"refresh_token" => _sessions.GetValueOrDefault("refresh:" + r["refresh_token"]) ?? _users[0],
				_ => null,
			} ?? throw new Refused("invalid_grant")), "oauth2/token");
			Route(r => {
				// The account form: its field errors go back as {field: [messages]}, which UpdateAccountPanel lists.
				var email = r["email"];
				if (email != null && _users.Any(u => u != _user && Same(u.Platform["email"], email))) {
					return new JsonObject { ["email"] = new JsonArray("An account with this e-mail already exists.") };
				}
				if (r["password.password1"] != r["password.password2"]) return new JsonObject { ["password.password2"] = new JsonArray("The passwords differ.") };
				foreach (var key in new[] { "username", "email" }) {
					if (r[key] != null) _user.Platform[key] = r[key];
				}
				if (!string.IsNullOrEmpty(r["password.password1"])) _user.Platform["password"] = r["password.password1"];
				return PublicUser(_user);
			}, "api/user/update");

			// Config and the player (LoginMessages, AutoSignInPanel).
			Route(r => Reply(Update("config", Doc("config")), Update("item_archetype_cache", Doc("archetypes"))), "login/config");
			Route(r => Reply(Update("player", Player), Update("item_archetype_cache", Doc("archetypes"))), "login/player");
			Route(r => Reply(Update("config", new JsonObject { ["id"] = Id(Doc("config")), ["platform"] = Copy(Doc("config")["platform"]) })), "config/platform");

			// Analytics, presence, tutorial skip, purchases, status, bundles and images.
			Route(r => new JsonObject { ["ok"] = true }, "presence/heartbeat/");
			Route(r => {
				// A store's payment, sent once billing has paid (PurchaseDelegate): the receipt is the store's purchase data,
				// whose productId is the currency bundle bought. With a nonce pair that thorium/iapnonce handed out and no
				// payment has used, the bundle goes to the player of dbid, and COMMERCE.PROVISION on its channel tells the client.
				long txid = r.Int("txid");
				if (r["nonce"] != "n" + txid || txid < 1 || txid > _tokens || !_paid.Add(txid)) throw new Refused("bad_nonce");
				string product;
				try { product = (string)JsonNode.Parse(r["receipt"] ?? "")["productId"]; }
				catch (Exception) { throw new Refused("bad_receipt"); }
				_user = _users.FirstOrDefault(u => Num(u.Player, "dbid") == r.Int("dbid")) ?? throw new Refused("no_player");
				Provision(product);
				Notice(Player, "COMMERCE.PROVISION", product, Array.Empty<string>());
				return new JsonObject { ["ok"] = true };
			}, "thorium/payment/");
			// An analytics event (CustomEvent): its name, category, subcategory and value, kept in the log.
			Route(r => {
				Log.WriteLine($"  event {r["e"]} c={r["c"]} sc={r["sc"]} v={r["v"]}");
				return new JsonObject { ["ok"] = true };
			}, "report/custom/");
			Route(r => new JsonObject { ["nonce"] = "n" + (++_tokens), ["txid"] = _tokens }, "thorium/iapnonce");
			Route(Tutorial, "tutorial/");
			Route(r => Doc("platform")["status"].DeepClone(), "status/stt.txt");
			Route(r => {
				// A place's map, loaded by a client that moved there within its system: now the location's change (Navigate).
				if (_arriving.Remove(r.Rest.Substring(r.Rest.LastIndexOf('/') + 1), out var player)) Notice(player, "DBENGINE.LOCATIONUPDATE", null, Array.Empty<string>());
				return Array.Empty<byte>();
			}, "bundles/");
			Route(r => BlankPng, "images/");
			Route(r => Reply(PlayerFields("locationInfo")), "location/players/");
			Route(r => Reply(PlayerFields("entitlements")), "entitlement/refresh");
			// Notification and chat (TalreRia.Notification) read these replies as plain dictionaries.
			Route(r => new JsonObject { ["subscribeKey"] = "sub-local", ["playerChannel"] = PlayerChannel(Player), ["gameNotificationChannel"] = "game-notifications", ["authenticationKey"] = "auth-local" },
				"notification/subscriber_details");
			Route(r => MonthlyCardWindows(), "notification/monthly_card_info");
			Route(r => new JsonObject { ["onlineFriendsList"] = new JsonArray(((JsonArray)Player["friends"]["players"]).Where(Online).Select(f => (JsonNode)Num(f, "id")).ToArray()) },
				"friend/online_friends");
			Route(r => Reply(PlayerFields("chats")), "notification/refresh_chat");
			// The ads SDK's app in each store and its rewarded zone (data/platform.json "ads"); the ad service has no ad for it.
			Route(r => Reply(Ephemeral(new JsonObject { ["ad_config"] = Copy(Doc("platform")["ads"]) })), "ad/");
			Route(r => {
				var archetype = Find((JsonArray)Doc("archetypes")["archetypes"], r.Int("archetype_id", "archetype")) ?? throw new Refused("no_archetype");
				AddItem(RewardOf(archetype), Math.Max(1, r.Int("quantity")));
				return Reply(CharFields("items", Char["items"]));
			}, "admin/give_item");
			Route(r => Reply(), "device_manager/add_device", "notification/", "admin/", "crew/remove_all_npe");

			// Character and crew.
			Route(r => {
				// A name that is blank or another captain's is refused (CharacterPanel shows its nameFeedback).
				if (string.IsNullOrWhiteSpace(r["n"])) return Error("blank_name");
				if (Captains().Any(c => Num(c, "dbid") != Num(Player, "dbid") && Same(c["display_name"], r["n"].Trim()))) return Error("name_taken");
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
			// The day's activities as a "replace", so the client takes the list anew (DailyActivitiesRefreshed), and the next reset.
			Route(r => Reply(new JsonObject { ["action"] = "replace", ["character"] = new JsonObject { ["id"] = Id(Char),
				["daily_activities"] = Copy(Char["daily_activities"]), ["next_daily_activity_reset"] = Copy(Char["next_daily_activity_reset"]) } }),
				"character/update_all_daily_refresh", "daily_activity/refresh");
			Route(r => { Player["npe_complete"] = true; return Reply(PlayerFields("npe_complete")); }, "character/skip_npe_content");
			Route(r => SellCrew(r.Int("id")), "crew/sell");
			Route(r => {
				// The fused crew has the higher rarity of the two plus one, and the higher level with its xp and skills (FusionPanel's preview).
				var crew = CrewById(r.Int("id"));
				var other = CrewById(r.Int("other_crew_id"));
				crew["rarity"] = Math.Min(Math.Max(Num(crew, "rarity"), Num(other, "rarity")) + 1, Num(crew, "max_rarity"));
				if (Num(other, "level") > Num(crew, "level")) {
					foreach (var key in new[] { "level", "xp", "xp_for_current_level", "xp_for_next_level", "skills" }) crew[key] = Copy(other[key]);
				}
				List(Char, "crew").Remove(other);
				return Reply(CharFields("crew", new JsonArray(Copy(crew))), DeleteFromChar("crew", r.Int("other_crew_id")));
			}, "crew/fuse");
			Route(r => {
				// A rank up takes a crew whose every slot is equipped and empties them (a null "equipment" clears the client's).
				var crew = CrewById(r.Int("id"));
				var equipped = ((JsonArray)crew["equipment"] ?? new JsonArray()).Select(e => e[0].GetValue<int>()).ToHashSet();
				if (Enumerable.Range(0, ((JsonArray)crew["equipment_slots"]).Count).Any(i => !equipped.Contains(i))) return Error("slots_not_full");
				crew["equipment_rank"] = Num(crew, "equipment_rank") + 1;
				crew["equipment"] = null;
				return Reply(Update("crew", crew));
			}, "crew/rank_up");
			Route(r => {
				var crew = CrewById(r.Int("crew_id"));
				Progress("crew_training");
				GainXp(crew, 100);   // each level passed raises the crew's level, as a mission's crew xp does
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

			// Daily activities and rewards; the monthly card's day (its entitlement, DailyActivityPrefab) is claimed once, for
			// the dilithium its history names; STT.MONTHLYCARD.UPDATE on its channel has the client move the card's reminders.
			Route(r => {
				var card = Entitlement("monthly_card_daily_collect");
				if ((string)card?["state"] != "granted") return Error("already_claimed");
				MoveEntitlement(card, "claimed");
				Notice(Player, "STT.MONTHLYCARD.UPDATE", null, Array.Empty<string>());
				var dilithium = new JsonObject { ["type"] = "currency", ["id"] = 3, ["symbol"] = "premium_purchasable", ["name"] = "Dilithium", ["quantity"] = Num(card["history"][0], "obtain") };
				return Rewarded(new JsonArray(dilithium), PlayerFields("entitlements"));
			}, "commerce/claim_monthly_card");
			Route(r => {
				// A claimed activity pays once and leaves the day's list (DailyActivity.Claimable reads only progress and goal);
				// it comes back at the next reset. The free-energy row stays (ClaimBoost).
				var activity = Find(List(Char, "daily_activities"), r.Int("id")) ?? throw new Refused("already_claimed");
				if ((string)activity["category"] == "energy_boost_window") return ClaimBoost();
				if ((string)activity["category"] == "daily_rewards" || Num(activity, "progress") < Num(activity, "goal") || Num(activity, "min_level") > Num(Char, "level")) {
					return Error("not_complete");
				}
				List(Char, "daily_activities").Remove(activity);
				activity["status"] = "claimed";
				_user.Claimed.Add(activity);
				return Rewarded(Copy(activity["rewards"]) as JsonArray, DeleteFromChar("daily_activities", Id(activity)));
			}, "daily_activity/complete");
			Route(r => Reply(CharFields("daily_rewards_state", Char["daily_rewards_state"])), "daily_rewards/refresh", "daily_rewards/seconds_until_next_reward");
			Route(r => {
				// Today's reward, once a day (the next one at the daily reset), doubled from the day's double_at_vip on.
				var state = Char["daily_rewards_state"];
				if (Num(state, "seconds_until_next_reward") > 0) return Error("already_claimed");
				var days = (JsonArray)state["reward_days"];
				var today = days[Num(state, "today_reward_day_index") % days.Count];
				var rewards = today["rewards"].DeepClone().AsArray();
				if (Num(today, "double_at_vip") > 0 && Num(Player, "vip_level") >= Num(today, "double_at_vip")) {
					foreach (var reward in rewards) reward["quantity"] = 2 * Num(reward, "quantity");
				}
				state["today_reward_day_index"] = (Num(state, "today_reward_day_index") + 1) % days.Count;
				_user.NextReward = _dayEnd;
				state["seconds_until_next_reward"] = SecondsUntil(_dayEnd, DateTime.UtcNow);
				return Rewarded(rewards, CharFields("daily_rewards_state", state));
			}, "daily_rewards/claim_today");

			// Disputes and events.
			Route(r => Reply(Ephemeral(new JsonObject { ["leaderboard"] = Copy(Doc("social")["leaderboard"]) })), "dispute/leaderboard");
			Route(r => Reply(StartDisputes(d => Id(d) == r.Int("id"))), "dispute/accept");
			Route(r => {
				// A faction's resolution mission of the dispute (data/missions.json) joins the player's missions, started on its first quest.
				var resolution = Find((JsonArray)Doc("missions")["resolution_missions"], r.Int("mission_id"));
				if (resolution == null || Num(resolution, "dispute_id") != r.Int("id")) return Error("no_mission");
				var missions = List(Char, "accepted_missions");
				if (Find(missions, Id(resolution)) == null) missions.Add(Copy(resolution));
				StartMission(Id(resolution));
				return Reply(CharFields("accepted_missions", new JsonArray(Copy(Find(missions, Id(resolution))))));
			}, "dispute/start_resolution");
			Route(r => EventChange(r, e => e["status"] = "StageReady"), "event/open");
			Route(r => EventChange(r, e => e["ticket_id"] = r.Int("ticket_id")), "event/redeem_ticket");
			Route(r => {
				// The event's current stage (its stages in order, the next once one is won; a Complete event's last, played again
				// while it stays Complete) as a ship battle against the stage's opponent.
				var reply = EventChange(r, e => {
					if (e["stages"] == null || (string)e["status"] == "Unstarted") throw new Refused("no_stage");
					if ((string)e["status"] != "Complete") e["status"] = "StageInProgress";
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
			Route(r => Reply(Ephemeral(Layout(r.Rest))), "commerce/store_layout/");
			Route(r => {
				// A refreshable layout (a faction store) restocks what was bought: for its refresh cost, or free once a day has
				// begun since its last restock.
				var layout = StoreLayout(r.Rest) ?? throw new Refused("no_layout");
				if (layout["refreshable"]?.GetValue<bool>() == true) {
					if (!RestockFree(r.Rest) && !Pay(layout["refresh_cost"])) return Error("insufficient_funds");
					foreach (var content in Contents(layout)) _user.Bought.Remove((string)content["symbol"]);
					_user.Stocked[LayoutKey(r.Rest)] = DateTime.UtcNow;
				}
				return Reply(Ephemeral(Layout(r.Rest)), Currencies());
			}, "commerce/refresh_store_layout/");
			Route(r => Reply(Currencies(), PlayerFields("vip_points", "vip_level")), "player/resync_currency");   // VIP points are a bundle's currency too
			Route(r => Reply(CharFields("items", Char["items"])), "player/resync_inventory");
			Route(r => Reply(PlayerFields("featured_offers")), "commerce/refresh_featured_offers");
			Route(r => Exchange(r.Int("source"), r.Int("target"), Math.Max(1, r.Int("count"))), "player/exchange_currency");
			Route(r => Buy(r["id"] ?? r["hash_key"], r["layout"]), "commerce/buy_item_bundle", "commerce/buy_game_item", "commerce/buy_direct_offer", "commerce/redeem_layaway");
			Route(r => {
				// A gift (a granted gift_direct_game_item entitlement for the bundle, which StoreContentPrefab shows free) is used up.
				var gift = Entitlement("gift_direct_game_item", r["id"]);
				if ((string)gift?["state"] != "granted") return Error("no_gift");
				MoveEntitlement(gift, "claimed");
				return Provision(r["id"]);
			}, "commerce/e_buy_cur_bundle");


			BuildGameRoutes();
			BuildChannelRoutes();
		}

		// ---- plain changes ----

		/// <summary>api/user POST: a new guest; with a user name and password, a new account under them (refused when taken).</summary>
		User Register(string username, string password)
		{
			if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)) return NewGuest();
			if (_users.Any(u => Same(u.Platform["username"], username) || Same(u.Platform["email"], username))) throw new Refused("username_taken");
			var user = NewGuest();
			user.Platform["username"] = username;
			user.Platform["email"] = username;
			user.Platform["password"] = password;
			return user;
		}

		static bool Same(JsonNode value, string text) => value != null && string.Equals((string)value, text, StringComparison.OrdinalIgnoreCase);

		/// <summary>The password grant: the user name or e-mail (LoginUser sends the e-mail field as username) and the password.</summary>
		static bool SignsIn(User user, string name, string password) =>
			!string.IsNullOrEmpty(password) && (string)user.Platform["password"] == password && (Same(user.Platform["username"], name) || Same(user.Platform["email"], name));

		/// <summary>The platform user as UserInfoRequest reads it (id, email, username, firstName, lastName): all but the password.</summary>
		static JsonObject PublicUser(User user)
		{
			var o = (JsonObject)Copy(user.Platform);
			o.Remove("password");
			return o;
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

		/// <summary>Adds a reward list (Reward rows) to the player; answers the changes, the currencies and items, and {"rewards": {"loot": ...}}.
		/// A pack opens on the character (open_packs: its choices, one to be chosen, PurchaseResultsPanel's pick-three),
		/// which the reward names as its instance; conflict_energy is replay energy.</summary>
		JsonArray Rewarded(JsonArray loot, params JsonObject[] changes)
		{
			loot ??= new JsonArray();
			var packs = new JsonArray();
			foreach (var reward in loot) {
				var type = (string)reward["type"];
				var amount = Num(reward, "quantity");
				if (type == "currency") {
					var key = CurrencyKey((string)reward["symbol"]);
					Player[key] = Num(Player, key) + amount;
				} else if (type == "item") {
					AddItem(reward, amount);
				} else if (type == "conflict_energy") {
					var gained = new List<JsonObject>();
					SpendEnergy(-amount, gained);
					changes = changes.Concat(gained).ToArray();
				} else if (type == "pack") {
					var pack = new JsonObject { ["id"] = ++_nextId, ["choices"] = Copy(reward["choices"]) };
					List(Char, "open_packs").Add(pack);
					packs.Add(Copy(pack));
					((JsonObject)reward).Remove("choices");
					reward["instance"] = new JsonObject { ["bucket"] = "open_packs", ["id"] = Id(pack) };
				}
			}
			if (packs.Count > 0) changes = changes.Append(CharFields("open_packs", packs)).ToArray();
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

		/// <summary>A currency bundle bought (with an entitlement, or paid): its "obtain" amounts are added (the "vip" one to the
		/// VIP points), and the entitlement it grants is granted (with the bundle's "history", a monthly card's days).</summary>
		JsonArray Provision(string symbol)
		{
			var bundle = FindBy((JsonArray)Doc("config")["platform"]["commerce"]["currency_bundles"], "symbol", symbol) ?? throw new Refused("no_offer");
			foreach (var amount in (JsonArray)bundle["obtain"]) {
				var key = (string)amount["currency"] == "vip" ? "vip_points" : CurrencyKey((string)amount["currency"]);
				Player[key] = Num(Player, key) + Num(amount, "amount");
			}
			if (bundle["grants"] != null) {
				var granted = Entitlement((string)bundle["grants"]) ?? new JsonObject { ["symbol"] = Copy(bundle["grants"]) };
				if (bundle["history"] != null) granted["history"] = Copy(bundle["history"]);
				MoveEntitlement(granted, "granted");
			}
			var levels = (JsonArray)Doc("config")["vip"]["points_for_level"];
			Player["vip_level"] = Math.Max(0, levels.Count(l => l.GetValue<int>() <= Num(Player, "vip_points")) - 1);
			return Reply(Currencies(), PlayerFields("vip_points", "vip_level", "entitlements"));
		}

		/// <summary>The player's entitlement of that symbol (and specialization), granted or claimed.</summary>
		JsonObject Entitlement(string symbol, string specialized = null) => ((JsonArray)Player["entitlements"]["granted"]).Concat((JsonArray)Player["entitlements"]["claimed"])
			.OfType<JsonObject>().FirstOrDefault(e => (string)e["symbol"] == symbol && (specialized == null || (string)e["specialized"] == specialized));

		/// <summary>An entitlement goes to the list of its new state ("granted", "claimed").</summary>
		void MoveEntitlement(JsonObject entitlement, string state)
		{
			foreach (var list in new[] { "granted", "claimed" }) ((JsonArray)Player["entitlements"][list]).Remove(entitlement);
			entitlement["state"] = state;
			((JsonArray)Player["entitlements"][state]).Add(entitlement);
		}

		/// <summary>notification/monthly_card_info: the monthly card's windows in epoch milliseconds, as Notification reads them:
		/// the day to claim (today's until claimed, else the next while the card lasts) and the card's last day to renew it
		/// (until a renewal is granted).</summary>
		JsonObject MonthlyCardWindows()
		{
			JsonNode Window(DateTime close) => new JsonObject { ["open"] = 1000 * Epoch(close.AddDays(-1)), ["close"] = 1000 * Epoch(close) };
			var card = Entitlement("monthly_card_daily_collect");
			var day = card?["history"]?[0];
			var o = new JsonObject { ["renewals"] = new JsonArray(), ["dailies"] = new JsonArray() };
			if (card == null) return o;
			var claimed = (string)card["state"] == "claimed";
			if (!claimed || Num(day, "ecount") < Num(day, "days")) ((JsonArray)o["dailies"]).Add(Window(_dayEnd.AddDays(claimed ? 1 : 0)));
			if ((string)Entitlement("monthly_card_daily_renewal")?["state"] != "granted") ((JsonArray)o["renewals"]).Add(Window(_dayEnd.AddDays(Num(day, "days") - Num(day, "ecount"))));
			return o;
		}

		/// <summary>A store layout as TalreRia.StoreLayout reads it: grids of one primary content each, with its click
		/// action and cost. "faction" is the shop of the faction whose home is the player's system, "standalone_X" the
		/// currency store's tile of bundle X; an offer shows what this player may still buy of it and the time left until its
		/// end (its seconds_remain of data/ after the server started). The contents' "loot" (what a bundle gives) stays on the
		/// server. A refreshable layout sells each content once until it is restocked
		/// (a bought one is locked, sold out) and names its refresh's cost and the time until a free one (refresh_guards).</summary>
		JsonObject Layout(string symbol)
		{
			var layout = (JsonObject)Copy(StoreLayout(symbol)) ?? throw new Refused("no_layout");
			var refreshable = layout["refreshable"]?.GetValue<bool>() == true;
			foreach (var content in Contents(layout)) {
				content.Remove("loot");
				var offer = content["offer"];
				if (offer != null && Num(offer, "purchase_limit") > 0) offer["purchase_avail"] = Math.Max(0, Num(offer, "purchase_limit") - Bought((string)content["symbol"]));
				if (offer?["seconds_remain"] != null) offer["seconds_remain"] = SecondsUntil(_started.AddSeconds(Num(offer, "seconds_remain")), DateTime.UtcNow);
				if (refreshable && Bought((string)content["symbol"]) > 0) {
					content["locked"] = true;
					content["lock_prereq"] = new JsonObject { ["fail_msg"] = "Sold out" };
				}
			}
			if (refreshable) {
				_user.Stocked.TryAdd(LayoutKey(symbol), DateTime.UtcNow);
				layout["refresh_guards"] = new JsonArray(new JsonObject { ["offer"] = new JsonObject {
					["cost"] = Copy(layout["refresh_cost"]), ["seconds_remain"] = RestockFree(symbol) ? 0 : SecondsUntil(_dayEnd, DateTime.UtcNow) } });
			}
			layout["symbol"] = symbol;
			return layout;
		}

		/// <summary>A refreshable layout restocks for free once a day has begun since it was last restocked.</summary>
		bool RestockFree(string symbol) => _user.Stocked.TryGetValue(LayoutKey(symbol), out var stocked) && stocked <= _dayEnd.AddDays(-1);

		/// <summary>The layout of store.json that a symbol names ("faction": the shop of the faction whose home is the player's system).</summary>
		string LayoutKey(string symbol)
		{
			if (symbol != "faction") return symbol;
			var faction = List(Char, "factions").FirstOrDefault(f => (string)f["home_system"] == (string)Char["location"]?["system"]);
			return (string)faction?["shop_layout"];
		}

		JsonNode StoreLayout(string symbol)
		{
			var layouts = (JsonObject)Doc("store")["layouts"];
			if (symbol == "faction") {
				var key = LayoutKey(symbol);
				return key == null ? null : layouts[key];
			}
			if (symbol != null && symbol.StartsWith("standalone_")) {
				var grid = ((JsonArray)layouts["store_layout_currency"]["grids"]).FirstOrDefault(g => (string)g["primary_content"][0]["symbol"] == symbol.Substring("standalone_".Length));
				return grid == null ? null : new JsonObject { ["refreshable"] = false, ["grids"] = new JsonArray(Copy(grid)) };
			}
			return symbol == null ? null : layouts[symbol];
		}

		static IEnumerable<JsonObject> Contents(JsonNode layout) => ((JsonArray)layout["grids"])
			.SelectMany(g => ((JsonArray)g["primary_content"] ?? new JsonArray()).Concat((JsonArray)g["secondary_content"] ?? new JsonArray())).OfType<JsonObject>();

		int Bought(string symbol) => _user.Bought.TryGetValue(symbol ?? "", out var n) ? n : 0;

		static readonly string[] CurrencyNames = { "Invalid", "Nonpremium", "PremiumEarnable", "PremiumPurchasable", "Energy" };

		/// <summary>player/exchange_currency: count exchanges, as CurrencyExchange reads them: each gives amount plus bonus
		/// and costs schedule[exchanges made today] (its last price thereafter), at most limit a day (-1: no limit).</summary>
		JsonArray Exchange(int source, int target, int count)
		{
			var name = target >= 0 && target < CurrencyNames.Length ? CurrencyNames[target] : "Energy";
			var exchange = List(Player, "currency_exchanges").OfType<JsonObject>().FirstOrDefault(e => (string)e["output"] == name);
			if (exchange == null) return Error("no_exchange");
			int today = Num(exchange, "exchanges_today"), limit = exchange["limit"] != null ? Num(exchange, "limit") : -1;
			if (limit >= 0 && today + count > limit) return Error("exchange_limit");
			var schedule = (JsonArray)exchange["schedule"];
			var price = Enumerable.Range(today, count).Sum(i => schedule[Math.Min(i, schedule.Count - 1)].GetValue<int>());
			if (!Pay(new JsonObject { ["currency"] = Copy(exchange["input"]), ["amount"] = price })) return Error("insufficient_funds");
			exchange["exchanges_today"] = today + count;
			var gained = (Num(exchange, "amount") + Num(exchange, "bonus")) * count;
			if (name == "Energy") {
				Char["replay_energy_overflow"] = Num(Char, "replay_energy_overflow") + gained;
				return Reply(Currencies(), PlayerFields("currency_exchanges"), Update("character", new JsonObject { ["id"] = Id(Char), ["replay_energy_overflow"] = Num(Char, "replay_energy_overflow") }));
			}
			var key = CurrencyKey(name);
			Player[key] = Num(Player, key) + gained;
			return Reply(Currencies(), PlayerFields("currency_exchanges"));
		}

		/// <summary>The store's buy routes: finds the content in the layout bought from (any, when none is named) by its symbol
		/// ("symbol:hash_key" for an offer with an item) or its item's hash key, pays its cost and adds what it gives: a
		/// bundle's loot (one entry by weight for a wheel like the Dabo's), else its item. An offer without a cost is
		/// sold for real money only (billing); one at its purchase limit is refused.</summary>
		JsonArray Buy(string key, string layout)
		{
			var symbol = key?.Split(':')[0];
			var source = layout == null ? null : StoreLayout(layout);
			var contents = source != null ? Contents(source) : ((JsonObject)Doc("store")["layouts"]).SelectMany(l => Contents(l.Value));
			var content = contents.FirstOrDefault(c => (string)c["symbol"] == symbol || (string)c["game_item"]?["hash_key"] == key);
			if (content == null) return Error("no_offer");
			var cost = content["cost"] ?? content["offer"]?["cost"] ?? content["item_bundle"]?["cost"];
			if (cost == null) return Error("billing_only");
			var limit = Num(content["offer"], "purchase_limit");
			if (limit > 0 && Bought((string)content["symbol"]) >= limit) return Error("purchase_limit");
			if (source?["refreshable"]?.GetValue<bool>() == true && Bought((string)content["symbol"]) > 0) return Error("sold_out");
			if (!Pay(cost)) return Error("insufficient_funds");
			_user.Bought[(string)content["symbol"]] = Bought((string)content["symbol"]) + 1;
			if ((string)content["type"] == "item_bundle") Progress("purchase_packs");
			var loot = (JsonArray)Copy(content["loot"]);
			if (loot != null && loot.Any(l => l["weight"] != null)) loot = new JsonArray(Copy(Weighted(loot)));
			if (loot == null) {
				var item = (JsonObject)Copy(content["game_item"] ?? content["offer"]?["game_item"]);
				if (item != null && content["count"] != null) item["quantity"] = Math.Max(1, Num(content, "count"));
				loot = item == null ? new JsonArray() : new JsonArray(item);
			}
			foreach (var row in loot) ((JsonObject)row).Remove("weight");
			return Rewarded(loot);
		}

		readonly Random _random = new Random();

		/// <summary>One entry of a loot list, each as likely as its weight.</summary>
		JsonNode Weighted(JsonArray loot)
		{
			var roll = _random.Next(loot.Sum(l => Math.Max(0, Num(l, "weight"))));
			foreach (var row in loot) {
				roll -= Math.Max(0, Num(row, "weight"));
				if (roll < 0) return row;
			}
			return loot[loot.Count - 1];
		}
	}
}
