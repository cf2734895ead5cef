/*
 * Names a star system and a place within it. The Find methods resolve those names against the
 * current character's nav map on every call. FindMapFile uses FindPlace's result directly, so the
 * place must exist in that map.
 */
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;
using Fleet;
using UnityEngine;

public class Location : ISerializable
{
	public string system;
	public string place;

	public void Serialize( IStreamSerializer s ) {
		s.Serialize( "system", ref system );
		s.Serialize( "place", ref place );
	}

	public string FindMapFile() {
		return FindPlace().clientAsset.mapFile;
	}

	public List<NavMap.Place> FindNeighborPlaces() {
		return Account.Instance.character.navMap.GetPlacesForSystem( system );
	}

	public NavMap.System FindSystem() {
		return Account.Instance.character.navMap.FindSystem( system );
	}

	public NavMap.Place FindPlace() {
		return Account.Instance.character.navMap.FindPlace( place );
	}
}
