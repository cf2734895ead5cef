/*
 * Holds the client's map of places and systems as read from the server, and answers lookups over
 * them. Place and System each serialize their own fields. NavMap.Serialize reads both lists, then
 * raises OnPlacesChanged or OnSystemsChanged only while loading and only for a list the serializer
 * reports as changed. Lookups are linear scans by symbol, and Place.FindSystem goes through the
 * account character's navMap rather than the NavMap that holds the place.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;

public class NavMap : NetMsg.RootObject, ISerializable {
	public List<global::NavMap.Place> places = new List<global::NavMap.Place>();
	public List<global::NavMap.System> systems = new List<global::NavMap.System>();
	public List<global::NavMap.Faction> factions = new List<global::NavMap.Faction>();

	public event Action OnPlacesChanged; 
	public event Action OnSystemsChanged; 

	public class Place : ISerializable {
		public int id;
		public string symbol;
		public string displayName;
		public string system;
		public ClientAsset clientAsset;
		public bool visited;

		public sealed class ClientAsset : ISerializable {
			public string system;
			public string place;
			public string mapFile;
			public string mapImage;

			public void Serialize(IStreamSerializer s) {
				s.Serialize("system", ref system);
				s.Serialize("place", ref place);
				// Both names are rebuilt from system and place on every pass and are never read
				// from the stream; for system "a" and place "b" they become "map_a_b" and
				// "map/a/b".
				mapFile = string.Format("map_{0}_{1}", system, place);
				mapImage = string.Format("map/{0}/{1}", system, place);
			}
		}

		public void Serialize(IStreamSerializer s) {
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("display_name", ref displayName);
			s.Serialize("system", ref system);
			s.Serialize("client_asset", ref clientAsset);
			s.Serialize("visited", ref visited);
		}

		/// <summary>
		/// Looks the system up in the character's own navMap, so it needs
		/// Account.Instance.character to be set.
		/// </summary>
		public global::NavMap.System FindSystem() {
			return Account.Instance.character.navMap.FindSystem(system);
		}

		/// <summary>
		/// Reads through clientAsset, so it needs client_asset to have been present when the place
		/// was loaded.
		/// </summary>
		public string MapFile {
			get { return clientAsset.mapFile; }
		}
	}

	public class System : ISerializable {
		public int id;
		public string symbol;
		public string displayName;
		public string defaultPlace;
		public int x;
		public int y;
		public int star;
		public int decorator;
		public string faction;
		public int scale;
		public bool active;

		public SectorMapStar starMapObj;

		// If set, use this faction symbol rather than faction
		private string _factionOverride;
		/// <summary>
		/// A null override falls back to the server-sent faction, so passing null to
		/// OverrideFaction restores it.
		/// </summary>
		public string FactionToUse { get { return _factionOverride == null ? faction : _factionOverride; } }

		public void Serialize(IStreamSerializer s) {
			s.Serialize("id", ref id);
			s.Serialize("symbol", ref symbol);
			s.Serialize("display_name", ref displayName);
			s.Serialize("default_place", ref defaultPlace);
			s.Serialize("x", ref x);
			s.Serialize("y", ref y);
			s.Serialize("star", ref star);
			s.Serialize("decorator", ref decorator);
			s.Serialize("faction", ref faction);
			s.Serialize("scale", ref scale);
			s.Serialize("active", ref active);
		}

		/// <summary>
		/// Does nothing when the symbol is unchanged. Otherwise it stores the symbol and, if a star
		/// map object is bound, pushes the resulting faction to it and has it refresh.
		/// </summary>
		public void OverrideFaction(string factionSymbol) {
			if (factionSymbol != _factionOverride) {
				_factionOverride = factionSymbol;
				if (starMapObj != null) {
					starMapObj.faction = FactionToUse;
					starMapObj.SetFaction();
				}
			}
		}
	}

	public class Faction : ISerializable {
		public string displayName;

		public void Serialize(IStreamSerializer s) {
			s.Serialize("name", ref displayName);
		}
	}

	public override string GetObjectTypeName() {
		return "navmap";
	}

	public void Serialize(IStreamSerializer s) {
		var placesChanged = s.SerializeList("places", ref places);
		var systemsChanged = s.SerializeList("systems", ref systems);
		// Both lists are read before either event fires, so a handler for one list already sees
		// the other updated.
		if (s.isLoading) {
			if (placesChanged && OnPlacesChanged != null) OnPlacesChanged();
			if (systemsChanged && OnSystemsChanged != null) OnSystemsChanged();
		}
	}

	/// <summary>
	/// Given the symbol of a system, return the system
	/// </summary>
	public System FindSystem(string symbol) {
		// Returns the first system whose symbol matches, or null for a null symbol or no match.
		if (symbol != null) {
			for (int i = 0; i < systems.Count; ++i) {
				if (systems[i].symbol == symbol) {
					return systems[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Given the symbol of a place, return the place
	/// </summary>
	public Place FindPlace(string symbol) {
		if (symbol != null) {
			for (int i = 0; i < places.Count; ++i) {
				if (places[i].symbol == symbol) {
					return places[i];
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Given the symbol of a system, return the list of places in that system that we have positional data on
	/// </summary>
	public List<Place> GetPlacesForSystem(System s) {
		// Needs a non-null system, as it reads its symbol.
		return GetPlacesForSystem(s.symbol);
	}
	
	public List<Place> GetPlacesForSystem(string systemSymbol) {
		List<Place> list = new List<Place>();

		// Matching uses string equality, so a null systemSymbol collects places whose system is
		// null; no match gives an empty list.
		for (int i = 0; i < places.Count; ++i) {
			// The big red donut in system X is a place in X
			if (places[i].system == systemSymbol) {
				list.Add(places[i]);
			}
		}

		return list;
	}

	/// <summary>
	/// Get all systems that we know about (have data for, which is all _active_ systems)
	/// </summary>
	public List<System> GetKnownSystems() {
		List<System> list = new List<System>();

		for (int i = 0; i < systems.Count; ++i) {
			// A system counts as known only when it carries a display name.
			if (systems[i].displayName != null) {
				list.Add(systems[i]);
			}
		}

		return list;
	}

}
