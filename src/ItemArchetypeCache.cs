/*
 * Client-side cache of equipment archetypes. It is taken from the first "item_archetype_cache"
 * instance the message layer holds and then kept in a static field. WithArchetypes asks the server
 * to describe only the ids it cannot find. When the reply arrives, it searches the list again for
 * the gaps before calling back.
 */
using System.Collections.Generic;
using System.Linq;
using static JsonSerializable;
using static NetMsg;
using System;
using UnityEngine;

public sealed class ItemArchetypeCache : RootObject, ISerializable {
	private static ItemArchetypeCache _sInstance = null;
	public static ItemArchetypeCache Instance {
		get {
			if( _sInstance == null ) {
				_sInstance = NetMsg.GetFirstAvailableInstance<ItemArchetypeCache>( "item_archetype_cache" );
			}
			return _sInstance;
		}
	}

	public int id;
	public List<EquipmentArchetype> archetypes = new List<EquipmentArchetype>();
	
	public override string GetObjectTypeName() { return "item_archetype_cache"; }
	
	public void Serialize( IStreamSerializer s ) {
		s.SerializeList( "archetypes", ref archetypes );
	}
	
	public EquipmentArchetype FindArchetype( int id ) {
		return archetypes.Find( (a) => { return a.id == id; } );
	}
	
	public void WithArchetypes( int[] ids, Action<EquipmentArchetype[]> callback ) {
		List<int> missingIds = new List<int>();
		EquipmentArchetype[] reqArchetypes = new EquipmentArchetype[ids.Length];
		for( int i=0; i<ids.Length; ++i )
		{
			// The result keeps the order of ids. Entries not found stay null, and one can still be
			// null after the server reply if the cache has not gained that id.
			reqArchetypes[i] = archetypes.Find( (a) => { return (a.id == ids[i]); } );
			if( reqArchetypes[i] == null )
			{
				missingIds.Add( ids[i] );
			}
		}
		
		// When everything is already cached, the callback runs synchronously, before
		// WithArchetypes returns.
		if( missingIds.Count > 0 )
		{
			ItemMessages.Description( missingIds.ToArray(), (Response response) =>
			{
				for( int i=0; i<reqArchetypes.Length; ++i )
				{
					if( reqArchetypes[i] == null )
					{
						reqArchetypes[i] = archetypes.Find( (a) => { return (a.id == ids[i]); } );
					}
				}
				
				callback( reqArchetypes );
			}, null );
		}
		else
		{
			callback( reqArchetypes );
		}
	}

	public void WithArchetype( int id, Action<EquipmentArchetype> callback ) {
		EquipmentArchetype archetype = FindArchetype( id );
		if( archetype == null )
		{
			ItemMessages.Description( new int[] {id}, (Response response) =>
			{
				archetype = FindArchetype( id );
				if( callback != null )
				{
					callback( archetype );
				}
			}, null );
			return;
		}
		
		if( callback != null )
		{
			callback( archetype );
		}
	}
}
