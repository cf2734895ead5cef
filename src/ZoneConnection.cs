/*
 * A link to a map zone, given as integer coordinates and a display name and read and written by
 * the stream serializer.
 */
using System;
using UnityEngine;
using static NetMsg;
using static JsonSerializable;

[Serializable]
public class ZoneConnection : ISerializable {
	public int xcoord;
	public int ycoord;
	public string display_name;

	public void Serialize(IStreamSerializer s) {
		s.Serialize("xcoord", ref xcoord);
		s.Serialize("ycoord", ref ycoord);
		s.Serialize("display_name", ref display_name);
	}
}
