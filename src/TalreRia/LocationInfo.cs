/*
 * Carries one player's position record (database id, player id, display name, portrait, ship and
 * location) and maps it to JSON keys, with dbid stored under "gt" and shipId under "ship_model".
 */
using UnityEngine;
using static JsonSerializable;

namespace TalreRia {
	public class LocationInfo : ISerializable
	{
		public long dbid = 0;
		public int playerId = 0;
		public string displayName = null;
		public ImageRef portrait = null;
		public string shipId = null;
		public Location location = null;
	
		public LocationInfo()
		{
		}
		
		/// <summary>
		/// displayName and shipId must be non-null because string.Copy throws on null; portrait and
		/// location are assigned directly without any copy step.
		/// </summary>
		public LocationInfo(long dbid, int playerId, string displayName, ImageRef portrait, string shipId, Location location)
		{
			this.dbid = dbid;
			this.playerId = playerId;
			this.displayName = string.Copy(displayName);
			this.portrait = portrait;
			this.shipId = string.Copy(shipId);
			this.location = location;
		}
		
		/// <summary>
		/// Unlike the constructor above, null strings are allowed here and stay null.
		/// </summary>
		public LocationInfo(LocationInfo other)
		{
			this.dbid = other.dbid;
			this.playerId = other.playerId;
			this.displayName = other.displayName != null ? string.Copy(other.displayName) : null;
			this.portrait = other.portrait;
			this.shipId = other.shipId != null ? string.Copy(other.shipId) : null;
			this.location = other.location;
		}
		
		public virtual void Serialize(IStreamSerializer s)
		{
			s.Serialize("gt", ref dbid);
			s.Serialize("player_id", ref playerId);
			s.Serialize("display_name", ref displayName);
			s.Serialize<ImageRef>("portrait", ref portrait);
			s.Serialize("ship_model", ref shipId);
			s.Serialize<Location>("location", ref location);
		}
	}
}
