/*
 * Holds a serializable token definition: its id, symbol, owning faction, source name and the item
 * sources it comes from, registered under the object type name "token".
 */
using System.Collections.Generic;
using static NetMsg;
using static JsonSerializable;

public class Token : RootObject, ISerializable {
	public int id;
	public string symbol;
	public List<ItemSource> sources;
	public int factionId;
	public string sourceName;

	public Token() { }

	public void Serialize(IStreamSerializer s) {
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.SerializeList<List<ItemSource>>("sources", ref sources);
		s.Serialize("faction_id", ref factionId);
		s.Serialize("source_name", ref sourceName);
	}

	public override string GetObjectTypeName() {
		return "token";
	}

	public string GetSourceDescription() {
		var result = string.Empty;
		return result;
	}
}
