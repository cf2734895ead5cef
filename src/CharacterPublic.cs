/*
 * Holds a character's public data and passes it to or from an IStreamSerializer in one Serialize
 * method, whose ref arguments let a single pass write or fill each field.
 */
using UnityEngine;
using System.Collections.Generic;
using static JsonSerializable;

[System.Serializable]
public class CharacterPublic : ISerializable
{
	public int					id;			// Database ID
	public string				display_name = null;// Display Name
	public CrewAvatar			crewAvatar = null;

	public ShipInfo currentShip = null;
	public ShipInfo CurrentShip { get { return currentShip; } }
	
	public int					level = 1;
	public Location				location			= new Location();
	public BattleStations.Roster	battleStations		= new BattleStations.Roster();


	public List<CrewInfo>		crew				= new List<CrewInfo>();					// List of crew the player has with their stats
	
	
	/// <summary>
	/// Each field travels under its string key, not its field name, so renaming a key changes the
	/// stored format.
	/// </summary>
	public void Serialize(IStreamSerializer s)
	{
		s.Serialize("id", ref id);
		s.Serialize("display_name", ref display_name);
		
		s.Serialize("level", ref level);
		s.Serialize("location", ref location);

		s.Serialize("current_ship", ref currentShip);

		s.Serialize("crew_avatar", ref crewAvatar);

		s.SerializeList("crew", ref crew);
	}
}
