/*
 * Data shapes for ship schematics: each schematic pairs an id, icon and cost with the full
 * ShipInfo stats it yields, and the response wraps an array of them read under the "schematics"
 * key.
 */
using static NetMsg;
using UnityEngine;
using static JsonSerializable;

public class ShipSchematicInfo : ISerializable {
	public int id;
	public ImageRef icon;
	public int cost;
	public ShipInfo ship;

	public ShipSchematicInfo() {}

	public virtual void Serialize(IStreamSerializer s) {
		s.Serialize("id", ref id);
		s.Serialize<ImageRef>("icon", ref icon);
		s.Serialize("cost", ref cost);
		s.Serialize<ShipInfo>("ship", ref ship);
	}
}

public class ShipSchematicsResponse : ISerializable {
	public ShipSchematicInfo[] schematics;

	public ShipSchematicsResponse() {}

	public virtual void Serialize(IStreamSerializer s) {
		s.SerializeArray<ShipSchematicInfo>("schematics", ref schematics);
	}
}
