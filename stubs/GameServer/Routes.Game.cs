// Stands in for the game's server, which can't be had (see README): routes of the *Messages classes (login, social, missions, ships, shuttles).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public sealed partial class Server
	{
		JsonObject Social => Doc("social");
		int _battleQuest;

		void BuildGameRoutes()
		{
			// LoginMessages.
			Route(r => Reply(Update("player", Player), Update("item_archetype_cache", Doc("archetypes"))), "login/sign_in");
			Route(r => new JsonObject { ["player_exists"] = true }, "login/check_player_exists");
			Route(r => new JsonObject { ["success"] = true }, "login/merge_account");
			Route(r => Reply(Ephemeral(new JsonObject { ["player"] = Inspect(r.Int("id")) })), "login/player_inspect");
			Route(r => { Char["tng_the_game_level"] = r.Int("level"); return Reply(CharFields("tng_the_game_level", r.Int("level"))); }, "login/complete_tng_the_game_level");
			Route(r => { Player["lang"] = r["language"]; return Reply(PlayerFields("lang")); }, "preference/change_language");

			// FriendMessages: the friends live on the player; invites are mail of store SOCIAL.FRIEND.INVITE.
			Route(r => Reply(PlayerFields("friends")), "friend/get_friends_and_blocked", "friend/get_friends");
			Route(r => {
				// An invite goes to a captain the server knows, by name or dbid; the refusal names the field (FriendPanel lists it).
				var field = r["username"] != null ? "username" : "dbid";
				var captain = field == "username" ? Captains().FirstOrDefault(c => Same(c["display_name"], r["username"].Trim())) : Captains().FirstOrDefault(c => Num(c, "dbid") == r.Int("dbid"));
				if (captain == null || Num(captain, "dbid") == Num(Player, "dbid")) {
					var text = captain != null ? "You can't invite yourself." : string.IsNullOrWhiteSpace(r[field]) ? "Enter a captain's name." : field == "dbid" ? "No captain has the id " + r[field] + "." : "No captain is named " + r[field] + ".";
					throw new Refused("no_such_player", new JsonObject { [field] = new JsonArray(text) });
				}
				var dbid = Num(captain, "dbid");
				if (!((JsonArray)Social["sent_invites"]).Any(n => n.GetValue<int>() == dbid)) ((JsonArray)Social["sent_invites"]).Add(dbid);
				return Reply(Ephemeral(new JsonObject { ["friend_status"] = FriendStatus(dbid) }));
			}, "friend/invite_friend");
			Route(r => {
				var sent = (JsonArray)Social["sent_invites"];
				foreach (var n in sent.Where(n => n.GetValue<int>() == r.Int("dbid")).ToList()) sent.Remove(n);
				return Reply();
			}, "friend/cancel_friend_invite");
			Route(r => MoveFriend(r.Int("dbid"), "players", null), "friend/unfriend");
			Route(r => MoveFriend(r.Int("dbid"), "players", "blocked"), "friend/block_player");
			Route(r => MoveFriend(r.Int("dbid"), "blocked", null), "friend/un_block_player");

			// MailboxMessages.
			Route(r => {
				var stores = (r["reasons"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
				var msgs = ((JsonArray)Social["mail"]).Where(m => stores.Length == 0 || stores.Contains((string)m["store"])).Select(Copy).ToArray();
				return Reply(Ephemeral(new JsonObject { ["msgs"] = new JsonArray(msgs) }));
			}, "mailbox/list_with_body");
			Route(r => Reply(PlayerFields("mailbox")), "mailbox/refresh_counts");
			Route(r => Mail(r.Int("id"), true), "mailbox/accept");
			Route(r => Mail(r.Int("id"), false), "mailbox/deny");

			// FleetMessages.
			Route(r => Reply(Ephemeral(new JsonObject { ["fleets"] = Copy(Social["fleets"]) })), "fleet/search_fleet");
			Route(r => FindBy((JsonArray)Social["fleets"], "slabel", r["name"]) != null ? Error("name_taken") : Reply(), "fleet/check_name");
			Route(r => JoinFleet(Find((JsonArray)Social["fleets"], r.Int("id")), "MEMBER"), "fleet/join_fleet");
			Route(r => {
				var fleet = new JsonObject { ["id"] = ++_nextId, ["slabel"] = r["name"], ["sinsignia"] = new JsonObject { ["file"] = "fleets/" + r["insignia"] },
					["description"] = r["description"] ?? "", ["motd"] = "", ["rlevel"] = 1, ["cursize"] = 1, ["maxsize"] = 30, ["enrollment"] = r["enrollment"] ?? "open" };
				((JsonArray)Social["fleets"]).Add(fleet);
				return JoinFleet(fleet, "LEADER");
			}, "fleet/create_fleet");
			Route(r => Reply(PlayerFields("fleet"), Ephemeral(FleetDetails())), "fleet/refresh_fleet");
			Route(r => Reply(Ephemeral(new JsonObject { ["fleet"] = new JsonObject { ["members"] = FleetMembers() } })), "fleet/get_fleet_members_with_rank");
			Route(r => {
				if (r.Int("dbid") == Num(Player, "dbid")) return LeaveFleet();
				RemoveMember(r.Int("dbid"));
				return Reply(Ephemeral(new JsonObject { ["fleet"] = new JsonObject { ["members"] = FleetMembers() } }));
			}, "fleet/kick_or_leave");
			Route(r => SetRank(r.Int("dbid"), "OFFICER"), "fleet/promote_officer");
			Route(r => SetRank(r.Int("dbid"), "MEMBER"), "fleet/demote_officer");
			Route(r => LeaveFleet(), "fleet/disband_fleet");
			Route(r => Reply(Ephemeral(new JsonObject { ["sent"] = true })), "fleet/invite_by_dbid", "fleet/invite_by_email");
			Route(r => {
				var fleet = Find((JsonArray)Social["fleets"], Num(Player["fleet"], "id"));
				if (fleet != null) fleet["motd"] = r["motd"];
				return Reply(Ephemeral(FleetDetails()));
			}, "fleet/set_motd");

			// GameTimerMessages, LootMessages, PackMessages.
			Route(r => {
				// The daily reset is the one the daily activities run to.
				var timer = (JsonObject)Copy(Doc("platform")["timers"][r["symbol"] ?? "global_daily_reset"] ?? Doc("platform")["timers"]["global_daily_reset"]);
				if ((string)timer["name"] == "global_daily_reset") {
					timer["secsTillFire"] = SecondsUntil(_dayEnd, DateTime.UtcNow);
					timer["nextFire"] = 1000 * Epoch(_dayEnd);
				}
				return Reply(Ephemeral(new JsonObject { ["global_timer"] = timer }));
			}, "game_timer/get_timer");
			Route(r => {
				// The wheel's other prizes: count entries of the bought bundle's loot besides the one won.
				var content = ((JsonObject)Doc("store")["layouts"]).SelectMany(l => Contents(l.Value)).FirstOrDefault(c => (string)c["symbol"] == r["purchase_symbol"]);
				var others = ((JsonArray)content?["loot"] ?? new JsonArray()).Where(l => (string)l["symbol"] != r["item_symbol"]).ToList();
				if (others.Count == 0) return Error("no_offer");
				var loot = Enumerable.Range(0, Math.Max(0, r.Int("count"))).Select(i => {
					var row = (JsonObject)Copy(others[i % others.Count]);
					row.Remove("weight");
					return (JsonNode)row;
				}).ToArray();
				return Reply(Ephemeral(new JsonObject { ["rewards"] = new JsonObject { ["loot"] = new JsonArray(loot) } }));
			}, "loot/get_dabo_preview_loot");
			Route(r => Reply(CharFields("open_packs", new JsonArray())), "pack/choose");

			// ItemMessages.
			Route(r => {
				var item = Find(List(Char, "items"), r.Int("id"));
				if (item == null) return Error("no_item");
				Player["money"] = Num(Player, "money") + 10 * Math.Max(1, Num(item, "rarity")) * Num(item, "quantity");
				return Reply(UseItem(Id(item), int.MaxValue), Currencies());
			}, "item/sell");
			Route(r => {
				var ids = r.Ints("ids").Concat(r.Ints("id")).ToArray();
				var found = ((JsonArray)Doc("archetypes")["archetypes"]).Where(a => ids.Contains(Id(a))).Select(Copy).ToArray();
				return Reply(Update("item_archetype_cache", new JsonObject { ["id"] = Id(Doc("archetypes")), ["archetypes"] = new JsonArray(found) }),
					Ephemeral(new JsonObject { ["archetypes"] = new JsonArray(found.Select(Copy).ToArray()) }));
			}, "item/description");
			Route(r => {
				// The item goes into the crew's "equipment" ([slot, archetype] pairs): the slot's archetype, at the slot's level, once.
				var crew = CrewById(r.Int("crew_id"));
				var item = Find(List(Char, "items"), r.Int("item_id"));
				var slots = (JsonArray)crew["equipment_slots"];
				int index = r.Int("index");
				if (item == null) return Error("no_item");
				if (index < 0 || index >= slots.Count || Num(slots[index], "archetype") != Num(item, "archetype_id")) return Error("wrong_item");
				if (Num(slots[index], "level") > Num(crew, "level")) return Error("slot_locked");
				var equipment = List(crew, "equipment");
				if (equipment.Any(e => e[0].GetValue<int>() == index)) return Error("slot_full");
				equipment.Add(new JsonArray(index, Num(item, "archetype_id")));
				return Reply(Update("crew", crew), UseItem(Id(item), 1));
			}, "item/equip");
			Route(r => {
				var archetype = Find((JsonArray)Doc("archetypes")["archetypes"], r.Int("id"));
				var cost = Doc("config")["craft_config"]["cost_by_rarity_for_equipment"][Num(archetype, "rarity")];
				if (archetype == null || !Pay(cost)) return Error("insufficient_funds");
				var recipe = Find((JsonArray)Doc("config")["craft_config"]["recipe_tree"]["recipes"], Id(archetype));
				var used = new JsonArray();
				foreach (var demand in (JsonArray)recipe?["recipe"] ?? new JsonArray()) {
					var part = List(Char, "items").OfType<JsonObject>().FirstOrDefault(i => Num(i, "archetype_id") == Num(demand, "archetype_id")) ?? throw new Refused("no_components");
					used.Add(UseItem(Id(part), Num(demand, "count")));
				}
				AddItem(new JsonObject { ["id"] = Id(archetype), ["symbol"] = Copy(archetype["name"]), ["name"] = Copy(archetype["name"]), ["rarity"] = Num(archetype, "rarity"),
					["item_type"] = Copy(archetype["type"]), ["icon"] = Copy(archetype["icon"]) }, 1);
				return Reply(used.Select(Copy).Append(Currencies()).Append(CharFields("items", Char["items"])).ToArray());
			}, "item/craft");
			Route(r => SellCrew(r.Int("id")), "item/expire_crew");

			// MissionMessages: travel moves the ship; quests start; a conflict or battle ends in a plain win.
			Route(r => Travel(r["place"]), "mission/navigate_to_place", "mission/arrive");
			Route(r => Reply(Update("mission", Find(List(Char, "accepted_missions"), r.Int("id")))), "mission/info");
			Route(r => {
				var mission = List(Char, "accepted_missions").OfType<JsonObject>().FirstOrDefault(m => ((JsonArray)m["quests"]).Any(q => Id(q) == r.Int("id")));
				if (mission == null) return Reply();
				mission["state"] = "Started";
				mission["current_quest"] = QuestBody(Find((JsonArray)mission["quests"], r.Int("id")), "Started");
				return Reply(Update("mission", mission));
			}, "mission/start_quest");
			Route(r => {
				var quest = QuestOf(r.Int("id"));
				Char["active_conflict"] = new JsonObject { ["id"] = r.Int("id"), ["title"] = Copy(quest["name"]), ["crew"] = new JsonArray(r.Ints("crew_ids").Select(i => (JsonNode)i).ToArray()),
					["starting_challenge_id"] = 1, ["stages"] = new JsonArray(new JsonObject { ["grid_x"] = 0, ["text"] = "Approach" }, new JsonObject { ["grid_x"] = 1, ["text"] = "Resolve" }),
					["challenges"] = new JsonArray(
						new JsonObject { ["id"] = 1, ["grid_x"] = 0, ["grid_y"] = 0, ["skill"] = "command_skill", ["difficulty"] = 50, ["name"] = "Hail the ship", ["children"] = new JsonArray(2) },
						new JsonObject { ["id"] = 2, ["grid_x"] = 1, ["grid_y"] = 0, ["skill"] = "science_skill", ["difficulty"] = 80, ["name"] = "Scan the hull", ["children"] = new JsonArray() }),
					["results"] = new JsonArray(), ["text"] = Copy(quest["name"]) };
				return Reply(CharFields("active_conflict", Char["active_conflict"]));
			}, "mission/start_conflict");
			Route(r => {
				var conflict = Char["active_conflict"] ?? throw new Refused("no_conflict");
				((JsonArray)conflict["results"]).Add(new JsonObject { ["id"] = r.Int("challenge_id"), ["crew"] = r.Int("crew_id"), ["competency"] = 100, ["success"] = true, ["text"] = "Success." });
				return Reply(CharFields("active_conflict", conflict));
			}, "mission/choose_challenge");
			Route(r => { Char["active_conflict"] = null; return Reply(CharFields("active_conflict", null)); }, "mission/resign_conflict", "ship_battle/resign");
			Route(r => Reply(Ephemeral(QuestOf(r.Int("id")))), "mission/conflict_info", "ship_battle/replay_description");
			Route(r => CompleteQuest(r.Int("id")), "mission/complete_animation", "mission/warp", "mission/redeem_gather");
			Route(r => {
				var quest = Char["active_conflict"]?["id"]?.GetValue<int>() ?? r.Int("id");
				Char["active_conflict"] = null;
				var reply = CompleteQuest(quest);
				reply.Insert(0, CharFields("active_conflict", null));
				return reply;
			}, "mission/complete_conflict");
			Route(r => {
				if (_battleQuest != 0) return CompleteQuest(_battleQuest);
				Char["pvp_battles_today"] = Num(Char, "pvp_battles_today") + 1;
				var won = (r["result"] ?? "").ToLowerInvariant().Contains("win") || (r["result"] ?? "").ToLowerInvariant().Contains("victory");
				var reply = Rewarded(new JsonArray(new JsonObject { ["type"] = "currency", ["id"] = 1, ["symbol"] = "nonpremium", ["name"] = "Credits", ["quantity"] = won ? 100 : 20 }),
					CharFields("pvp_battles_today", Num(Char, "pvp_battles_today")));
				reply[reply.Count - 1]["pvp"] = new JsonObject { ["won"] = won, ["base_score"] = won ? 10 : 0, ["bonus_score"] = 0 };
				return reply;
			}, "ship_battle/complete");


			// ShipBattleMessages, PvpMessages, ScanMessages.
			Route(r => Reply(CharFields("pvp_opponents", new JsonArray(((JsonArray)Social["pvp_opponents"]).Select((o, i) => {
				var c = (JsonObject)Copy(o);
				c["id"] = i + 2; c["league"] = 1; c["rank"] = i + 1;
				return (JsonNode)c;
			}).ToArray()))), "ship_battle/opponents");
			Route(r => Reply(Ephemeral(new JsonObject { ["ship_battle"] = Battle(_battleQuest = r.Int("id")) })), "ship_battle/start_for_quest");
			Route(r => { _battleQuest = 0; return Reply(Ephemeral(new JsonObject { ["ship_battle"] = Battle(0) })); }, "ship_battle/create_for_id");
			Route(r => Reply(Ephemeral(new JsonObject { ["league"] = League(), ["rankings"] = Copy(League()["rankings"]) })), "pvp/league_rankings", "pvp/friend_rankings", "pvp/fleetmate_rankings");
			Route(r => Reply(CharFields("pvp_rank", League()["player"])), "pvp/player_rank");
			Route(r => {
				if (r.Route.Contains("premium") && !Pay(new JsonObject { ["currency"] = "PremiumPurchasable", ["amount"] = 5 })) return Error("insufficient_funds");
				Char["seconds_to_scan_cooldown"] = 600;
				var reply = Rewarded(new JsonArray(new JsonObject { ["type"] = "currency", ["id"] = 1, ["symbol"] = "nonpremium", ["name"] = "Credits", ["quantity"] = 75 }),
					Update("character", new JsonObject { ["id"] = Id(Char), ["seconds_to_scan_cooldown"] = 600 }));
				reply[reply.Count - 1]["scan"] = new JsonObject { ["name"] = "Derelict freighter", ["description"] = "Salvage drifts in the wreck's wake." };
				return reply;
			}, "scan/do_scan", "scan/do_premium_scan");

			// ShipMessages, ShipSchematicMessages.
			Route(r => { Char["current_ship_id"] = r.Int("id"); return Reply(CharFields("current_ship_id", r.Int("id"))); }, "ship/switch");
			// A schematic archetype (archetypes.json) names the ship it builds and how many schematics that takes.
			Route(r => Reply(Ephemeral(new JsonObject { ["schematics"] = new JsonArray(Schematics().Where(a => !OwnsShip(a["ship"])).Select(a => (JsonNode)new JsonObject {
				["id"] = Id(a), ["icon"] = Copy(a["icon"]), ["cost"] = Num(a, "cost"), ["ship"] = Copy(a["ship"]) }).ToArray()) })),
				"ship_schematic/list");
			Route(r => {
				var item = Find(List(Char, "items"), r.Int("id"));
				var schematic = Schematics().FirstOrDefault(a => Id(a) == Num(item, "archetype_id"));
				if (item == null || schematic == null) return Error("no_schematic");
				if (OwnsShip(schematic["ship"])) return Error("ship_owned");
				if (Num(item, "quantity") < Num(schematic, "cost")) return Error("not_enough_schematics");
				var ship = (JsonObject)Copy(schematic["ship"]);
				ship["id"] = ++_nextId;
				ship["level"] = 1;
				ship["schematic_id"] = Id(schematic);
				ship["schematic_icon"] = Copy(schematic["icon"]);
				List(Char, "ships").Add(ship);
				return Reply(UseItem(Id(item), Num(schematic, "cost")), CharFields("ships", new JsonArray(Copy(ship))), Ephemeral(new JsonObject { ["new_ship"] = Id(ship) }));
			}, "ship_schematic/gain_ship");

			// ShuttleMessages: a shuttle flies its adventure's completes_in_seconds with a crew member in every slot, then
			// succeeds; a speed-up ends it at once for one PremiumPurchasable per speedup_seconds_per_currency_unit left (the
			// cost Shuttle.SpeedUpCost shows). Collecting it frees the crew and reveals the mission again.
			Route(r => StartShuttle(r.Int("id"), r.Ints("crew_ids"), r.Int("item_id")), "shuttle/start");
			Route(r => ShuttleState(r.Int("id"), null, null), "shuttle/update");
			Route(r => ShuttleState(r.Int("id"), null, true), "shuttle/complete");
			Route(r => {
				var shuttle = Shuttle(r.Int("id"));
				if ((string)shuttle["state"] != "InProcess") return Error("not_in_process");
				var unit = Math.Max(1, Num(Doc("config")["shuttle_adventures"], "speedup_seconds_per_currency_unit"));
				var left = (_user.ShuttleEnds.TryGetValue(Id(shuttle), out var end) ? end : DateTime.UtcNow) - DateTime.UtcNow;
				if (!Pay(new JsonObject { ["currency"] = "PremiumPurchasable", ["amount"] = (int)Math.Ceiling(Math.Max(0, left.TotalSeconds) / unit) })) return Error("insufficient_funds");
				_user.ShuttleEnds[Id(shuttle)] = DateTime.UtcNow;
				return ShuttleState(Id(shuttle), null, true);
			}, "shuttle/speedup");
			Route(r => {
				if (!Pay(Char["next_shuttle_bay_cost"])) return Error("insufficient_funds");
				Char["shuttle_bays"] = Num(Char, "shuttle_bays") + 1;
				return Reply(Currencies(), CharFields("shuttle_bays", Num(Char, "shuttle_bays")));
			}, "shuttle/purchase_shuttle_bay");
			Route(r => {
				var adventure = List(Char, "shuttle_adventures").OfType<JsonObject>().FirstOrDefault();
				return Reply(UseItem(r.Int("id"), 1), Ephemeral(new JsonObject { ["shuttle"] = new JsonObject { ["shuttle_id"] = Id(adventure?["shuttles"]?[0]) } }));
			}, "shuttle/redeem_token");
		}

		/// <summary>A player as PlayerPublic reads it. fleet_eligible: in no fleet and at the level that unlocks fleets.</summary>
		JsonObject Inspect(int playerId)
		{
			var unlock = Num(Doc("config")["features_unlock_config"]["feature_unlocks"]["gf_fleets"], "character_unlock_level");
			if (playerId == 0 || playerId == Id(Player)) {
				return new JsonObject { ["id"] = Id(Player), ["dbid"] = Copy(Player["dbid"]), ["character"] = new JsonObject { ["id"] = Id(Char), ["display_name"] = Copy(Char["display_name"]), ["level"] = Copy(Char["level"]) },
					["fleet"] = Copy(Player["fleet"]), ["fleet_eligible"] = Num(Player["fleet"], "id") == 0 && Num(Char, "level") >= unlock };
			}
			var friend = ((JsonArray)Player["friends"]["players"]).Concat((JsonArray)Player["friends"]["blocked"]).FirstOrDefault(f => Num(f, "player_id") == playerId || Num(f, "id") == playerId);
			var captain = Captains().FirstOrDefault(c => Id(c) == playerId);
			var dbid = friend != null ? Num(friend, "id") : captain != null ? Num(captain, "dbid") : 1000 + playerId;
			var name = Copy(friend?["display_name"] ?? captain?["display_name"]) ?? "Captain " + playerId;
			var avatar = friend?["crew_avatar"] ?? captain?["crew_avatar"];
			var level = captain != null ? Num(captain, "level") : 4;
			// A captain is in the player's fleet when among its members; the stand-in knows no other fleet's members.
			var fleet = Num(Player["fleet"], "id") != 0 && ((JsonArray)Social["fleet_members"]).Any(m => Num(m, "dbid") == dbid)
				? new JsonObject { ["id"] = Copy(Player["fleet"]["id"]), ["slabel"] = Copy(Player["fleet"]["slabel"]), ["sinsignia"] = Copy(Player["fleet"]["sinsignia"]) } : new JsonObject { ["id"] = 0 };
			return new JsonObject {
				["id"] = playerId, ["dbid"] = dbid, ["lang"] = "en",
				["character"] = new JsonObject { ["id"] = playerId, ["display_name"] = Copy(name), ["level"] = level, ["crew_avatar"] = Copy(avatar) },
				["display_name"] = Copy(name), ["crew_avatar"] = Copy(avatar),
				["fleet"] = fleet, ["fleet_eligible"] = Num(fleet, "id") == 0 && level >= unlock,
				["friend_status"] = FriendStatus(dbid), ["online_status"] = new JsonObject { ["online"] = friend != null && Online(friend), ["lastSeen"] = friend?["last_seen_seconds"] != null ? Num(friend, "last_seen_seconds") : -1 },
			};
		}

		/// <summary>Every captain the server knows: the players of its accounts and the other captains of social.json.</summary>
		IEnumerable<JsonObject> Captains() => _users.Select(u => new JsonObject {
			["id"] = Id(u.Player), ["dbid"] = Copy(u.Player["dbid"]), ["display_name"] = Copy(u.Player["character"]["display_name"]),
			["level"] = Copy(u.Player["character"]["level"]), ["crew_avatar"] = Copy(u.Player["character"]["crew_avatar"]) })
			.Concat(((JsonArray)Social["captains"]).OfType<JsonObject>());

		/// <summary>Online as the client counts it (Notification.IsPlayerOnline): a heartbeat within the last 30 seconds.</summary>
		static bool Online(JsonNode friend) => (friend?["heartbeat"]?.GetValue<long>() ?? 0) > Epoch(DateTime.UtcNow) - 30;

		IEnumerable<JsonObject> Schematics() => ((JsonArray)Doc("archetypes")["archetypes"]).OfType<JsonObject>().Where(a => (string)a["type"] == "ShipSchematic" && a["ship"] != null);

		bool OwnsShip(JsonNode ship) => List(Char, "ships").Any(s => Num(s, "archetype_id") == Num(ship, "archetype_id"));

		JsonObject FriendStatus(int dbid)
		{
			var status = new JsonObject { ["playerA"] = Copy(Player["dbid"]), ["playerB"] = dbid, ["isBlocked"] = ((JsonArray)Player["friends"]["blocked"]).Any(f => Num(f, "id") == dbid) };
			if (((JsonArray)Player["friends"]["players"]).Any(f => Num(f, "id") == dbid)) status["friendship"] = new JsonObject { ["sender"] = dbid, ["receiver"] = Copy(Player["dbid"]), ["created"] = 0 };
			if (((JsonArray)Social["sent_invites"]).Any(n => n.GetValue<int>() == dbid)) status["friendRequest"] = new JsonObject { ["sender"] = Copy(Player["dbid"]), ["receiver"] = dbid, ["created"] = 0 };
			return status;
		}

		/// <summary>Moves a player from one friends list to another (or out): the whole lists go back, replaced.</summary>
		JsonArray MoveFriend(int dbid, string from, string to)
		{
			var friends = Player["friends"];
			var row = ((JsonArray)friends[from]).FirstOrDefault(f => Num(f, "id") == dbid);
			if (row != null) ((JsonArray)friends[from]).Remove(row);
			if (to != null) ((JsonArray)friends[to]).Add(row ?? new JsonObject { ["id"] = dbid, ["player_id"] = dbid - 1000, ["display_name"] = "Captain " + dbid });
			return Reply(new JsonObject { ["action"] = "replace", ["player"] = new JsonObject { ["id"] = Id(Player), ["friends"] = Copy(friends) } });
		}

		/// <summary>Accepting mail claims its rewards (or adds the inviting friend); both take it out of the mailbox.</summary>
		JsonArray Mail(int id, bool accept)
		{
			var mail = (JsonArray)Social["mail"];
			var msg = Find2(mail, "giftid", id);
			if (msg == null) return Error("no_mail");
			mail.Remove(msg);
			var counts = Player["mailbox"];
			var store = (string)msg["store"];
			if (store != "SOCIAL.FRIEND.INVITE") {
				counts["received"] = Math.Max(0, Num(counts, "received") - 1);
				if (counts["stores"]?[store] != null) counts["stores"][store] = Math.Max(0, Num(counts["stores"], store) - 1);
			}
			var changes = new[] { PlayerFields("mailbox") };
			if (accept && store == "SOCIAL.FRIEND.INVITE") {
				var p = msg["player"];
				((JsonArray)Player["friends"]["players"]).Add(new JsonObject { ["player_id"] = Id(p), ["id"] = Copy(p["dbid"]), ["display_name"] = Copy(p["display_name"]), ["crew_avatar"] = Copy(p["crew_avatar"]),
					["heartbeat"] = Epoch(DateTime.UtcNow), ["last_seen_seconds"] = 0 });
				return Reply(changes.Append(PlayerFields("friends")).ToArray());
			}
			return accept ? Rewarded((JsonArray)Copy(msg["rewardDetails"]?["rewards"]), changes) : Reply(changes);
		}

		static JsonObject Find2(JsonArray list, string key, int id) => list.OfType<JsonObject>().FirstOrDefault(o => Num(o, key) == id);

		JsonArray JoinFleet(JsonObject fleet, string rank)
		{
			if (fleet == null || Num(Player["fleet"], "id") != 0) return Error(fleet == null ? "no_fleet" : "in_fleet");
			Player["fleet"] = new JsonObject { ["id"] = Id(fleet), ["slabel"] = Copy(fleet["slabel"]), ["sinsignia"] = Copy(fleet["sinsignia"]), ["rank"] = rank };
			fleet["cursize"] = Num(fleet, "cursize") + 1;
			return Reply(PlayerFields("fleet"), Ephemeral(FleetDetails()));
		}

		JsonArray LeaveFleet()
		{
			Player["fleet"] = new JsonObject { ["id"] = 0, ["slabel"] = "", ["rank"] = "" };
			return Reply(PlayerFields("fleet"));
		}

		JsonObject FleetDetails()
		{
			var fleet = Find((JsonArray)Social["fleets"], Num(Player["fleet"], "id"));
			var o = (JsonObject)Copy(fleet) ?? new JsonObject { ["id"] = 0 };
			o["rank"] = Copy(Player["fleet"]["rank"]);
			return o;
		}

		JsonArray FleetMembers()
		{
			var members = (JsonArray)Copy(Social["fleet_members"]);
			if (Num(Player["fleet"], "id") != 0) members.Add(new JsonObject { ["dbid"] = Copy(Player["dbid"]), ["display_name"] = Copy(Char["display_name"]), ["pid"] = Id(Player), ["rank"] = Copy(Player["fleet"]["rank"]), ["crew_avatar"] = Copy(Char["crew_avatar"]) });
			return members;
		}

		void RemoveMember(int dbid)
		{
			var members = (JsonArray)Social["fleet_members"];
			members.Remove(members.FirstOrDefault(m => Num(m, "dbid") == dbid));
		}

		JsonArray SetRank(int dbid, string rank)
		{
			var member = ((JsonArray)Social["fleet_members"]).FirstOrDefault(m => Num(m, "dbid") == dbid);
			if (member != null) member["rank"] = rank;
			return Reply(Ephemeral(new JsonObject { ["fleet"] = new JsonObject { ["members"] = FleetMembers() } }));
		}

		JsonArray Travel(string place)
		{
			var row = List((JsonObject)Char["navmap"], "places").OfType<JsonObject>().FirstOrDefault(p => (string)p["symbol"] == place);
			if (row == null) return Error("no_place");
			row["visited"] = true;
			Char["location"] = new JsonObject { ["system"] = Copy(row["system"]), ["place"] = place };
			Char["destination"] = Copy(Char["location"]);
			return Reply(Update("character", new JsonObject { ["id"] = Id(Char), ["location"] = Copy(Char["location"]), ["destination"] = Copy(Char["destination"]) }),
				Update("character", new JsonObject { ["id"] = Id(Char), ["navmap"] = new JsonObject { ["places"] = new JsonArray(Copy(row)) } }));
		}

		/// <summary>A quest row of a mission as the quest readers take it (polymorphic by quest_type).</summary>
		static JsonObject QuestBody(JsonNode row, string status) => new JsonObject {
			["id"] = Id(row), ["symbol"] = Copy(row["symbol"]), ["name"] = Copy(row["name"]), ["action"] = Copy(row["action"]), ["quest_type"] = Copy(row["quest_type"]),
			["status"] = status, ["place"] = "luna", ["mastery_levels"] = Copy(row["mastery_levels"]) ?? new JsonArray(),
		};

		JsonObject QuestOf(int questId)
		{
			var row = List(Char, "accepted_missions").SelectMany(m => (JsonArray)m["quests"]).FirstOrDefault(q => Id(q) == questId);
			return row == null ? new JsonObject { ["id"] = questId } : QuestBody(row, "Started");
		}

		/// <summary>Completes a quest with a plain win: one more star, the mission's loot and xp.</summary>
		JsonArray CompleteQuest(int questId)
		{
			var mission = List(Char, "accepted_missions").OfType<JsonObject>().FirstOrDefault(m => ((JsonArray)m["quests"]).Any(q => Id(q) == questId));
			if (mission == null) return Reply(Ephemeral(new JsonObject { ["rewards"] = new JsonObject { ["loot"] = new JsonArray() } }));
			mission["stars_earned"] = Math.Min(Num(mission, "stars_earned") + 1, Num(mission, "total_stars"));
			var quests = (JsonArray)mission["quests"];
			var next = quests.SkipWhile(q => Id(q) != questId).Skip(1).FirstOrDefault();
			if (next != null) next["locked"] = false;
			if (next == null) mission["state"] = "Completed";
			mission["current_quest"] = next == null ? null : QuestBody(next, "Unstarted");
			Char["xp"] = Num(Char, "xp") + Num(mission, "character_xp_reward");
			return Rewarded((JsonArray)Copy(mission["loot_rewards"]), Update("mission", mission), CharFields("xp", Num(Char, "xp")));
		}

		JsonObject Battle(int questId)
		{
			var ship = List(Char, "ships").OfType<JsonObject>().FirstOrDefault(s => Id(s) == Num(Char, "current_ship_id"));
			var enemy = Social["pvp_opponents"][0];
			JsonObject Unit(JsonNode s) => new JsonObject { ["model"] = Copy(s["model"]) ?? "ship_scout", ["max_shields"] = Num(s, "shields"), ["max_hull"] = Num(s, "hull"), ["seed"] = 1,
				["attack"] = Num(s, "attack"), ["attacks_per_second"] = Copy(s["attacks_per_second"]), ["shield_regen"] = Num(s, "shield_regen"), ["crit_chance"] = Num(s, "crit_chance"),
				["crit_bonus"] = Num(s, "crit_bonus"), ["accuracy"] = Num(s, "accuracy"), ["evasion"] = Num(s, "evasion"), ["actions"] = new JsonArray() };
			return new JsonObject { ["player"] = Unit(ship), ["enemy"] = Unit(enemy), ["quest_id"] = questId, ["opponent_name"] = Copy(enemy["name"]), ["time_limit"] = 60,
				["config"] = new JsonObject { ["sigmoid_midpoint"] = 100, ["sigmoid_steepness"] = 0.1, ["condensed_to_raw"] = Copy(Doc("config")["ship"]["condensed_to_raw"]), ["crit_chance_curve"] = new JsonArray(0, 10, 20) } };
		}

		JsonObject League() => new JsonObject {
			["id"] = 1, ["name"] = "Ensign League", ["size"] = 3, ["state"] = "Active", ["relegates_in"] = 86400, ["rewards"] = new JsonArray(),
			["player"] = new JsonObject { ["rank"] = 2, ["league_id"] = 1, ["league_name"] = "Ensign League" },
			["rankings"] = new JsonArray(((JsonArray)Social["leaderboard"]).Select(e => (JsonNode)new JsonObject {
				["id"] = Copy(e["pid"]), ["rank"] = Copy(e["rank"]), ["level"] = 5, ["name"] = Copy(e["display_name"]), ["wins"] = Num(e, "score") / 10, ["score"] = Copy(e["score"]),
				["league_id"] = 1, ["league_name"] = "Ensign League" }).ToArray()),
		};

		JsonObject Shuttle(int shuttleId) => List(Char, "shuttle_adventures").SelectMany(a => (JsonArray)a["shuttles"]).OfType<JsonObject>().FirstOrDefault(s => Id(s) == shuttleId)
			?? throw new Refused("no_shuttle");

		JsonObject AdventureOf(JsonObject shuttle) => List(Char, "shuttle_adventures").OfType<JsonObject>().First(a => ((JsonArray)a["shuttles"]).Contains(shuttle));

		/// <summary>shuttle/start: a revealed shuttle, a free bay, an idle crew member in each slot (crew_ids[] in slot order, 0
		/// for an empty one), and the consumable when one is given (ItemSlotControl sends its archetype id) or required.</summary>
		JsonArray StartShuttle(int shuttleId, int[] crewIds, int consumable)
		{
			var shuttle = Shuttle(shuttleId);
			var adventure = AdventureOf(shuttle);
			var slots = (JsonArray)shuttle["slots"];
			if ((string)shuttle["state"] != "Revealed") return Error("shuttle_busy");
			var flying = List(Char, "shuttle_adventures").SelectMany(a => (JsonArray)a["shuttles"]).Count(s => (string)s["state"] == "InProcess");
			if (flying >= Num(Char, "shuttle_bays")) return Error("no_free_bay");
			if (crewIds.Length != slots.Count || crewIds.Any(id => id == 0) || crewIds.Distinct().Count() != crewIds.Length) return Error("empty_crew_slot");
			var crew = crewIds.Select(CrewById).ToList();
			if (crew.Any(c => (string)c["active_status"] is string status && status != "Idle")) return Error("crew_busy");
			JsonObject used = null;
			if (consumable != 0 || adventure["consumable_required"]?.GetValue<bool>() == true) {
				var item = List(Char, "items").OfType<JsonObject>().FirstOrDefault(i => (Id(i) == consumable || Num(i, "archetype_id") == consumable)
					&& ((JsonArray)adventure["consumables"] ?? new JsonArray()).Any(a => Id(a) == Num(i, "archetype_id")));
				if (item == null) return Error("no_consumable");
				used = UseItem(Id(item), 1);
			}
			for (int i = 0; i < crew.Count; i++) {
				crew[i]["active_status"] = "OnShuttle";
				crew[i]["active_id"] = shuttleId;
				crew[i]["active_index"] = i;
			}
			shuttle["state"] = "InProcess";
			_user.ShuttleEnds[shuttleId] = DateTime.UtcNow.AddSeconds(Num(adventure, "completes_in_seconds"));
			shuttle["expires_in"] = Num(adventure, "completes_in_seconds");
			return Reply(new[] { Update("shuttle", shuttle), used }.Concat(crew.Select(c => Update("crew", c))).ToArray());
		}

		/// <summary>A shuttle as of now: a flight whose time is up is Completed. Collecting (collect true) a completed one pays
		/// its rewards with a plain success, frees its crew and reveals the mission again.</summary>
		JsonArray ShuttleState(int shuttleId, string state, bool? collect)
		{
			var shuttle = Shuttle(shuttleId);
			if (state != null) shuttle["state"] = state;
			if ((string)shuttle["state"] == "InProcess" && _user.ShuttleEnds.TryGetValue(shuttleId, out var end) && end <= DateTime.UtcNow) {
				shuttle["state"] = "Completed";
				shuttle["expires_in"] = 0;
				_user.ShuttleEnds.Remove(shuttleId);
			}
			if (collect == null) return Reply(Update("shuttle", shuttle));
			if ((string)shuttle["state"] != "Completed") return Error("not_completed");
			var crew = List(Char, "crew").OfType<JsonObject>().Where(c => (string)c["active_status"] == "OnShuttle" && Num(c, "active_id") == shuttleId).ToList();
			foreach (var c in crew) {
				c["active_status"] = "Idle";
				c["active_id"] = 0;
			}
			shuttle["state"] = "Revealed";
			shuttle["expires_in"] = 86400;
			var o = Rewarded((JsonArray)Copy(shuttle["rewards"]), new[] { Update("shuttle", shuttle) }.Concat(crew.Select(c => Update("crew", c))).ToArray());
			o[o.Count - 1]["shuttle_results"] = new JsonObject { ["success"] = true, ["message"] = "The shuttle came home.", ["crew"] = new JsonArray(crew.Select(c => (JsonNode)Id(c)).ToArray()) };
			return o;
		}
	}
}
