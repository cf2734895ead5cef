/*
 * Fleet reply models that a JSON stream serializer fills by key. Each Serialize call binds one
 * field to its server key through a ref, so the same method serves for reading. Member lists
 * arrive nested under a "fleet" object, which is why GetFleetMembersResponse wraps
 * InnerFleetMembersResponse instead of holding the list itself.
 */
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;
using UnityEngine;
using IStreamSerializer = JsonSerializable.IStreamSerializer;

namespace Fleet {
	public class FleetBattleDetails : ISerializable {
		public long id;
		public string state;
		public string scenario;
		public int timer;
		public FleetBattleTasking friendlyTasking;
		public FleetBattleTasking enemyTasking;
		public List<LayoutPosition> offenseBuffs;

		public void Serialize(IStreamSerializer s) {
			s.Serialize("id", ref id);
			s.Serialize("state", ref state);
			s.Serialize("scenario", ref scenario);
			s.Serialize("timer", ref timer);
			// The JSON keys "friendly" and "enemy" differ from the field names, and the key is
			// what has to match the server.
			s.Serialize<FleetBattleTasking>("friendly", ref friendlyTasking);
			s.Serialize<FleetBattleTasking>("enemy", ref enemyTasking);
			s.SerializeList<List<LayoutPosition>>("o_buffs", ref offenseBuffs);
		}
	}

	public class SearchFleetResponse : ISerializable {
		public List<FleetDetails> fleets;

		public void Serialize( IStreamSerializer s ) {
			s.SerializeList("fleets", ref this.fleets);
		}
	}

	/// <summary>
	/// Reads exactly the keys FleetDetails reads, since the override only calls the base.
	/// </summary>
	public class GetFleetDetailsResponse : FleetDetails {
		public override void Serialize( IStreamSerializer s ) {
			base.Serialize( s );
		}
	}

	public class InnerFleetMembersResponse : ISerializable {
		public List<FleetMember> members;

		public void Serialize(IStreamSerializer s) {
			s.SerializeList<List<FleetMember>>("members", ref this.members);
		}
	}

	public class GetFleetMembersResponse : ISerializable {
		public InnerFleetMembersResponse fleet;

		public void Serialize(IStreamSerializer s) {
			s.Serialize<InnerFleetMembersResponse>("fleet", ref this.fleet);
		}
	}
}
