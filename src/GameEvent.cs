/*
 * Timed game event with an optional ship-battle stage, read from server replies. Serialize fills
 * the event and raises OnStageChanged only when the stage read reports a value. OpenUI opens the
 * battle start panel at once if a stage is already loaded. Otherwise it first asks the server to
 * start one and opens the panel in the reply callback. Nested types carry the event-started notice
 * and the rank-to-reward brackets.
 */
using System;
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;
using UnityEngine;

public class GameEvent : RootObject, ISerializable {
	public enum Status {Unstarted, StageReady, StageInProgress, Complete}
	public int id;
	public string symbol;
	public string name;
	public string description;
	public Vector2 marker;
	public ImageRef marker_icon;
	public Status status;
	public int victory_points;
	public Timestamp nextBegin;
	public Timestamp nextEnd;
	public List<RankBracket> rankBrackets;
	public int ticketId;
	public ShipBattleStage stage;
	
	public event Action OnStageChanged;
	
	public override string GetObjectTypeName() { return "event"; }
	
	// ShipBattle
	public class ShipBattleStage : ISerializable {
		public int index;
		public Cost restore_cost;
		public Quest.ShipBattleQuest quest;

		public int hull;
		public int shields;
		
		public void Serialize(IStreamSerializer s) {
			s.Serialize("index", ref index);
			s.Serialize<Cost>("restore_cost", ref restore_cost);
			s.Serialize<Quest.ShipBattleQuest>("quest", ref quest);
			s.Serialize("hull", ref hull);
			s.Serialize("shields", ref shields);
		}
	}

	public void Serialize( IStreamSerializer s ) {
		s.Serialize("id", ref id);
		s.Serialize("symbol", ref symbol);
		s.Serialize("name", ref name);
		s.Serialize("description", ref description);
		s.Serialize("marker", ref marker);
		s.Serialize<ImageRef>("marker_icon", ref marker_icon);
		s.SerializeEnum("status", ref status);
		s.Serialize("victory_points", ref victory_points);
		// The keys hold seconds to start and seconds to end, which SerializeTimestamp reads into
		// Timestamp fields.
		s.SerializeTimestamp( "seconds_to_start", ref nextBegin );
		s.SerializeTimestamp( "seconds_to_end", ref nextEnd );
		// The return value of Serialize gates the event, so listeners run only when this reply
		// included a stage, not on every update.
		if( s.Serialize("stage", ref stage ) ) {
			if( OnStageChanged != null ) {
				OnStageChanged();
			}
		}
		s.SerializeList("rank_brackets", ref rankBrackets);
		s.Serialize("ticket_id", ref ticketId);
	}

	public void OpenUI( Action callback ) {
			if( stage != null ) {
				ShipBattleStartPanel.OpenForEvent( this );
				if( callback != null ) {callback();}
			}
			else {
				// With no stage yet, the panel opens only in the success callback. On failure the
				// standard error handler runs and callback is never invoked.
				EventMessages.StartStage( id, (Response response) => {
					ShipBattleStartPanel.OpenForEvent( this );
					if( callback != null ) {callback();}
				}, ErrorPanel.DoStandardError );
			}
	
	}

	public class EventStartedEphemeral : ISerializable {
		public int event_id;

		public void Serialize(IStreamSerializer s) {
			s.Serialize("event_id", ref event_id);
		}
		
		/// <summary>
		/// Looked up again on each access from the current character, so the result follows
		/// whatever event list that character holds at the time.
		/// </summary>
		public GameEvent Event { get { return Account.Instance.character.FindEvent( event_id ); } }
	}

	public class RankBracket : ISerializable {
		public int first;
		public int last;
		public List<Reward> rewards;

		public void Serialize(IStreamSerializer s) {
			s.Serialize("first", ref first);
			s.Serialize("last", ref last);
			s.SerializeList("rewards", ref rewards);
		}
	}
}
