/*
 * Value types recording where a crew member sits, either a passive slot in a battle station or an
 * active seat on a shuttle. Each is read from its own key prefix. AddCrew and RemoveCrew resolve
 * the reference to the live container and place or clear the crew at index. Equality compares
 * status, id and index, so two references to the same slot are equal.
 */
using System;
using TalreRia;
using static JsonSerializable;
using static NetMsg;
using UnityEngine;
using IStreamSerializer = JsonSerializable.IStreamSerializer;

public enum CrewPassiveStatus { Idle, InBattleStation };

public struct CrewPassiveLocationRef : IEquatable<CrewPassiveLocationRef> {
	public CrewPassiveStatus status;
	public int id;
	public int index;

	public void Serialize( IStreamSerializer s ) {
		s.SerializeEnum( "passive_status", ref status );
		s.Serialize( "passive_id", ref id );
		s.Serialize( "passive_index", ref index );
	}

	public void AddCrew( Crew crew ) {
		switch( status ) {
			case CrewPassiveStatus.InBattleStation: {
				var character = Account.Instance.character;
				// Only active playable if this passive status is on user. Could be another ships building, esp for PvP.
				if( character.id == id ) {
					// index picks the station slot. RemoveCrew uses the same index, so removal
					// needs the same reference that placed the crew.
					character.battleStations.AddCrew( crew, index );
				}
			} break;
		}
	}

	public void RemoveCrew( Crew crew ) {
		switch( status ) {
			case CrewPassiveStatus.InBattleStation: {
				var character = Account.Instance.character;
				// Only active playable if this passive status is on user. Could be another ships building, esp for PvP.
				if( character.id == id ) {
					character.battleStations.RemoveCrew( crew, index );
				}
			} break;
		}
	}


	#region Comparison Operators

	/// <summary>
	/// Compares field by field, and the == and != operators below route here.
	/// </summary>
	public bool Equals(CrewPassiveLocationRef other) {
		return this.status == other.status && this.id == other.id && this.index == other.index;
	}

	public override bool Equals(object obj) {
		return obj is CrewPassiveLocationRef && Equals( (CrewPassiveLocationRef) obj );
	}

	public override int GetHashCode() { return base.GetHashCode(); }

	public static bool operator ==(CrewPassiveLocationRef c1, CrewPassiveLocationRef c2) {
		return c1.Equals( c2 );
	}

	public static bool operator !=(CrewPassiveLocationRef c1, CrewPassiveLocationRef c2) {
		return !c1.Equals( c2 );
	}
	#endregion
}

public enum CrewActiveStatus {
    Idle,
    OnShuttle,
    PendingOnShuttle
}

/// <summary>
/// Same shape as the passive reference but for an active seat. Only OnShuttle is handled, and the
/// switch has no default, so other values do nothing.
/// </summary>
public struct CrewActiveLocationRef : IEquatable<CrewActiveLocationRef> {
	public CrewActiveStatus status;
	public int id;
	public int index;

	public void Serialize( IStreamSerializer s ) {
		s.SerializeEnum( "active_status", ref status );
		s.Serialize( "active_id", ref id );
		s.Serialize( "active_index", ref index );
	}

	public void AddCrew( Crew crew ) {
		switch( status )
		{
    		case CrewActiveStatus.OnShuttle:
    		{
				// The shuttle is looked up by id on each call. If it is not loaded, only a warning
				// is logged and the crew is not placed.
				var shuttle = NetMsg.GetInstanceById<Shuttle>( id );
				if( shuttle != null ) {
                    shuttle.SetCrew( index, crew );
				}
				else {
					Debug.LogWarningFormat( "Could not shuttle {0} for crew", id );
				}
				break;
    		}
		}
	}

	public void RemoveCrew( Crew crew ) {
		switch( status )
		{
    		case CrewActiveStatus.OnShuttle:
    		{
				var shuttle = NetMsg.GetInstanceById<Shuttle>( id );
				if( shuttle != null ) {
                    // Clears the seat by passing null for the same index that AddCrew filled.
                    shuttle.SetCrew( index, null );
				}
				else {
					Debug.LogWarningFormat( "Could not shuttle {0} for crew", id );
				}
				break;
    		}
		}
    }


	#region Comparison Operators

	public bool Equals(CrewActiveLocationRef other) {
		return this.status == other.status && this.id == other.id && this.index == other.index;
	}

	public override bool Equals(object obj) {
		return obj is CrewActiveLocationRef && Equals( (CrewActiveLocationRef) obj );
	}

	public override int GetHashCode() { return base.GetHashCode(); }

	public static bool operator ==(CrewActiveLocationRef c1, CrewActiveLocationRef c2) {
		return c1.Equals( c2 );
	}

	public static bool operator !=(CrewActiveLocationRef c1, CrewActiveLocationRef c2) {
		return !c1.Equals( c2 );
	}
	#endregion
}
