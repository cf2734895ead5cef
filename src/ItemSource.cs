/*
 * Describes where an item can be obtained: the kind of source, its id, name and place, and a
 * mastery level. mission and dispute start at -1 before any reading.
 */
using System;
using UnityEngine;
using IStreamSerializer = JsonSerializable.IStreamSerializer;

public sealed class ItemSource : JsonSerializable.ISerializable {
	public enum Type {Conflict, ShuttleToken, ShipBattle}
	public Type type;
	public int id;
	public string name;
	public string place;
	public int mission = -1;
	public int dispute = -1;
	public Quest.MasteryLevel mastery;

	public void Serialize( IStreamSerializer s ) {
		s.SerializeEnum( "type", ref type );
		s.Serialize( "id", ref id );
		s.Serialize( "name", ref name );
		s.Serialize( "place", ref place );
		s.Serialize( "mission", ref mission );
		s.Serialize( "dispute", ref dispute );
		s.SerializeEnum( "mastery", ref mastery );
	}
}
