/*
 * Describes one call-to-action marker on the navigation map, pointing at a dispute, mission,
 * quest, shuttle adventure or game event by type and external id. Each constructor derives a
 * display state and map position from its source object, while Serialize carries only id, type,
 * external id and the visited flag.
 */
using static JsonSerializable;

public class NavMapCallToAction : NetMsg.RootObject, ISerializable {
	public int id;
	public int externalId;

	public enum ExternalType {
		dispute,
		mission,
		quest,
		shuttle,
		gameEvent,
		NO_TYPE,
	}
	public ExternalType externalType;
	public bool visited;

	// Helper stuff derived from other objects passed to the constructors.  We store it here because we don't want their collectors sending it to the server.
	public MapCallToActionPrefab.State state;
	public UnityEngine.Vector2 position;

	/// <summary>
	/// Leaves externalType at its first value, dispute, until Serialize fills it.
	/// </summary>
	public NavMapCallToAction() { }

	public NavMapCallToAction(Dispute dispute) {
		this.externalType = ExternalType.dispute;
		this.state = MapCallToActionPrefab.State.InProgress;
		position = dispute.marker;
		externalId = dispute.id;
	}
	public NavMapCallToAction(Mission mission) {
		this.externalType = ExternalType.mission;
		// Only an unstarted mission shows as New; the started, completed and unknown states all
		// show as InProgress.
		this.state = mission.state == Mission.State.Unstarted ? MapCallToActionPrefab.State.New : MapCallToActionPrefab.State.InProgress;
		position = mission.marker;
		externalId = mission.id;
	}
	public NavMapCallToAction(Quest quest) {
		this.externalType = ExternalType.quest;
		this.state = quest.status == Quest.Status.Unstarted ? MapCallToActionPrefab.State.New : MapCallToActionPrefab.State.InProgress;
		// Position comes from the system's x and y. The place must exist, and if it has no system
		// the position stays at zero.
		NavMap.Place place = quest.FindPlace();
		NavMap.System system = place.FindSystem();
		if (system != null) {
			position = new UnityEngine.Vector2(system.x, system.y);
		}
		externalId = quest.id;
	}
	public NavMapCallToAction(ShuttleAdventure adventure) {
		this.externalType = ExternalType.shuttle;
		this.state = MapCallToActionPrefab.State.InProgress;
		position = new UnityEngine.Vector2(adventure.x,adventure.y);
		externalId = adventure.id;
	}
	public NavMapCallToAction(GameEvent evt) {
		this.externalType = ExternalType.gameEvent;
		// An event at stage index 0 shows as New, and any later stage shows as InProgress.
		this.state = evt.stage.index > 0 ? MapCallToActionPrefab.State.InProgress : MapCallToActionPrefab.State.New;
		position = new UnityEngine.Vector2(evt.marker.x, evt.marker.y);
		externalId = evt.id;
	}

	
	public void Serialize(IStreamSerializer s) {
		s.Serialize ("id", ref id);
		s.SerializeEnum<ExternalType>("external_type", ref externalType);
		s.Serialize("external_id", ref externalId);
		s.Serialize("visited", ref visited);
		AfterLoad();
	}
    
	public override string GetObjectTypeName() {
		return "navmap_pois";
	}

	public void Visit() {
		// Only the first visit flips the flag and sends a notification change; later calls do
		// nothing.
		if (!visited) {
			visited = true;
			CallToActionManager.DispatchNotificationChange();
		}
	}
}
