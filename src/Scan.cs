/*
 * Describes a scan by name, description and the quest, mission and place it was given in, read and
 * written through the shared stream serializer; ScanResults carries one inside a reward response.
 */
using EnumEx;
using UnityEngine;
using static NetMsg;
using static JsonSerializable;

public class Scan : ISerializable {
	public class ScanResults : Rewards.EphemeralResponse {
		public Scan scan;
		
		public override void Serialize(IStreamSerializer s) {
			// Base reward fields are handled first, then the scan under the "scan" key.
			base.Serialize(s);
			s.Serialize<Scan>("scan", ref scan);
		}
	}
	
	public string name;
	public string description;
	public int questGiven;
	public int missionGiven;
	public string placeGiven;
	
	public Scan() {

	}
		
	public void Serialize(IStreamSerializer s) {
		s.Serialize("name", ref name);
		s.Serialize("description", ref description);
		s.Serialize("quest_given", ref questGiven);
		s.Serialize("given_mission", ref missionGiven);
		s.Serialize("place_given", ref placeGiven);
	}
}
