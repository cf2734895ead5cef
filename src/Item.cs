/*
 * Inventory item model and the actions a player can take with it. Serialize reads the item and,
 * when the item is new to the client or a quantity arrives, registers it with the crew
 * notification manager. It also queues an inventory-count event to run after the whole reply is
 * read, and AfterDelete undoes both steps. Sell, token redemption, crew training and schematic use
 * each check the item type first and do nothing for other types.
 */
using System.Collections.Generic;
using static JsonSerializable;
using static NetMsg;
using System;
using UnityEngine;

[System.Serializable]
public class Item : RootObject, ISerializable
{
	/// <summary>
	/// Stays -1 until a reply carries a rarity value.
	/// </summary>
	public int rarity = -1; // SERVER MESSAGE_ITEMS functions return "rarity" tag in the form of an integer.
	public int id;
	public string symbol;
	public int level;
	public string name;
	public string flavor;
	public ImageRef icon;

	private int _quantity = 1;
	private int _archetypeId;
	private ItemType _type;
	public Timestamp expiration; //seconds
	public Dictionary<Skill, SkillValue> bonuses;
	
	public int Id { get { return id; } }
	public string Name { get { return name; } }
	public ItemType Type { get { return _type; } }
	public int ArchetypeId { get { return _archetypeId; } }
	public int Quantity { get { return _quantity; } }
	/// <summary>
	/// Any defined expiration, however far off, makes the item unavailable.
	/// </summary>
	public bool Available { get { return !expiration.IsDefined; } }
	
	public override void AfterDelete() {
		// Quantity drops to zero before deregistering, so anything reading Quantity during the
		// queued count event sees the item as gone.
		_quantity = 0;
		CrewNotificationManager.DeregisterInventory( this );
		NetMsg.AfterDeserialize(delegate(Response response)
		{
			Character.DispatchInventoryCountChanged();
		});
		
		base.AfterDelete();
	}

	public void Serialize( IStreamSerializer s ) {
	
		// Captured before the id is read. An id of 0 means this object has never been filled, so
		// its first read counts as a new inventory entry.
		var needsRegistering = (id == 0);
		
		s.Serialize( "id", ref id );
		s.Serialize( "symbol", ref symbol );
		s.Serialize( "level", ref level );
		s.Serialize( "rarity", ref rarity );
		s.Serialize( "name", ref name );
		s.Serialize( "flavor", ref flavor );
		s.Serialize( "icon", ref icon );

		// A quantity in the reply also triggers registration, so a stack change raises the count
		// event.
		needsRegistering |= s.Serialize( "quantity", ref _quantity );

		s.SerializeEnum( "type", ref _type );
		s.Serialize( "archetype_id", ref _archetypeId );
		s.SerializeTimestamp( "expiration", ref expiration );

		// Bonuses arrive as skill ids mapped to values and are converted only when that read
		// reports a value; otherwise the existing bonuses are left as they are.
		Dictionary<string, int> tmpBonusIds = null;
		if( s.SerializeDictionary( "bonuses", ref tmpBonusIds ) )
		{
			bonuses = SkillValue.FromIds( tmpBonusIds );
		}

		if( needsRegistering ) {
			CrewNotificationManager.RegisterInventory( this );
			NetMsg.AfterDeserialize(delegate(Response response)
			{
				Character.DispatchInventoryCountChanged();
			});
		}

		AfterLoad();
	}

	public override string GetObjectTypeName() { return "item"; }

	public void Sell() {
		if (_type == ItemType.Equipment) { 
			ItemMessages.Sell( id, null, ErrorPanel.DoStandardError);
		}
	}

	/// <summary>
	/// Returns false at once for other item types. A true result only means the request was sent,
	/// and the callback runs after the shuttle panel has opened.
	/// </summary>
	public bool RedeemShuttleToken( Action callback ) {
		if( _type != ItemType.ShuttleToken ) {return false;}
		ShuttleMessages.RedeemToken( id, (Response response)  =>  { 
			var r = new Shuttle.RedeemTokenResponse();
			response.DeserializeInto( "shuttle", r );
			var shuttle = NetMsg.GetInstanceById<Shuttle>( r.shuttle_id );
			var shuttlePanel = UIMgr.Instance.FindPanel<ShuttlePanel>();
			shuttlePanel.SetShuttle( shuttle );
			UIMgr.Instance.GotoPanel( typeof(ShuttlePanel) ); 
			if( callback != null ) {callback();}
		}, ErrorPanel.DoStandardError );
		return true;
	}

	public class GainShipResponse : ISerializable {
		public int newShip;

		public virtual void Serialize(IStreamSerializer s) {
			s.Serialize( "new_ship", ref newShip );
		}
		
		public Ship GetShip() { return Account.Instance.character.FindShip( newShip ); }
	}


	
	public void UseExperienceTraining( Crew crew ) {
		if( _type != ItemType.CrewExperienceTraining ) {return;}
		if( crew.XpSaturated() ) {
			ConfirmationPopupPanel.Build()
				.Title( "Crew Fully Trained" )
				.Message( "Crew does not benefit from training at current level." )
				.UseBigConfirm( true )
				.ConfirmText( "Continue" )
				.Show();
			return;
		}
		
		// The UI stays locked until the reply arrives, and the error handler used here also
		// unlocks it on failure.
		UIMgr.Instance.IsUILocked = true;
		CrewMessages.UseExperienceTraining( crew.id, id, (Response r) => {
				UIMgr.Instance.IsUILocked = false;
			}, ErrorPanel.DoStandardErrorUnlockUI );
	}
	
	public void GainShipFromSchematics() {
		if( _type != ItemType.ShipSchematic ) {return;}
		
		ShipSchematicMessages.GainShip( id, (Response response) => {
			var r = new GainShipResponse();
			response.DeserializeInto( r );
			var ship = r.GetShip();
			ConfirmationPopupPanel.Build()
				.Title( "Ship Acquired" )
				.Message( "You just gained ship "+ship.name  + ". How boss are you?!?" )
				.UseBigConfirm( false )
				.Show();
		}, ErrorPanel.DoStandardError );
	}
	
	public bool CraftInputType() {
		return (_type == ItemType.Equipment || _type == ItemType.Component);
	}
}
