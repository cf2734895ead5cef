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

		void BuildGameRoutes()
		{
			// LoginMessages.
			Route(r => Reply(Update("player", Player), Update("item_archetype_cache", Doc("archetypes"))), "login/sign_in");
			// Whether the platform user of that dbid has a player (here each account has one from its start).
			Route(r => new JsonObject { ["player_exists"] = _users.Any(u => Num(u.Platform, "id") == r.Int("dbid") && u.Player != null) }, "login/check_player_exists");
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

			// MailboxMessages: a store asked for lists its own mail and its kinds' (SOCIAL.GUILD holds SOCIAL.GUILD.INVITE).
			Route(r => {
				var stores = (r["reasons"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
				var msgs = ((JsonArray)Social["mail"]).Where(m => ForPlayer(m) && (stores.Length == 0 || stores.Any(s => InStore((string)m["store"], s)))).Select(Copy).ToArray();
				return Reply(Ephemeral(new JsonObject { ["msgs"] = new JsonArray(msgs) }));
			}, "mailbox/list_with_body");
			Route(r => Reply(PlayerFields("mailbox")), "mailbox/refresh_counts");
			Route(r => Mail(r.Int("id"), true), "mailbox/accept");
			Route(r => Mail(r.Int("id"), false), "mailbox/deny");

			// FleetMessages: the fleets of social.json and those the players create; a member row names its fleet (fleet_id).
			Route(r => Reply(Ephemeral(new JsonObject { ["fleets"] = new JsonArray(Fleets.Where(f => ((string)f["slabel"]).Contains(r["term"] ?? "", StringComparison.OrdinalIgnoreCase)).Select(Copy).ToArray()) })),
				"fleet/search_fleet");
			Route(r => string.IsNullOrWhiteSpace(r["name"]) ? Error("blank_name") : FleetNamed(r["name"]) != null ? Error("name_taken") : Reply(), "fleet/check_name");
			Route(r => JoinFleet(Find(Fleets, r.Int("id")), "MEMBER"), "fleet/join_fleet");
			Route(r => {
				if (string.IsNullOrWhiteSpace(r["name"])) return Error("blank_name");
				if (FleetNamed(r["name"]) != null) return Error("name_taken");
				var fleet = new JsonObject { ["id"] = ++_nextId, ["slabel"] = r["name"], ["sinsignia"] = new JsonObject { ["file"] = "fleets/" + r["insignia"] },
					["description"] = r["description"] ?? "", ["motd"] = "", ["rlevel"] = 1, ["cursize"] = 0, ["maxsize"] = 30, ["enrollment"] = r["enrollment"] ?? "open" };
				Fleets.Add(fleet);
				return JoinFleet(fleet, "LEADER");
			}, "fleet/create_fleet");
			Route(r => Reply(PlayerFields("fleet"), Ephemeral(FleetDetails())), "fleet/refresh_fleet");
			Route(r => Reply(Ephemeral(new JsonObject { ["fleet"] = new JsonObject { ["members"] = FleetMembers(r.Int("id")) } })), "fleet/get_fleet_members_with_rank");
			Route(r => {
				if (r.Int("dbid") == Num(Player, "dbid")) return LeaveFleet();
				RemoveMember(r.Int("dbid"));
				return Reply(Ephemeral(new JsonObject { ["fleet"] = new JsonObject { ["members"] = FleetMembers(Num(Player["fleet"], "id")) } }));
			}, "fleet/kick_or_leave");
			Route(r => SetRank(r.Int("dbid"), "OFFICER"), "fleet/promote_officer");
			Route(r => SetRank(r.Int("dbid"), "MEMBER"), "fleet/demote_officer");
			Route(r => {
				// The fleet goes, and each of its members is out of it.
				var id = Num(Player["fleet"], "id");
				Fleets.Remove(Find(Fleets, id) ?? throw new Refused("no_fleet"));
				foreach (var m in ((JsonArray)Social["fleet_members"]).Where(m => Num(m, "fleet_id") == id).ToList()) ((JsonArray)Social["fleet_members"]).Remove(m);
				foreach (var u in _users.Where(u => Num(u.Player["fleet"], "id") == id)) u.Player["fleet"] = NoFleet();
				return Reply(PlayerFields("fleet"));
			}, "fleet/disband_fleet");
			// An invite goes to a captain the server knows (by dbid; by e-mail, an account's) who is in no fleet: by dbid he
			// joins the leader's fleet, by e-mail he gets the fleet's invitation in his mail.
			Route(r => {
				var captain = Captains().FirstOrDefault(c => Num(c, "dbid") == r.Int("dbid")) ?? throw new Refused("no_such_player");
				var fleet = Find(Fleets, Num(Player["fleet"], "id")) ?? throw new Refused("no_fleet");
				var user = InNoFleet(Num(captain, "dbid"));
				if (user != null) user.Player["fleet"] = FleetOf(fleet, "MEMBER");
				else ((JsonArray)Social["fleet_members"]).Add(new JsonObject { ["fleet_id"] = Id(fleet), ["dbid"] = Copy(captain["dbid"]), ["display_name"] = Copy(captain["display_name"]),
					["pid"] = Id(captain), ["uid"] = Copy(captain["dbid"]), ["rank"] = "MEMBER" });
				fleet["cursize"] = Num(fleet, "cursize") + 1;
				return Reply(Ephemeral(new JsonObject { ["fleet"] = new JsonObject { ["members"] = FleetMembers(Id(fleet)) } }));
			}, "fleet/invite_by_dbid");
			Route(r => {
				var user = _users.FirstOrDefault(u => Same(u.Platform["email"], r["email"]?.Trim())) ?? throw new Refused("no_such_player");
				var fleet = Find(Fleets, Num(Player["fleet"], "id")) ?? throw new Refused("no_fleet");
				InNoFleet(Num(user.Player, "dbid"));
				((JsonArray)Social["mail"]).Add(new JsonObject { ["giftid"] = ++_nextId, ["name"] = "Fleet invitation", ["fromGt"] = Copy(Player["dbid"]), ["fromScreenName"] = Copy(Char["display_name"]),
					["subject"] = "Join " + fleet["slabel"], ["store"] = "SOCIAL.GUILD.INVITE", ["created"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
					["note"] = $"{Char["display_name"]} invites you to the fleet {fleet["slabel"]}.", ["fleet_id"] = Id(fleet), ["to"] = Copy(user.Player["dbid"]),
					["player"] = new JsonObject { ["id"] = Id(Player), ["dbid"] = Copy(Player["dbid"]), ["display_name"] = Copy(Char["display_name"]), ["crew_avatar"] = Copy(Char["crew_avatar"]) } });
				var counts = user.Player["mailbox"];
				counts["received"] = Num(counts, "received") + 1;
				counts["stores"]["SOCIAL.GUILD"] = Num(counts["stores"], "SOCIAL.GUILD") + 1;
				return Reply(Ephemeral(new JsonObject { ["sent"] = true }));
			}, "fleet/invite_by_email");
			Route(r => {
				var fleet = Find(Fleets, Num(Player["fleet"], "id"));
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
			Route(r => {
				// The chosen crew member of an open pack joins the roster (at the choice's level, under a new id); the pack closes.
				var pack = Find(List(Char, "open_packs"), r.Int("id")) ?? throw new Refused("no_pack");
				var choice = ((JsonArray)pack["choices"]).ElementAtOrDefault(r.Int("index")) ?? throw new Refused("no_choice");
				var crew = (JsonObject)Copy(choice);
				crew.Remove("type");
				crew.Remove("quantity");
				crew["archetype_id"] = Id(choice);
				crew["id"] = ++_nextId;
				if (crew["action"] != null) crew["action"]["crew"] = Id(crew);
				List(Char, "crew").Add(crew);
				List(Char, "open_packs").Remove(pack);
				return Reply(CharFields("crew", new JsonArray(Copy(crew))), DeleteFromChar("open_packs", Id(pack)));
			}, "pack/choose");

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
				Progress("crew_item_equip");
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

			// MissionMessages: navigating sets the destination and arriving the location; a quest plays at its own place; a
			// conflict's results come from the chosen crew's skills against each challenge; completing a quest pays its mastery
			// level's rewards and xp and moves its mission on.
			Route(r => Navigate(r["place"]), "mission/navigate_to_place");
			Route(r => Arrive(r["place"]), "mission/arrive");
			Route(r => Reply(Update("mission", Find(List(Char, "accepted_missions"), r.Int("id")) ?? throw new Refused("no_mission"))), "mission/info");
			Route(r => {
				var (mission, row, _) = QuestRow(r.Int("id"));
				if (mission == null || Id(mission["current_quest"]) != Id(row)) return Error("not_current_quest");
				var played = Played(mission);
				if ((string)row["quest_type"] == "NarrativeQuest") return Reply(played.Concat(QuestCompleted(mission, row, 0, Array.Empty<int>()).Select(Copy)).ToArray());   // its screen is all it has
				mission["current_quest"] = QuestBody(row, "Started");
				return Reply(played.Append(Update("mission", mission)).ToArray());
			}, "mission/start_quest");
			Route(r => StartConflict(r.Int("id"), r.Int("mastery"), r.Ints("crew_ids")), "mission/start_conflict");
			Route(r => ChooseChallenge(r.Int("challenge_id"), r.Int("crew_id")), "mission/choose_challenge");
			Route(r => {
				var conflict = (JsonObject)Char["active_conflict"] ?? throw new Refused("no_conflict");
				conflict["status"] = "Completed";
				return Reply(CharFields("active_conflict", new JsonObject { ["id"] = Id(conflict), ["status"] = "Completed" }));
			}, "mission/resign_conflict");
			Route(r => {
				// The quest, and where the server's conflict of that quest stands (a finished one is over: the next opens the crew selection).
				var conflict = Char["active_conflict"];
				var reply = Reply(Ephemeral(QuestBody(QuestRow(r.Int("id")).Row, "Started")));
				if (Id(conflict) == r.Int("id")) reply.Add(CharFields("active_conflict", new JsonObject { ["id"] = Id(conflict), ["status"] = Copy(conflict["status"]) }));
				return reply;
			}, "mission/conflict_info");
			Route(r => Reply(Ephemeral(QuestBody(QuestRow(r.Int("id")).Row, "Started"))), "ship_battle/replay_description");
			Route(r => {
				var (mission, row, _) = QuestRow(r.Int("id"));
				if ((string)row["quest_type"] != "AnimationQuest" || Id(mission?["current_quest"]) != Id(row)) return Error("not_current_quest");
				return QuestCompleted(mission, row, 0, Array.Empty<int>());
			}, "mission/complete_animation");
			Route(r => Warp(r.Int("id"), r.Int("mastery"), Math.Max(1, r.Int("factor"))), "mission/warp");
			Route(r => RedeemGather(r.Int("id")), "mission/redeem_gather");
			Route(r => CompleteConflict(), "mission/complete_conflict");
			Route(r => CompleteBattle(r["result"]), "ship_battle/complete");
			Route(r => { Char.Remove(BattleKey); return Reply(); }, "ship_battle/resign");


			// ShipBattleMessages, PvpMessages, ScanMessages.
			Route(r => Reply(CharFields("pvp_opponents", new JsonArray(((JsonArray)Social["pvp_opponents"]).Select((o, i) => {
				var c = (JsonObject)Copy(o);
				var rank = RankOf(Id(Captains().FirstOrDefault(p => Same(p["display_name"], (string)o["name"]))));
				c["id"] = i + 2; c["league"] = Copy(rank["league_name"]); c["rank"] = Copy(rank["rank"]);
				return (JsonNode)c;
			}).ToArray()))), "ship_battle/opponents");
			Route(r => StartQuestBattle(r.Int("id"), r.Int("mastery")), "ship_battle/start_for_quest");
			Route(r => {
				// A league opponent (the ids ship_battle/opponents gave), while the day's battles last.
				var opponents = (JsonArray)Social["pvp_opponents"];
				var index = r.Int("id") - 2;
				if (index < 0 || index >= opponents.Count) return Error("no_opponent");
				if (Num(Char, "pvp_battles_today") >= Num(Doc("config")["pvp"], "battles_per_day")) return Error("pvp_limit");
				var battle = Battle("Pvp", 0, 0, opponents[index]);
				Char[BattleKey] = new JsonObject { ["type"] = "Pvp" };
				return Reply(Ephemeral(new JsonObject { ["ship_battle"] = battle }));
			}, "ship_battle/create_for_id");
			Route(r => Reply(Ephemeral(new JsonObject { ["league"] = League(), ["rankings"] = Copy(League()["rankings"]) })), "pvp/league_rankings");
			Route(r => Reply(Ephemeral(new JsonObject { ["rankings"] = Interleague(((JsonArray)Player["friends"]["players"]).Select(f => Num(f, "player_id"))) })), "pvp/friend_rankings");
			Route(r => Reply(Ephemeral(new JsonObject { ["rankings"] = Interleague(FleetMembers(Num(Player["fleet"], "id")).Select(m => Num(m, "pid"))) })), "pvp/fleetmate_rankings");
			Route(r => Reply(CharFields("pvp_rank", RankOf(Id(Player)))), "pvp/player_rank");
			Route(r => Scan(false), "scan/do_scan");
			Route(r => Scan(true), "scan/do_premium_scan");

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
				// Bays stop at the config's max_shuttle_bays; each costs shuttle_bay_cost_growth_percent of the last.
				var settings = Doc("config")["shuttle_adventures"];
				if (Num(Char, "shuttle_bays") >= Num(settings, "max_shuttle_bays")) return Error("shuttle_bay_limit");
				if (!Pay(Char["next_shuttle_bay_cost"])) return Error("insufficient_funds");
				Char["shuttle_bays"] = Num(Char, "shuttle_bays") + 1;
				Char["next_shuttle_bay_cost"]["amount"] = Num(Char["next_shuttle_bay_cost"], "amount") * Math.Max(100, Num(settings, "shuttle_bay_cost_growth_percent")) / 100;
				Char["can_purchase_shuttle_bay"] = Num(Char, "shuttle_bays") < Num(settings, "max_shuttle_bays");
				return Reply(Currencies(), Update("character", Pick(Char, "id", "shuttle_bays", "next_shuttle_bay_cost", "can_purchase_shuttle_bay")));
			}, "shuttle/purchase_shuttle_bay");
			Route(r => {
				// The token's faction mission (the adventure of the token's archetype).
				var token = Find(List(Char, "items"), r.Int("id")) ?? throw new Refused("no_item");
				var adventure = List(Char, "shuttle_adventures").OfType<JsonObject>().FirstOrDefault(a => Num(a, "token_archetype_id") == Num(token, "archetype_id"));
				return Reply(UseItem(r.Int("id"), 1), Ephemeral(new JsonObject { ["shuttle"] = new JsonObject { ["shuttle_id"] = Id(adventure?["shuttles"]?[0]) } }));
			}, "shuttle/redeem_token");
		}

		/// <summary>A player as PlayerPublic reads it. fleet_eligible: in no fleet and at the level that unlocks fleets.</summary>
		JsonObject Inspect(int playerId)
		{
			var unlock = Num(Doc("config")["features_unlock_config"]["feature_unlocks"]["gf_fleets"], "character_unlock_level");
			if (playerId == 0 || playerId == Id(Player)) {
				return new JsonObject { ["id"] = Id(Player), ["dbid"] = Copy(Player["dbid"]), ["character"] = new JsonObject { ["id"] = Id(Char), ["display_name"] = Copy(Char["display_name"]), ["level"] = Copy(Char["level"]) },
					["fleet"] = Copy(Player["fleet"]), ["fleet_eligible"] = Num(Player["fleet"], "id") == 0 && Num(Char, "level") >= unlock, ["pvp_rank"] = RankOf(Id(Player)) };
			}
			var friend = ((JsonArray)Player["friends"]["players"]).Concat((JsonArray)Player["friends"]["blocked"]).FirstOrDefault(f => Num(f, "player_id") == playerId || Num(f, "id") == playerId);
			var captain = Captains().FirstOrDefault(c => Id(c) == playerId);
			var dbid = friend != null ? Num(friend, "id") : captain != null ? Num(captain, "dbid") : 1000 + playerId;
			var name = Copy(friend?["display_name"] ?? captain?["display_name"]) ?? "Captain " + playerId;
			var avatar = friend?["crew_avatar"] ?? captain?["crew_avatar"];
			var level = captain != null ? Num(captain, "level") : 4;
			// The captain's own fleet: the one whose members he is among.
			var own = Fleets.OfType<JsonObject>().FirstOrDefault(f => FleetMembers(Id(f)).Any(m => Num(m, "dbid") == dbid));
			var fleet = own != null ? Pick(own, "id", "slabel", "sinsignia") : new JsonObject { ["id"] = 0 };
			return new JsonObject {
				["id"] = playerId, ["dbid"] = dbid, ["lang"] = "en",
				["character"] = new JsonObject { ["id"] = playerId, ["display_name"] = Copy(name), ["level"] = level, ["crew_avatar"] = Copy(avatar) },
				["display_name"] = Copy(name), ["crew_avatar"] = Copy(avatar),
				["fleet"] = fleet, ["fleet_eligible"] = Num(fleet, "id") == 0 && level >= unlock,
				["pvp_rank"] = RankOf(playerId), ["friend_status"] = FriendStatus(dbid), ["online_status"] = new JsonObject { ["online"] = friend != null && Online(friend), ["lastSeen"] = friend?["last_seen_seconds"] != null ? Num(friend, "last_seen_seconds") : -1 },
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
			var captain = Captains().FirstOrDefault(c => Num(c, "dbid") == dbid);
			if (to != null) ((JsonArray)friends[to]).Add(row ?? new JsonObject { ["id"] = dbid, ["player_id"] = captain != null ? Id(captain) : dbid - 1000,
				["display_name"] = Copy(captain?["display_name"]) ?? "Captain " + dbid, ["crew_avatar"] = Copy(captain?["crew_avatar"]) });
			return Reply(new JsonObject { ["action"] = "replace", ["player"] = new JsonObject { ["id"] = Id(Player), ["friends"] = Copy(friends) } });
		}

		static bool InStore(string store, string asked) => store == asked || store?.StartsWith(asked + ".") == true;

		/// <summary>Accepting mail claims its rewards (or adds the inviting friend, or joins the inviting leader's fleet); both
		/// take it out of the mailbox.</summary>
		JsonArray Mail(int id, bool accept)
		{
			var mail = (JsonArray)Social["mail"];
			var msg = Find2(mail, "giftid", id);
			if (msg == null || !ForPlayer(msg)) return Error("no_mail");
			var store = (string)msg["store"];
			var joined = accept && store == "SOCIAL.GUILD.INVITE" ? JoinFleet(Find(Fleets, Num(msg, "fleet_id")), "MEMBER") : null;
			mail.Remove(msg);
			var counts = Player["mailbox"];
			if (store != "SOCIAL.FRIEND.INVITE") {
				counts["received"] = Math.Max(0, Num(counts, "received") - 1);
				var key = ((JsonObject)counts["stores"])?.Select(p => p.Key).FirstOrDefault(k => InStore(store, k));
				if (key != null) counts["stores"][key] = Math.Max(0, Num(counts["stores"], key) - 1);
			}
			var changes = new[] { PlayerFields("mailbox") };
			if (joined != null) return Reply(changes.Concat(joined).Select(Copy).ToArray());
			if (accept && store == "SOCIAL.FRIEND.INVITE") {
				var p = msg["player"];
				((JsonArray)Player["friends"]["players"]).Add(new JsonObject { ["player_id"] = Id(p), ["id"] = Copy(p["dbid"]), ["display_name"] = Copy(p["display_name"]), ["crew_avatar"] = Copy(p["crew_avatar"]),
					["heartbeat"] = Epoch(DateTime.UtcNow), ["last_seen_seconds"] = 0 });
				return Reply(changes.Append(PlayerFields("friends")).ToArray());
			}
			return accept ? Rewarded((JsonArray)Copy(msg["rewardDetails"]?["rewards"]), changes) : Reply(changes);
		}

		/// <summary>The player's mail: the mailbox's, but for mail to another captain ("to": his dbid).</summary>
		bool ForPlayer(JsonNode msg) => msg["to"] == null || Num(msg, "to") == Num(Player, "dbid");

		static JsonObject Find2(JsonArray list, string key, int id) => list.OfType<JsonObject>().FirstOrDefault(o => Num(o, key) == id);

		JsonArray JoinFleet(JsonObject fleet, string rank)
		{
			if (fleet == null || Num(Player["fleet"], "id") != 0) return Error(fleet == null ? "no_fleet" : "in_fleet");
			Player["fleet"] = FleetOf(fleet, rank);
			fleet["cursize"] = Num(fleet, "cursize") + 1;
			return Reply(PlayerFields("fleet"), Ephemeral(FleetDetails()));
		}

		JsonArray LeaveFleet()
		{
			var fleet = Find(Fleets, Num(Player["fleet"], "id"));
			if (fleet != null) fleet["cursize"] = Math.Max(0, Num(fleet, "cursize") - 1);
			Player["fleet"] = NoFleet();
			return Reply(PlayerFields("fleet"));
		}

		JsonObject FleetDetails()
		{
			var fleet = Find(Fleets, Num(Player["fleet"], "id"));
			var o = (JsonObject)Copy(fleet) ?? new JsonObject { ["id"] = 0 };
			o["rank"] = Copy(Player["fleet"]["rank"]);
			return o;
		}

		JsonArray Fleets => (JsonArray)Social["fleets"];

		JsonObject FleetNamed(string name) => Fleets.OfType<JsonObject>().FirstOrDefault(f => Same(f["slabel"], name?.Trim()));

		/// <summary>The members of a fleet: its rows of social.json, and the accounts' players in it.</summary>
		JsonArray FleetMembers(int fleetId)
		{
			var members = new JsonArray(((JsonArray)Social["fleet_members"]).Where(m => Num(m, "fleet_id") == fleetId).Select(Copy).ToArray());
			foreach (var p in _users.Select(u => u.Player).Where(p => fleetId != 0 && Num(p["fleet"], "id") == fleetId)) {
				members.Add(new JsonObject { ["dbid"] = Copy(p["dbid"]), ["display_name"] = Copy(p["character"]["display_name"]), ["pid"] = Id(p), ["rank"] = Copy(p["fleet"]["rank"]), ["crew_avatar"] = Copy(p["character"]["crew_avatar"]) });
			}
			return members;
		}

		/// <summary>The row of the player's fleet for that member: his row of social.json, or his player's fleet.</summary>
		JsonObject MemberRow(int dbid)
		{
			var id = Num(Player["fleet"], "id");
			return id == 0 ? null : ((JsonArray)Social["fleet_members"]).OfType<JsonObject>().FirstOrDefault(m => Num(m, "dbid") == dbid && Num(m, "fleet_id") == id)
				?? (JsonObject)_users.Select(u => u.Player).FirstOrDefault(p => Num(p, "dbid") == dbid && Num(p["fleet"], "id") == id)?["fleet"];
		}

		/// <summary>Refuses a captain who is in a fleet (in_fleet); answers his account, when he has one.</summary>
		User InNoFleet(int dbid)
		{
			var user = _users.FirstOrDefault(u => Num(u.Player, "dbid") == dbid);
			if (((JsonArray)Social["fleet_members"]).Any(m => Num(m, "dbid") == dbid) || Num(user?.Player["fleet"], "id") != 0) throw new Refused("in_fleet");
			return user;
		}

		static JsonObject FleetOf(JsonNode fleet, string rank) => new JsonObject { ["id"] = Id(fleet), ["slabel"] = Copy(fleet["slabel"]), ["sinsignia"] = Copy(fleet["sinsignia"]), ["rank"] = rank };

		static JsonObject NoFleet() => new JsonObject { ["id"] = 0, ["slabel"] = "", ["rank"] = "" };

		void RemoveMember(int dbid)
		{
			var row = MemberRow(dbid);
			if (row == null) return;
			var fleet = Find(Fleets, Num(Player["fleet"], "id"));
			fleet["cursize"] = Math.Max(0, Num(fleet, "cursize") - 1);
			if (!((JsonArray)Social["fleet_members"]).Remove(row)) _users.First(u => Num(u.Player, "dbid") == dbid).Player["fleet"] = NoFleet();
		}

		JsonArray SetRank(int dbid, string rank)
		{
			var member = MemberRow(dbid);
			if (member != null) member["rank"] = rank;
			return Reply(Ephemeral(new JsonObject { ["fleet"] = new JsonObject { ["members"] = FleetMembers(Num(Player["fleet"], "id")) } }));
		}

		// ---- travel ----

		JsonObject PlaceRow(string place) => List((JsonObject)Char["navmap"], "places").OfType<JsonObject>().FirstOrDefault(p => (string)p["symbol"] == place);

		/// <summary>mission/navigate_to_place: the ship heads for the place. The client warps to another system and then
		/// arrives; within the system it moves at once (SectorMapPanel's local travel) and sends no arrive, so there the
		/// location moves with the destination (the client sets its own); DBENGINE.LOCATIONUPDATE waits until the client asks
		/// for the place's map to load its scene (bundles/), so that the game asks for the place's players once it is up.</summary>
		JsonArray Navigate(string place)
		{
			var row = PlaceRow(place) ?? throw new Refused("no_place");
			Char["destination"] = new JsonObject { ["system"] = Copy(row["system"]), ["place"] = place };
			var reply = Reply(Update("character", new JsonObject { ["id"] = Id(Char), ["destination"] = Copy(Char["destination"]) }));
			if ((string)row["system"] == (string)Char["location"]?["system"]) {
				Char["location"] = Copy(Char["destination"]);
				row["visited"] = true;
				_arriving[$"map_{row["client_asset"]["system"]}_{row["client_asset"]["place"]}"] = Player;
				reply.Add(Update("character", new JsonObject { ["id"] = Id(Char), ["navmap"] = new JsonObject { ["places"] = new JsonArray(Copy(row)) } }));
			}
			return reply;
		}

		/// <summary>mission/arrive: the ship reaches its destination, which becomes its location (the destination is not sent
		/// again: the client has cleared its own, and a new one would start another trip); DBENGINE.LOCATIONUPDATE on the
		/// player's channel has the client ask for the location's players again.</summary>
		JsonArray Arrive(string place)
		{
			if ((string)Char["destination"]?["place"] != place) return Error("not_destination");
			var row = PlaceRow(place) ?? throw new Refused("no_place");
			row["visited"] = true;
			Char["location"] = Copy(Char["destination"]);
			Notice(Player, "DBENGINE.LOCATIONUPDATE", null, Array.Empty<string>());
			return Reply(Update("character", new JsonObject { ["id"] = Id(Char), ["location"] = Copy(Char["location"]), ["navmap"] = new JsonObject { ["places"] = new JsonArray(Copy(row)) } }));
		}

		// ---- quests ----

		/// <summary>A quest of the mission is played: the mission starts, if unstarted, and so does its dispute (the one it is the
		/// first mission or a resolution mission of), as dispute/accept does; answers their changes.</summary>
		JsonObject[] Played(JsonObject mission) =>
			new[] { StartMission(Id(mission)), StartDisputes(d => Num(d, "first_mission") == Id(mission) || Id(d) == Num(mission, "dispute_id")) };

		/// <summary>The character's disputes that match and are not started start; answers them as the character's changed rows
		/// (a dispute's own update would not reach the character's: Dispute keeps no instance for NetMsg).</summary>
		JsonObject StartDisputes(Func<JsonObject, bool> match)
		{
			var disputes = List(Char, "disputes").OfType<JsonObject>().Where(d => d["started"]?.GetValue<bool>() != true && match(d)).ToList();
			foreach (var dispute in disputes) dispute["started"] = true;
			return disputes.Count == 0 ? null : CharFields("disputes", new JsonArray(disputes.Select(Copy).ToArray()));
		}

		/// <summary>A quest's row (its whole definition, typed by quest_type) in a mission of the character, or as an event's stage.</summary>
		(JsonObject Mission, JsonObject Row, JsonObject Event) QuestRow(int questId)
		{
			foreach (var mission in List(Char, "accepted_missions").OfType<JsonObject>()) {
				var row = Find((JsonArray)mission["quests"], questId);
				if (row != null) return (mission, row, null);
			}
			foreach (var e in List(Char, "events").OfType<JsonObject>()) {
				var stage = ((JsonArray)e["stages"] ?? new JsonArray()).FirstOrDefault(s => Id(s["quest"]) == questId);
				if (stage != null) return (null, (JsonObject)stage["quest"], e);
			}
			throw new Refused("no_quest");
		}

		/// <summary>A quest as the quest readers take it (Quest.QuestFactory by quest_type): its row with a status.</summary>
		static JsonObject QuestBody(JsonNode row, string status)
		{
			var o = (JsonObject)Copy(row);
			o["status"] = status;
			return o;
		}

		static JsonObject Mastery(JsonNode row, int mastery) =>
			(JsonObject)((JsonArray)row["mastery_levels"])?.ElementAtOrDefault(mastery) ?? throw new Refused("no_mastery");

		static bool Done(JsonNode mastery) => Num(mastery["progress"], "goal_progress") >= Math.Max(1, Num(mastery["progress"], "goals"));

		/// <summary>A quest may be played at a mastery level that is unlocked, of a quest that is unlocked, at its place (a warp plays it from anywhere).</summary>
		JsonObject Playable(JsonNode row, int mastery, bool here = true)
		{
			var level = Mastery(row, mastery);
			if (row["locked"]?.GetValue<bool>() == true || level["locked"]?.GetValue<bool>() == true) throw new Refused("quest_locked");
			if (here && row["place"] != null && (string)row["place"] != (string)Char["location"]?["place"]) throw new Refused("not_at_place");
			return level;
		}

		/// <summary>A quest won at a mastery level: the level's progress and the next level's lock, its rewards (and the given
		/// loot) with the character's and the crew's xp, and, when it was its mission's current quest, the mission moves to
		/// the next quest (the current one is deleted, which completes the client's quest object).</summary>
		JsonArray QuestCompleted(JsonObject mission, JsonObject row, int mastery, int[] crewIds, JsonArray extraLoot = null, JsonObject extra = null)
		{
			var level = Mastery(row, mastery);
			var progress = (JsonObject)(level["progress"] ??= new JsonObject { ["goal_progress"] = 0, ["goals"] = 1 });
			var before = Copy(progress);
			progress["goal_progress"] = Math.Min(Math.Max(1, Num(progress, "goals")), Num(progress, "goal_progress") + 1);
			var response = new JsonObject { ["progress"] = new JsonObject { ["level"] = mastery, ["before"] = before, ["after"] = Copy(progress) } };
			var next = ((JsonArray)row["mastery_levels"]).ElementAtOrDefault(mastery + 1);
			if (Done(level) && next != null && next["locked"]?.GetValue<bool>() == true) {
				next["locked"] = false;
				response["mastery_unlocked"] = mastery + 1;
			}
			var changes = new List<JsonObject>();
			if (mission != null) {
				if (Id(mission["current_quest"]) == Id(row)) {
					var following = ((JsonArray)mission["quests"]).SkipWhile(q => Id(q) != Id(row)).Skip(1).FirstOrDefault();
					changes.Add(new JsonObject { ["action"] = "delete", ["mission"] = new JsonObject { ["id"] = Id(mission), ["current_quest"] = new JsonObject { ["id"] = Id(row) } } });
					if (following != null) following["locked"] = false;
					mission["current_quest"] = following == null ? null : QuestBody(following, "Unstarted");
					if (following == null) mission["state"] = "Completed";
				}
				var stars = ((JsonArray)mission["quests"]).Sum(q => ((JsonArray)q["mastery_levels"] ?? new JsonArray()).Count(Done));
				mission["stars_earned"] = Math.Min(stars, Num(mission, "total_stars"));
				changes.Add(Update("mission", mission));
			}
			var loot = (JsonArray)Copy(level["rewards"]) ?? new JsonArray();
			foreach (var reward in extraLoot ?? new JsonArray()) loot.Add(Copy(reward));
			var characterXp = level["character_xp"] != null ? Num(level, "character_xp") : Num(mission, "character_xp_reward");
			return WithXp(Rewarded(loot, changes.ToArray()), characterXp, Num(level, "crew_xp"), crewIds, response, extra);
		}

		/// <summary>Adds xp to a rewards reply: the character's and each crew member's, each level passed raising the level
		/// (Character.Serialize flags the level-up the rewards screen shows), and the reply's rewards name them.</summary>
		JsonArray WithXp(JsonArray reply, int characterXp, int crewXp, int[] crewIds, params JsonObject[] fields)
		{
			var ephemeral = (JsonObject)reply[reply.Count - 1];
			var rewards = (JsonObject)ephemeral["rewards"];
			var changes = new List<JsonObject>();
			if (characterXp > 0) {
				GainXp(Char, characterXp);
				changes.Add(Update("character", Pick(Char, "id", "level", "xp", "xp_for_current_level", "xp_for_next_level")));
			}
			rewards["character_xp"] = characterXp;
			var crewRows = new JsonArray();
			foreach (var crew in crewIds.Where(id => id != 0).Select(CrewById)) {
				if (crewXp <= 0) break;
				GainXp(crew, crewXp);
				changes.Add(Update("crew", Pick(crew, "id", "level", "xp", "xp_for_current_level", "xp_for_next_level")));
				crewRows.Add(new JsonObject { ["crew_id"] = Id(crew), ["xp"] = crewXp });
			}
			rewards["crew_xp"] = crewRows;
			foreach (var field in fields.Where(f => f != null).SelectMany(f => f.ToList())) ephemeral[field.Key] = Copy(field.Value);
			foreach (var change in changes) reply.Insert(reply.Count - 1, change);
			return reply;
		}

		static JsonObject Pick(JsonObject o, params string[] keys) => new JsonObject(keys.Where(o.ContainsKey).Select(k => KeyValuePair.Create(k, Copy(o[k]))));

		/// <summary>xp toward the next level's threshold; each threshold passed is a level, the one after it a span of
		/// xp_span_growth_percent of the last one further on (up to max_level).</summary>
		void GainXp(JsonObject who, int xp)
		{
			who["xp"] = Num(who, "xp") + xp;
			var growth = Math.Max(100, Num(Doc("config")["levels"], "xp_span_growth_percent"));
			while (Num(who, "xp") >= Num(who, "xp_for_next_level") && Num(who, "xp_for_next_level") > 0 && (who["max_level"] == null || Num(who, "level") < Num(who, "max_level"))) {
				int current = Num(who, "xp_for_current_level"), next = Num(who, "xp_for_next_level");
				who["level"] = Num(who, "level") + 1;
				if (who != Char) Progress("crew_level_up");
				who["xp_for_current_level"] = next;
				who["xp_for_next_level"] = next + Math.Max(1, (next - current) * growth / 100);
			}
		}

		/// <summary>Replay energy (Character.ReplayEnergy): the overflow above the max, else one unit per rate seconds since
		/// the basis, up to the max. Spending moves the overflow or the basis (a negative cost, a reward's energy, adds to
		/// the balance); false when the balance is short.</summary>
		bool SpendEnergy(int cost, List<JsonObject> changes)
		{
			if (cost == 0) return true;
			var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			Char["replay_energy_basis_at"] ??= now - Num(Char, "seconds_from_replay_energy_basis");
			long basis = Char["replay_energy_basis_at"].GetValue<long>();
			int max = Num(Char, "replay_energy_max"), rate = Math.Max(1, Num(Char, "replay_energy_rate")), overflow = Num(Char, "replay_energy_overflow");
			var balance = overflow > 0 ? max + overflow : (int)Math.Min(max, (now - basis) / rate);
			if (balance < cost) return false;
			var left = balance - cost;
			Char["replay_energy_overflow"] = Math.Max(0, left - max);
			if (left <= max) Char["replay_energy_basis_at"] = now - (long)left * rate;
			Char["seconds_from_replay_energy_basis"] = now - Char["replay_energy_basis_at"].GetValue<long>();
			changes.Add(Update("character", Pick(Char, "id", "replay_energy_overflow", "seconds_from_replay_energy_basis")));
			return true;
		}

		/// <summary>daily_activity/complete on the free-energy row (category energy_boost_window): inside one of the character's
		/// boost_windows ([start, end] in seconds from UTC midnight, as Character.ReplayEnergy reads them; the last, from 86400,
		/// is the next day's first, so that one is always ahead) and not yet claimed in it, pays the window's reward; the row
		/// stays, and seconds_from_last_boost_claim 0 tells the client.</summary>
		JsonArray ClaimBoost()
		{
			var now = DateTime.UtcNow;
			var second = (int)now.TimeOfDay.TotalSeconds;
			var window = List(Char, "boost_windows").FirstOrDefault(w => w["window"][0].GetValue<int>() < second && second <= w["window"][1].GetValue<int>()) ?? throw new Refused("no_boost_window");
			if (_user.BoostClaimed > now.Date.AddSeconds(window["window"][0].GetValue<int>())) return Error("already_claimed");
			_user.BoostClaimed = now;
			Char["seconds_from_last_boost_claim"] = 0;
			return Rewarded(new JsonArray(Copy(window["reward"])), CharFields("seconds_from_last_boost_claim", 0));
		}

		/// <summary>mission/warp: a quest whose mastery level is done, won again factor times at once for its energy.</summary>
		JsonArray Warp(int questId, int mastery, int factor)
		{
			var (mission, row, _) = QuestRow(questId);
			var level = Playable(row, mastery, false);
			if (!Done(level)) return Error("warp_locked");
			var changes = new List<JsonObject>();
			if (!SpendEnergy(Num(level, "energy_cost") * factor, changes)) return Error("insufficient_funds");
			var loot = new JsonArray(((JsonArray)level["rewards"] ?? new JsonArray()).Select(reward => {
				var o = (JsonObject)Copy(reward);
				o["quantity"] = Num(reward, "quantity") * factor;
				return (JsonNode)o;
			}).ToArray());
			var characterXp = level["character_xp"] != null ? Num(level, "character_xp") : Num(mission, "character_xp_reward");
			return WithXp(Rewarded(loot, changes.ToArray()), characterXp * factor, 0, Array.Empty<int>());
		}

		/// <summary>mission/redeem_gather: at one of its destinations, with every demand met, the demanded items leave the
		/// inventory and the quest is won.</summary>
		JsonArray RedeemGather(int questId)
		{
			var (mission, row, _) = QuestRow(questId);
			if ((string)row["quest_type"] != "GatherQuest" || Id(mission?["current_quest"]) != Id(row)) return Error("not_current_quest");
			if (!((JsonArray)row["destinations"]).Any(d => (string)d["place"] == (string)Char["location"]?["place"])) return Error("not_at_destination");
			var items = List(Char, "items").OfType<JsonObject>().ToList();
			foreach (var demand in (JsonArray)row["demands"]) {
				if (items.Where(i => Num(i, "archetype_id") == Num(demand, "archetype_id")).Sum(i => Num(i, "quantity")) < Num(demand, "count")) return Error("demands_not_met");
			}
			var used = new List<JsonObject>();
			foreach (var demand in (JsonArray)row["demands"]) {
				var left = Num(demand, "count");
				foreach (var item in items.Where(i => Num(i, "archetype_id") == Num(demand, "archetype_id"))) {
					var take = Math.Min(left, Num(item, "quantity"));
					if (take > 0) used.Add(UseItem(Id(item), take));
					left -= take;
				}
			}
			var reply = QuestCompleted(mission, row, 0, Array.Empty<int>());
			for (int i = 0; i < used.Count; i++) reply.Insert(i, used[i]);
			return reply;
		}

		// ---- conflicts ----

		/// <summary>mission/start_conflict: the quest's conflict at a mastery level (its difficulty_percent of each challenge's
		/// difficulty) with the chosen crew: each idle, one meeting the crew requirements, the energy paid. The last
		/// conflict is deleted first so the client reads this one into a new ConflictProgress.</summary>
		JsonArray StartConflict(int questId, int mastery, int[] crewIds)
		{
			var (mission, row, _) = QuestRow(questId);
			if ((string)row["quest_type"] != "ConflictQuest") return Error("not_a_conflict");
			var level = Playable(row, mastery);
			if (crewIds.Length == 0 || crewIds.Contains(0) || crewIds.Distinct().Count() != crewIds.Length) return Error("empty_crew_slot");
			var crew = crewIds.Select(CrewById).ToList();
			if (crew.Any(c => c["active_status"] != null && (string)c["active_status"] != "Idle")) return Error("crew_busy");
			var needs = row["crew_requirements"];
			bool Meets(JsonObject c) => (needs?["skill"] == null || (string)needs["skill"] == "none" || Num(c["skills"]?[(string)needs["skill"]], "core") >= Num(needs, "skill_value"))
				&& (needs?["trait"] == null || ((JsonArray)c["traits"]).Any(t => (string)t == (string)needs["trait"]));
			if (!crew.Any(Meets)) return Error("crew_requirements");
			var changes = new List<JsonObject>();
			if (!SpendEnergy(Num(level, "energy_cost"), changes)) return Error("insufficient_funds");
			row["crew"] = new JsonArray(crewIds.Select(i => (JsonNode)i).ToArray());   // the quest keeps the crew it was started with, slot by slot
			changes.AddRange(Played(mission));
			var old = Char["active_conflict"];
			if (old != null) changes.Insert(0, new JsonObject { ["action"] = "delete", ["character"] = new JsonObject { ["id"] = Id(Char), ["active_conflict"] = new JsonObject { ["id"] = Id(old) } } });
			var percent = level["difficulty_percent"] != null ? Num(level, "difficulty_percent") : 100;
			var challenges = (JsonArray)Copy(row["challenges"]);
			foreach (var challenge in challenges.OfType<JsonObject>()) {
				challenge["difficulty"] = Num(challenge, "difficulty") * percent / 100;
				if (challenge["critical"] != null) challenge["critical"]["claimed"] = Jackpot(level, Id(challenge))?["claimed"]?.GetValue<bool>() ?? false;
			}
			Char["active_conflict"] = new JsonObject {
				["id"] = questId, ["title"] = Copy(row["name"]), ["crew"] = Copy(row["crew"]), ["mastery"] = mastery,
				["stages"] = Copy(row["stages"]), ["starting_challenge_id"] = Copy(row["starting_challenge_id"]), ["challenges"] = challenges,
				["star_background"] = row["star_background"]?.GetValue<bool>() ?? false, ["material_bundle"] = Copy(row["material_bundle"]),
				["status"] = "Started", ["results"] = new JsonArray(new JsonObject { ["id"] = Copy(row["starting_challenge_id"]), ["crew"] = 0 }), ["text"] = Copy(row["description"]), ["tired_crew_id"] = 0,
				["difficulty_modifiers"] = new JsonObject(), ["pending_rewards"] = new JsonObject { ["loot"] = new JsonArray(), ["crew_xp"] = new JsonArray() },
			};
			changes.Add(CharFields("active_conflict", Char["active_conflict"]));
			return Reply(changes.ToArray());
		}

		static JsonObject Jackpot(JsonNode level, int challengeId) => ((JsonArray)level["jackpots"] ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault(j => Id(j) == challengeId);

		/// <summary>mission/choose_challenge: a crew member of the conflict takes the next challenge (the starting one, then a
		/// child of the last), which its locks allow. Competency: the crew's core skill in the challenge's skill (else its
		/// lowest, times untrained_skill_coefficient; the crew who took the last challenge is tired, times
		/// tired_crew_coefficient) plus its trait bonuses plus a roll in the skill's range; at least the difficulty succeeds,
		/// at least the critical threshold above it is critical and claims the mastery level's unclaimed jackpot. After the
		/// last challenge of the path the conflict has Succeeded when every challenge did, else Failed.</summary>
		JsonArray ChooseChallenge(int challengeId, int crewId)
		{
			var conflict = (JsonObject)Char["active_conflict"];
			if (conflict == null || (string)conflict["status"] != "Started") return Error("no_conflict");
			var challenges = ((JsonArray)conflict["challenges"]).OfType<JsonObject>().ToList();
			var results = (JsonArray)conflict["results"];
			var taken = results.Where(x => Num(x, "crew") != 0).ToList();   // the open challenge has crew 0 until it is taken
			var last = taken.Count == 0 ? null : challenges.First(c => Id(c) == Id(taken[taken.Count - 1]));
			var allowed = last == null ? new[] { Num(conflict, "starting_challenge_id") } : ((JsonArray)last["children"]).Select(n => n.GetValue<int>()).ToArray();
			var challenge = challenges.FirstOrDefault(c => Id(c) == challengeId);
			if (challenge == null || !allowed.Contains(challengeId)) return Error("challenge_not_open");
			if (!((JsonArray)conflict["crew"]).Any(n => n.GetValue<int>() == crewId)) return Error("not_in_conflict");
			var crew = CrewById(crewId);
			var traits = ((JsonArray)crew["traits"]).Select(t => (string)t).ToList();
			foreach (var lockRow in (JsonArray)challenge["locks"] ?? new JsonArray()) {
				if (lockRow["trait"] != null && !traits.Contains((string)lockRow["trait"])) return Error("challenge_locked");
				if (lockRow["success_on_node_id"] != null && results.FirstOrDefault(x => Id(x) == Num(lockRow, "success_on_node_id"))?["success"]?.GetValue<bool>() != true) return Error("challenge_locked");
			}

			var config = Doc("config")["conflict"];
			var skills = (JsonObject)crew["skills"];
			var skill = skills[(string)challenge["skill"]] ?? skills.Select(p => p.Value).OrderBy(v => Num(v, "core")).First();
			var factor = skills[(string)challenge["skill"]] != null ? 1.0 : (double)config["untrained_skill_coefficient"];
			if (crewId == Num(conflict, "tired_crew_id")) factor *= (double)config["tired_crew_coefficient"];
			int core = (int)(Num(skill, "core") * factor), min = (int)(Num(skill, "range_min") * factor), max = (int)(Num(skill, "range_max") * factor);
			var bonuses = new JsonArray(((JsonObject)challenge["trait_bonuses"] ?? new JsonObject()).Where(b => traits.Contains(b.Key)).Select(b => (JsonNode)new JsonObject {
				["type"] = "Trait", ["name"] = Copy(Doc("config")["trait_names"]?[b.Key]) ?? b.Key, ["value"] = b.Value.GetValue<int>() }).ToArray());
			var roll = _rolls.Next(min, max + 1);
			var competency = core + bonuses.Sum(b => Num(b, "value")) + roll;
			var difficulty = Num(challenge, "difficulty") + Num(conflict["difficulty_modifiers"], challengeId.ToString());
			var success = competency >= difficulty;
			var critical = success && challenge["critical"] != null && competency >= difficulty + Num(challenge["critical"], "threshold");

			var loot = success ? (JsonArray)Copy(challenge["loot"]) ?? new JsonArray() : new JsonArray();
			var jackpot = critical ? Jackpot(Mastery(QuestRow(Id(conflict)).Row, Num(conflict, "mastery")), challengeId) : null;
			var claimed = jackpot != null && jackpot["claimed"]?.GetValue<bool>() != true;
			if (claimed) {
				jackpot["claimed"] = true;
				challenge["critical"]["claimed"] = true;
				foreach (var reward in (JsonArray)jackpot["reward"] ?? new JsonArray()) loot.Add(Copy(reward));
			}
			foreach (var reward in loot) ((JsonArray)conflict["pending_rewards"]["loot"]).Add(Copy(reward));
			foreach (var open in results.Except(taken).ToList()) results.Remove(open);
			results.Add(new JsonObject {
				["id"] = challengeId, ["crew"] = crewId, ["competency"] = competency, ["competency_bonus"] = roll, ["min_competency_bonus"] = min, ["max_competency_bonus"] = max,
				["bonuses_applied"] = bonuses, ["success"] = success, ["critical_success"] = critical, ["jackpot_claimed"] = claimed,
				["text"] = Copy(challenge[success ? "success_text" : "failure_text"]) ?? (success ? "Success." : "Failure."), ["rewards"] = new JsonObject { ["loot"] = loot },
			});
			conflict["tired_crew_id"] = crewId;
			if (((JsonArray)challenge["children"]).Count == 0) {
				var won = results.All(x => x["success"].GetValue<bool>());
				var row = QuestRow(Id(conflict)).Row;
				conflict["status"] = won ? "Succeeded" : "Failed";
				conflict["text"] = Copy(row[won ? "success_text" : "failure_text"]) ?? Copy(row["description"]);
			}
			return Reply(CharFields("active_conflict", conflict));
		}

		readonly Random _rolls = new Random();

		/// <summary>mission/complete_conflict: a conflict that Succeeded wins its quest at its mastery level, with what its
		/// challenges earned and the jackpots' progress; one that Failed pays nothing. Either is over (status Completed on
		/// the server; the reply leaves the client's Succeeded or Failed for ConflictPanel to read).</summary>
		JsonArray CompleteConflict()
		{
			var conflict = (JsonObject)Char["active_conflict"];
			var status = (string)conflict?["status"];
			if (status != "Succeeded" && status != "Failed") return Error("conflict_not_over");
			conflict["status"] = "Completed";
			if (status == "Failed") return Reply(Ephemeral(new JsonObject { ["rewards"] = new JsonObject { ["loot"] = new JsonArray() } }));
			Progress("conflict");
			var (mission, row, _) = QuestRow(Id(conflict));
			var mastery = Num(conflict, "mastery");
			var jackpots = ((JsonArray)Mastery(row, mastery)["jackpots"] ?? new JsonArray()).ToList();
			var claimedBefore = jackpots.Count(j => j["claimed"]?.GetValue<bool>() == true) - ((JsonArray)conflict["results"]).Count(x => x["jackpot_claimed"]?.GetValue<bool>() == true);
			var jackpotProgress = new JsonObject { ["level"] = mastery,
				["before"] = new JsonObject { ["goal_progress"] = claimedBefore, ["goals"] = jackpots.Count },
				["after"] = new JsonObject { ["goal_progress"] = jackpots.Count(j => j["claimed"]?.GetValue<bool>() == true), ["goals"] = jackpots.Count } };
			var crewIds = ((JsonArray)conflict["crew"]).Select(n => n.GetValue<int>()).ToArray();
			return QuestCompleted(mission, row, mastery, crewIds, (JsonArray)conflict["pending_rewards"]["loot"], new JsonObject { ["jackpot_progress"] = jackpotProgress });
		}

		// ---- ship battles ----

		/// <summary>Where the battle in progress lives on the character (the server's own: Character reads no such key).</summary>
		const string BattleKey = "ship_battle_in_progress";

		/// <summary>ship_battle/start_for_quest: a ship battle quest of a mission at an unlocked mastery level, against that
		/// level's opponent, for its energy.</summary>
		JsonArray StartQuestBattle(int questId, int mastery)
		{
			var (mission, row, e) = QuestRow(questId);
			if ((string)row["quest_type"] != "ShipBattleQuest" || e != null) return Error("not_a_ship_battle");
			var level = Playable(row, mastery);
			var changes = new List<JsonObject>();
			if (!SpendEnergy(Num(level, "energy_cost"), changes)) return Error("insufficient_funds");
			Char[BattleKey] = new JsonObject { ["type"] = "Quest", ["quest_id"] = questId, ["mastery"] = mastery };
			changes.AddRange(Played(mission));
			changes.Add(Ephemeral(new JsonObject { ["ship_battle"] = Battle("Quest", questId, 0, level["opponent"]) }));
			return Reply(changes.ToArray());
		}

		/// <summary>ship_battle/complete: the client fought the battle out and sends its result ("player_won", "enemy_won",
		/// "timeout"). A won quest battle wins its quest with the battle stations' crew; a won event stage adds its
		/// victory points and opens the next stage; a league battle counts toward the day's battles.</summary>
		JsonArray CompleteBattle(string result)
		{
			var battle = (JsonObject)Char[BattleKey] ?? throw new Refused("no_battle");
			Char.Remove(BattleKey);
			var won = result == "player_won";
			if (won) Progress((string)battle["type"] == "Pvp" ? "pvp_battle" : "ship_battle");
			var stations = List(Char, "crew").Where(c => (string)c["passive_status"] == "InBattleStation").Select(Id).ToArray();
			switch ((string)battle["type"]) {
			case "Quest": {
				if (!won) return Reply();
				var (mission, row, _) = QuestRow(Num(battle, "quest_id"));
				return QuestCompleted(mission, row, Num(battle, "mastery"), stations);
			}
			case "Event": {
				var e = List(Char, "events").OfType<JsonObject>().First(o => Id(o) == Num(battle, "event_id"));
				if (!won) return Reply(CharFields("events", new JsonArray(Copy(e))));
				var stages = (JsonArray)e["stages"];
				var index = Num(e["stage"], "index");
				var stage = stages[index];
				e["victory_points"] = Num(e, "victory_points") + Num(stage, "victory_points");
				if (index + 1 < stages.Count) {
					e["stage"] = Stage(stages, index + 1);
					e["status"] = "StageReady";
				} else {
					e["status"] = "Complete";
				}
				var level = Mastery(stage["quest"], 0);
				return WithXp(Rewarded((JsonArray)Copy(level["rewards"]), CharFields("events", new JsonArray(Copy(e)))), Num(level, "character_xp"), Num(level, "crew_xp"), stations);
			}
			default: {
				Char["pvp_battles_today"] = Num(Char, "pvp_battles_today") + 1;
				if (won) {
					// The win's score goes to the player's entry of the league (a new one for a player not on it), which is ranked again.
					var board = (JsonArray)Social["leaderboard"];
					var entry = board.FirstOrDefault(e => Num(e, "pid") == Id(Player));
					if (entry == null) board.Add(entry = new JsonObject { ["gamer_tag"] = Copy(Player["dbid"]), ["display_name"] = Copy(Char["display_name"]), ["pid"] = Id(Player), ["uid"] = Copy(Player["dbid"]) });
					entry["score"] = Num(entry, "score") + 10;
				}
				var reply = Rewarded(new JsonArray(new JsonObject { ["type"] = "currency", ["id"] = 1, ["symbol"] = "nonpremium", ["name"] = "Credits", ["quantity"] = won ? 100 : 20 }),
					CharFields("pvp_battles_today", Num(Char, "pvp_battles_today")), CharFields("pvp_rank", RankOf(Id(Player))));
				reply[reply.Count - 1]["pvp"] = new JsonObject { ["won"] = won, ["base_score"] = won ? 10 : 0, ["bonus_score"] = 0 };
				return reply;
			}
			}
		}

		/// <summary>An event's stage as GameEvent.ShipBattleStage reads it, from the event's stages.</summary>
		static JsonObject Stage(JsonArray stages, int index) => new JsonObject {
			["index"] = index, ["hull"] = Copy(stages[index]["hull"]), ["shields"] = Copy(stages[index]["shields"]), ["restore_cost"] = Copy(stages[index]["restore_cost"]),
			["quest"] = QuestBody(stages[index]["quest"], "Started") };

		/// <summary>A battle as NewShipBattle.Battle reads it: the current ship (with its battle stations' crew bonuses and
		/// actions) against the opponent. Stats keep the data's units but for the crit bonus, a percent in the data and basis
		/// points to ShipBattleUnit; the crit chance curve (config ship_battle) maps the crit chance to basis points.</summary>
		JsonObject Battle(string type, int questId, int contextId, JsonNode enemy)
		{
			var ship = List(Char, "ships").OfType<JsonObject>().FirstOrDefault(s => Id(s) == Num(Char, "current_ship_id")) ?? throw new Refused("no_ship");
			var stations = List(Char, "crew").Where(c => (string)c["passive_status"] == "InBattleStation").ToList();
			JsonObject Stats(JsonNode s) => new JsonObject { ["attack"] = Num(s, "attack"), ["attacks_per_second"] = Copy(s?["attacks_per_second"]) ?? 0, ["shield_regen"] = Num(s, "shield_regen"),
				["crit_chance"] = Num(s, "crit_chance"), ["crit_bonus"] = 100 * Num(s, "crit_bonus"), ["accuracy"] = Num(s, "accuracy"), ["evasion"] = Num(s, "evasion") };
			var bonuses = Stats(null);
			foreach (var key in new[] { "accuracy", "evasion", "crit_chance", "crit_bonus" }) {
				bonuses[key] = stations.Sum(c => Num(c["ship_battle"], key)) * (key == "crit_bonus" ? 100 : 1);
			}
			var actions = ((JsonArray)ship["actions"] ?? new JsonArray()).Select(Copy).Concat(stations.Where(c => c["action"] != null).Select(c => {
				var action = (JsonObject)Copy(c["action"]);
				action["crew"] = Id(c);
				return (JsonNode)action;
			})).ToArray();
			JsonObject Unit(JsonNode s) => new JsonObject { ["model"] = Copy(s["model"]) ?? "ship_scout", ["max_shields"] = Num(s, "shields"), ["max_hull"] = Num(s, "hull"),
				["seed"] = _rolls.Next(1, int.MaxValue), ["stats"] = Stats(s) };
			var player = Unit(ship);
			player["bonuses"] = bonuses;
			player["actions"] = new JsonArray(actions);
			var settings = Doc("config")["ship_battle"];
			return new JsonObject { ["player"] = player, ["enemy"] = Unit(enemy), ["type"] = type, ["quest_id"] = questId, ["context_id"] = contextId,
				["opponent_name"] = Copy(enemy["name"]), ["opponent_icon"] = Copy(enemy["icon"]), ["time_limit"] = Copy(settings["time_limit"]), ["background_battles"] = new JsonArray(),
				["config"] = new JsonObject { ["sigmoid_midpoint"] = Copy(settings["sigmoid_midpoint"]), ["sigmoid_steepness"] = Copy(settings["sigmoid_steepness"]),
					["condensed_to_raw"] = Copy(Doc("config")["ship"]["condensed_to_raw"]), ["crit_chance_curve"] = Copy(settings["crit_chance_curve"]) } };
		}

		// ---- scans ----

		/// <summary>scan/do_scan, scan/do_premium_scan: a scan of the current place finds what its row's scan holds, then
		/// cools down (config scans cooldown_seconds). A premium scan speeds a cooling one up for one PremiumPurchasable per
		/// speedup_seconds_per_currency_unit left (ScansConfig.PredictSpeedupCost), at most the VIP level's
		/// scan_speedups_per_day a day (-1: no limit), counted in scan_speedups_today.</summary>
		JsonArray Scan(bool premium)
		{
			var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			var left = Math.Max(0, (Char["scan_ready_at"]?.GetValue<long>() ?? 0) - now);
			var changes = new List<JsonObject>();
			if (left > 0) {
				if (!premium) return Error("scan_cooling_down");
				var limits = (JsonArray)Doc("config")["vip"]["values"]["scan_speedups_per_day"];
				var limit = limits == null ? -1 : limits[Math.Min(Num(Player, "vip_level"), limits.Count - 1)].GetValue<int>();
				if (limit >= 0 && Num(Char, "scan_speedups_today") >= limit) return Error("scan_speedup_limit");
				var unit = Math.Max(1, Num(Doc("config")["scans"], "speedup_seconds_per_currency_unit"));
				if (!Pay(new JsonObject { ["currency"] = "PremiumPurchasable", ["amount"] = (int)Math.Ceiling((double)left / unit) })) return Error("insufficient_funds");
				Char["scan_speedups_today"] = Num(Char, "scan_speedups_today") + 1;
			}
			var place = PlaceRow((string)Char["location"]?["place"]);
			var scan = place?["scan"] ?? throw new Refused("nothing_to_scan");
			var cooldown = Num(Doc("config")["scans"], "cooldown_seconds");
			Char["scan_ready_at"] = now + cooldown;
			Char["seconds_to_scan_cooldown"] = cooldown;
			changes.Add(Update("character", Pick(Char, "id", "seconds_to_scan_cooldown", "scan_speedups_today")));
			Progress("scan");
			var reply = Rewarded((JsonArray)Copy(scan["loot"]), changes.ToArray());
			reply[reply.Count - 1]["scan"] = new JsonObject { ["name"] = Copy(scan["name"]), ["description"] = Copy(scan["description"]) };
			return reply;
		}

		/// <summary>The league: its captains ranked by score, each at its captain's level; "player" is the player's own entry (none for a player not on it).</summary>
		JsonObject League()
		{
			var rankings = ((JsonArray)Social["leaderboard"]).OrderByDescending(e => Num(e, "score")).Select((e, i) => {
				var captain = Captains().FirstOrDefault(c => Num(c, "dbid") == Num(e, "gamer_tag"));   // as he is named now
				return new JsonObject { ["id"] = Copy(e["pid"]), ["rank"] = i + 1, ["level"] = Num(captain, "level"), ["name"] = Copy(captain?["display_name"] ?? e["display_name"]),
					["wins"] = Num(e, "score") / 10, ["score"] = Copy(e["score"]), ["league_id"] = 1, ["league_name"] = "Ensign League" };
			}).ToList();
			var player = rankings.FirstOrDefault(e => Num(e, "id") == Id(Player));
			var league = new JsonObject {
				["id"] = 1, ["name"] = "Ensign League", ["size"] = rankings.Count, ["state"] = "Active", ["relegates_in"] = 86400, ["rewards"] = new JsonArray(),
				["rankings"] = new JsonArray(rankings.ToArray()),
			};
			if (player != null) league["player"] = Copy(player);
			return league;
		}

		/// <summary>A captain's place in the leagues as PlayerRank reads it: his rank in the league's rankings, else (rank 0,
		/// unranked) his own league of social.json or the player's.</summary>
		JsonObject RankOf(int playerId)
		{
			var league = League();
			var row = ((JsonArray)league["rankings"]).FirstOrDefault(e => Num(e, "id") == playerId);
			var own = (row == null ? Captains().FirstOrDefault(c => Id(c) == playerId)?["league"] : null) ?? league;
			return new JsonObject { ["rank"] = Num(row, "rank"), ["league_id"] = Num(own, "id"), ["league_name"] = Copy(own["name"]) };
		}

		/// <summary>Captains of every league (friends, fleetmates) with the player, best score first: each in its own league, the
		/// player's (its leaderboard) or the captain's "league" of social.json.</summary>
		JsonArray Interleague(IEnumerable<int> playerIds)
		{
			var league = League();
			return new JsonArray(playerIds.Append(Id(Player)).Distinct().Select(id => {
				var row = (JsonObject)Copy(((JsonArray)league["rankings"]).FirstOrDefault(e => Num(e, "id") == id));
				if (row != null) return row;
				var captain = Captains().FirstOrDefault(c => Id(c) == id);
				var own = captain?["league"] ?? new JsonObject { ["id"] = Copy(league["id"]), ["name"] = Copy(league["name"]) };
				return new JsonObject { ["id"] = id, ["level"] = Num(captain, "level"), ["name"] = Copy(captain?["display_name"]), ["wins"] = Num(own, "score") / 10,
					["score"] = Num(own, "score"), ["league_id"] = Num(own, "id"), ["league_name"] = Copy(own["name"]) };
			}).OrderByDescending(e => Num(e, "score")).Select((e, i) => { e["rank"] = i + 1; return (JsonNode)e; }).ToArray());
		}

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
			Progress("shuttle_adventure");
			_user.ShuttleEnds[shuttleId] = DateTime.UtcNow.AddSeconds(Num(adventure, "completes_in_seconds"));
			shuttle["expires_in"] = Num(adventure, "completes_in_seconds");
			return Reply(new[] { Update("shuttle", shuttle), used }.Concat(crew.Select(c => Update("crew", c))).ToArray());
		}

		/// <summary>A shuttle as of now: a flight whose time is up is Completed, its timer gone (-1: CompletionPoller asks again
		/// of a shuttle whose timer has run out). Collecting (collect true) a completed one pays
		/// its rewards with a plain success, frees its crew and reveals the mission again.</summary>
		JsonArray ShuttleState(int shuttleId, string state, bool? collect)
		{
			var shuttle = Shuttle(shuttleId);
			if (state != null) shuttle["state"] = state;
			if ((string)shuttle["state"] == "InProcess" && _user.ShuttleEnds.TryGetValue(shuttleId, out var end) && end <= DateTime.UtcNow) {
				shuttle["state"] = "Completed";
				shuttle["expires_in"] = -1;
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
