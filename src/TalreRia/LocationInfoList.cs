/*
 * Holds the list of LocationInfo records, raises OnChanged after every Serialize call so listeners
 * can refresh, and looks records up by database id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using static JsonSerializable;

namespace TalreRia {
	public class LocationInfoList : ISerializable
	{
		public event Action OnChanged;
		
		public List<LocationInfo> locationInfoList = new List<LocationInfo>();
		
		public LocationInfoList()
		{
		}
		
		/// <summary>
		/// Linear scan returning the first record whose dbid matches, or null when none does.
		/// </summary>
		public LocationInfo FindShipByID(long dbid){
			for(int i = 0; i < locationInfoList.Count; ++i) {
				if(locationInfoList[i].dbid == dbid ) {
					return locationInfoList[i];
				}
			}
			return null;
		}
		
		public virtual void Serialize(IStreamSerializer s)
		{
			s.SerializeList<List<LocationInfo>>("locationInfoList", ref locationInfoList);
			if(OnChanged != null) {
				OnChanged();
			}
		}
	}
}
