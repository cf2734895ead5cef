/*
 * Client model of the player's fleet and related server data. FleetInfo reads the fields it shares
 * with FleetDetails through innerSerialize, then raises OnFleetLoaded and updates the notification
 * chat. FleetDetails adds description, chat channels, size and battle order but does not run those
 * post-load steps. The static Notify methods take string battle and member ids, convert them to
 * longs, and forward them to the events of the account's current FleetInfo.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;
using JsonSerializableGenerators;
using UnityEngine;

namespace Fleet
{
	public class FleetInfo : ISerializable
	{
		public long fleetID;
		public string fleetName;
		public ImageRef fleetInsignia;
		public string rank;
		/// <summary>
		/// Stays zero until a battle id is read under batid.
		/// </summary>
		public long battleId = 0;

		public event Action OnFleetLoaded;
		public event Action<long> OnNotifyFleetBattle;
		public event Action<long, long> OnNotifyFleetBattleFriendly;

		public static void NotifyFleetBattle(string battleIdStr)
		{
			// Convert.ToInt64 throws FormatException for text that is not a whole number.
			long battleId = Convert.ToInt64(battleIdStr);
			Debug.Log("XXX Got fleet battle notification for " + battleId);
			
			// Events go to the account's current fleet instance, so handlers must subscribe there.
			FleetInfo fleet = Account.Instance.fleetInfo;
			if (fleet.OnNotifyFleetBattle != null) {
				fleet.OnNotifyFleetBattle(battleId);
			}
		}

		public static void NotifyFleetBattleFriendly(string battleIdStr, string memberIdStr)
		{
			long battleId = Convert.ToInt64(battleIdStr);
			// Both ids are converted before either is used, so a bad member id stops the
			// notification even when the battle id is valid.
			long memberId = Convert.ToInt64(memberIdStr);
			Debug.Log("XXX Got friendly fleet battle notification for " + memberId + " in battle " + battleId);
			
			FleetInfo fleet = Account.Instance.fleetInfo;
			if (fleet.OnNotifyFleetBattleFriendly != null) {
				fleet.OnNotifyFleetBattleFriendly(battleId, memberId);
			}
		}

		// Used by both the list and details classes.
		protected void innerSerialize(IStreamSerializer s)
		{
			// The server's short keys slabel, sinsignia and batid map to name, insignia and
			// battleId.
			s.Serialize("id", ref fleetID);
			s.Serialize("slabel", ref fleetName);
			s.Serialize("sinsignia", ref fleetInsignia);
			s.Serialize("rank", ref rank);
			s.Serialize("batid", ref battleId);
		}
		
		public virtual void Serialize(IStreamSerializer s)
		{
			innerSerialize(s);

			if(OnFleetLoaded != null)
			{
				OnFleetLoaded();
			}

			// The chat refresh runs after listeners have seen the new fleet data.
			GameNotificationChat.Chat.Update();
		}
	}

	public class FleetChannels : ISerializable
	{
		public string all;
		public string officers;

		public void Serialize(IStreamSerializer s)
		{
			// Channel names arrive under the one-letter keys a and o.
			s.Serialize("a", ref this.all);
			s.Serialize("o", ref this.officers);
		}
	}

	public class FleetDetails : FleetInfo
	{
		public string desc;
		public string motd;
		// Used for chat
		public FleetChannels channels;
		public int level;
		public int size;
		public int maxSize;
		public long created;
		public string enrollmentState;
		/// <summary>
		/// Battle order, read from the frob key.
		/// </summary>
		public FleetFrOB frob;

		/// <summary>
		/// Replaces the base Serialize without calling it, so loading details raises no
		/// OnFleetLoaded and does no chat update.
		/// </summary>
		public override void Serialize(IStreamSerializer s)
		{
			innerSerialize(s);
			
			s.Serialize("description", ref desc);
			s.Serialize("motd", ref motd);
			s.Serialize("chatchannels", ref this.channels);
			s.Serialize("rlevel", ref level);
			s.Serialize("cursize", ref size);
			s.Serialize("maxsize", ref maxSize);
			s.Serialize("created", ref created);
			s.Serialize("enrollment", ref enrollmentState);
			s.Serialize("frob", ref frob);
		}
	}

	public class FleetMember : ISerializable
	{
		public long dbid;
		public string displayName;
		public int playerId;
		public int userId;
		public string rank;
		public CrewAvatar crewAvatar;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("dbid", ref dbid);
			s.Serialize("display_name", ref displayName);
			s.Serialize("pid", ref playerId);
			s.Serialize("uid", ref userId);
			s.Serialize("rank", ref rank);
			s.Serialize("crew_avatar", ref crewAvatar);
		}
	}

	public class FleetError : ISerializable
	{
		public int code;

		public void Serialize(IStreamSerializer s)
		{
			// Only the numeric code is read, from ecode.
			s.Serialize("ecode", ref code);
		}
	}

	// The fleet's battle order: its units and battles.
	public class FleetFrOB : ISerializable
	{
		public List<FleetUnit> units;
		public List<FleetBattleSummary> battles;

		public void Serialize(IStreamSerializer s)
		{
			s.SerializeList("units", ref units);
			s.SerializeList("battles", ref battles);
		}
	}

	public class FleetUnit : ISerializable
	{
		public Int64 memberId;
		public string displayName;
		public Int64 battleId;
		public int slot;
		public int score;
		public string status;
		public Ship ship;

		public void Serialize(IStreamSerializer s)
		{
			// The id key holds the member's id.
			s.Serialize("id", ref memberId);
			s.Serialize("display_name", ref displayName);
			s.Serialize("batid", ref battleId);
			s.Serialize("slot", ref slot);
			s.Serialize("score", ref score);
			s.Serialize("status", ref status);
			s.Serialize("ship", ref this.ship);
		}
	}

	public class FleetBattleSummary : ISerializable
	{
		public Int64 id;
		public string state;

		public void Serialize(IStreamSerializer s)
		{
			s.Serialize("id", ref id);
			s.Serialize("state", ref state);
		}
	}

	public class FleetBattleTasking : ISerializable
	{
		public string layout;
		public int score;
		public List<FleetUnit> units;

		public void Serialize(IStreamSerializer s)
		{
			// Pairs a layout name and a score with the units read from the units list.
			s.Serialize("layout", ref layout);
			s.Serialize("score", ref score);
			s.SerializeList("units", ref units);
		}
	}
}
