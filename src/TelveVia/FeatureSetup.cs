/*
 * Describes one feature scene layout: an array of slots tagged by content type, a postcard camera
 * and a pvp area. The last enabled setup becomes the static currentSetup, which other code uses to
 * find where the player ship goes (GetFirstShipParent, which can also move the travel anchor
 * there) and to fire slot animations from animation events. It also shows other players' ships: a
 * static otherShips list shared by all setups is synced from the account's location info. Each
 * unseated entry is loaded asynchronously into an empty Friends slot, and departed ones warp out
 * and are destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TelveVia
{
	public class FeatureSetup : MonoBehaviour
	{
		public string	id;
		
		[Header("PostCard Settings")]
		public Transform	postcardCamera;

		ZoomCamState		zoomState;

		[Tooltip("Zoom Percentage: 0-1")]
		public float		postcardZoom = 0.5f;

		[Header("Feature Settings")]
		public Slot[]	slots;
		public Transform	pvpArea;
		
		[System.Serializable]
		public class Slot
		{
			/// <summary>
			/// ContentType values are serialized as integers, so renumbering an entry changes the
			/// meaning of existing setups.
			/// </summary>
			public enum ContentType
			{	
				Normal		= 0,
				Friends 	= 1,
				Ship_Large	= 2,
				Ship_Small	= 10,
				Ship_Standard = 20,
			}
			
			public Transform	item;
			public ContentType	contentType;
		}

		public static FeatureSetup currentSetup
		{
			get { return _currentSetup; }
		}

		private static FeatureSetup _currentSetup;

		private void OnEnable()
		{
			// OnDisable does not clear this, so currentSetup can still point at a disabled setup
			// until another one is enabled.
			_currentSetup = this;
			// Any change to the account's location info resyncs visiting ships via UpdateFriends.
			Account.Instance.locationInfo.OnChanged += UpdateFriends;
		}

		private void OnDisable()
		{
			Account.Instance.locationInfo.OnChanged -= UpdateFriends;
		}

		public void TriggerFeatureAnimation(AnimationEvent evnt)
		{
			// Called from an animation event: intParameter picks the slot and stringParameter is
			// the clip name handed to that slot's FeaturePrefab.
			int slotIdx = evnt.intParameter;
			string aname = evnt.stringParameter;
			
			if (slots.Length > slotIdx)
			{
				Transform t = slots[slotIdx].item;
				FeaturePrefab fp = t.GetComponentInChildren<FeaturePrefab>();
				if (fp != null)
					fp.TriggerEvent(aname, true);
			}
			else
			{
				Debug.LogWarning("TriggerFeatureAnimation: Slot index is higher than available slots");
			}
		}
		
		void Start()
		{
			// A missing pvp area is replaced by an empty child, so pvpArea is non-null after
			// Start.
			if (pvpArea == null)
			{
				pvpArea = new GameObject("thunderdome").transform;
				pvpArea.parent = this.transform;
			}
			LoadAnchor();
		}

		public void LoadAnchor()
		{
			// The anchor prefab is instantiated from Resources only once per setup; later calls
			// just realign it.
			if (currentAnchor == null)
			{
				currentAnchor = GameObject.Instantiate(Resources.Load<TravelAnchor>("Prefabs/travel_anchor"));
				anchorTrans = currentAnchor.gameObject.transform;
			}
			
			// Passing true makes the lookup record currentSlot and move the anchor onto the chosen
			// ship slot.
			GetFirstShipParent(true);
		}
		
		public void Clear()
		{
			if (pvpArea != null)
			{
				// Immediate destruction, so the removed items are gone before any later code in
				// the same frame looks at the slots.
				DestroyImmediate(pvpArea.gameObject);
				pvpArea = null;
			}
			
			for (int j = 0; j < slots.Length; j++)
			{
				if (slots[j].item != null)
				{
					slots[j].item.ClearChildren();
					DestroyImmediate(slots[j].item.gameObject);
				}
			}
			
			// Leaves an empty array rather than null, so the slot loops elsewhere simply do
			// nothing.
			slots = new Slot[0];
		}
		
		public void OnBattleStart()
		{
			ClearFriends(0);
		}
		
		public void OnBattleEnd()
		{
			UpdateFriends();
		}
		
		public Transform GetFirstShipParent(bool isTravelling = false)
		{
			Transform retval = null;
			
			// Slots are tried from the player's own size upward: Small falls back to Standard then
			// Large, Standard falls back to Large, and Large has no fallback. Without a ship or
			// model, the Large slot is used.
			if (SpaceShip.instance != null && SpaceShip.instance.model != null)
			{
				if (SpaceShip.instance.model.shipSize == SpaceShipModel.ShipSize.Small)
				{
					Slot.ContentType tpref = Slot.ContentType.Ship_Small;
					
					// isTravelling is passed as setCurrent, so the chosen slot becomes
					// currentSlot.
					retval = ShipOfType(tpref, isTravelling);
					if (retval != null)
					{
						if (isTravelling)
							AlignTravelAnchor(retval);
						return retval;
					}
					
					tpref = Slot.ContentType.Ship_Standard;
					retval = ShipOfType(tpref, isTravelling);
					if (retval != null)
					{
						if (isTravelling)
							AlignTravelAnchor(retval);
						return retval;
					}
					
					tpref = Slot.ContentType.Ship_Large;
					retval = ShipOfType(tpref, isTravelling);
					if (retval != null)
					{
						if (isTravelling)
							AlignTravelAnchor(retval);
						return retval;
					}

					Debug.LogError("Setup contains no Ship transforms of ANY KIND");
				}
				else if (SpaceShip.instance.model.shipSize == SpaceShipModel.ShipSize.Standard)
				{
					Slot.ContentType tpref = Slot.ContentType.Ship_Standard;
					
					retval = ShipOfType(tpref, isTravelling);
					
					if (retval != null)
					{
						if (isTravelling)
							AlignTravelAnchor(retval);
						return retval;
					}
				
					tpref = Slot.ContentType.Ship_Large;
					retval = ShipOfType(tpref, isTravelling);
					if (retval != null)
					{
						if (isTravelling)
							AlignTravelAnchor(retval);
						return retval;
					}
					Debug.LogError("Setup contains no Ship transforms of Standard or Large Size");
				}
				else if (SpaceShip.instance.model.shipSize == SpaceShipModel.ShipSize.Large)
				{
					Slot.ContentType tpref = Slot.ContentType.Ship_Large;
					
					retval = ShipOfType(tpref, isTravelling);
					if (retval != null)
					{
						if (isTravelling)
							AlignTravelAnchor(retval);
						return retval;
					}
					
					Debug.LogError("Setup contains no Ship transforms of Large Size");
				}
			}
			else
			{
				Slot.ContentType tpref = Slot.ContentType.Ship_Large;
					
				retval = ShipOfType(tpref, isTravelling);
				AlignTravelAnchor(retval);
				if (retval != null)
				{
					return retval;
				}
			}
			
			// Reached when no acceptable slot exists; the sized branches log an error first.
			return null;
		}
		
		[HideInInspector]
		public TravelAnchor currentAnchor;
		[HideInInspector]
		public Transform anchorTrans;
		[HideInInspector]
		public Slot currentSlot;
		
		public void AlignTravelAnchor(Transform trans)
		{
			if (currentAnchor == null)
				LoadAnchor();
			
			anchorTrans.SetParent(null);	// First reset parent so that we don't apply scale twice
			anchorTrans.SetParent(trans); 	// Then parent it to our selected ship transform
			// The anchor then sits exactly at the slot's origin with the slot's rotation.
			anchorTrans.localPosition = Vector3.zero;
			anchorTrans.localRotation = Quaternion.identity;
		}
		
		public Transform ShipOfType(Slot.ContentType type, bool setCurrent = false)
		{
			// Returns the first slot of the given type, so later slots of that same type are never
			// picked here.
			for(int i=0; i<slots.Length; i++)
			{
				if(slots[i].contentType == type)
				{
					if (setCurrent)
						currentSlot = slots[i];
					return slots[i].item;
				}
			}
			return null;
		}
		
		public Transform[] GetShipParents()
		{
			List<Transform> ret = new List<Transform>();
			for (int i = 0; i < slots.Length; i++)
			{
				// Collects every ship slot of any size in array order; Friends and Normal slots
				// are skipped.
				if (slots[i].contentType == Slot.ContentType.Ship_Standard || slots[i].contentType == Slot.ContentType.Ship_Small || slots[i].contentType == Slot.ContentType.Ship_Large)
				{
					ret.Add(slots[i].item);
				}
			}
			
			return ret.ToArray();
		}
		
		//-----------------------------------------------------------
		#region Friends
		
		// Private members
		private FeaturePrefab[] _myPrefabs;
		public FeaturePrefab[] myPrefabs
		{
			get
			{
				// Filled on first access and cached, so FeaturePrefabs added under this setup
				// later are not included.
				if (_myPrefabs == null)
				{
					_myPrefabs = transform.GetComponentsInChildren<FeaturePrefab>();
				}
				
				return _myPrefabs;
			}
		}
		
		/// <summary>
		/// Pairs a visiting player's location record with the ship object spawned for it; obj stays
		/// null until LoadShip has instantiated the model.
		/// </summary>
		class OtherShip
		{
			public TalreRia.LocationInfo info;
			public GameObject	obj;
		}
		
		/// <summary>
		/// Static, so entries outlive any single setup and are shared by whichever setup is
		/// current.
		/// </summary>
		static List<OtherShip>	otherShips = new List<OtherShip>();
		
		static OtherShip FindShipByID(long dbid)
		{
			for(int i=0; i<otherShips.Count; i++)
			{
				if (otherShips[i].info.dbid == dbid)
				{
					return otherShips[i];
				}
			}
			return null;
		}

		public static void UpdateFriends()
		{
			if (!Account.Instance.npe_complete)
				return; // Do not update friends during NPE
			
			List<TalreRia.LocationInfo> locs = Account.Instance.locationInfo.locationInfoList;
			
			//get rid of ships that no longer exist
			for (int i = 0; i < otherShips.Count; i++)
			{
				OtherShip o = otherShips[i];
				// An entry whose dbid is no longer in the account's location info is removed. Its
				// ship, if spawned, warps out on its own SpaceShipModel, because this static
				// method cannot start coroutines itself.
				TalreRia.LocationInfo llist = Account.Instance.locationInfo.FindShipByID(o.info.dbid);
				if (llist == null)
				{
					if (o != null && o.obj != null)
						o.obj.GetComponent<SpaceShipModel>().StartCoroutine(ExitShip(o.obj)); // Send the ship packing!
					
					otherShips.RemoveAt(i);
					// Stepping back keeps the element that slid into index i from being skipped
					// after RemoveAt.
					i--;
				}
			}
			
			//for ships that are returned, compare with the visible ships
			//add ones that are not in visible ships
			for (int i = 0; i < locs.Count; i++)
			{
				TalreRia.LocationInfo locationInfo = locs[i];
			
				// New dbids get an entry with no object yet; InitAvailableFriends below spawns
				// them.
				OtherShip o = FindShipByID(locationInfo.dbid);
				if (o == null)
				{
					OtherShip newOS = new OtherShip();
					newOS.info = locationInfo;
					otherShips.Add(newOS);
				}
			}
			
			// Only init friends if we have a spaceship, otherwise "loadship" will never actually finish, and the static list will never be cleared properly
			if (SpaceShip.instance != null && currentSetup != null)
				currentSetup.InitAvailableFriends(true);
		}
		
		public int CountFriendSlots()
		{
			int ret = 0;
			
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i].contentType == Slot.ContentType.Friends)
				{
					ret++;
				}
			}
			
			return ret;
		}
		
		List<Slot> FindEmptyFriendSlots()
		{
			List<Slot> ret = new List<Slot>();
			
			for (int i = 0; i < slots.Length; i++)
			{
				if (slots[i].contentType == Slot.ContentType.Friends)
				{
					// A slot counts as empty only if it has an item transform and no
					// SpaceShipModel anywhere beneath it.
					if (slots[i].item != null && slots[i].item.GetComponentInChildren<SpaceShipModel>() == null)
					{
						ret.Add(slots[i]);
					}
				}
			}
			
			return ret;
		}
		
		public void InitAvailableFriends(bool doEnter)
		{
			// The local list shadows the static one and holds only entries that have no spawned
			// ship yet.
			List<OtherShip> otherShips = FeatureSetup.otherShips.FindAll((OtherShip otherShip) => otherShip.obj == null);
			List<Slot> freeSlots = FindEmptyFriendSlots();
			
			// Ships and free slots are paired in order until either runs out; with 5 unseated
			// ships and 2 empty slots, the first 2 ships load and the other 3 wait for a later
			// call.
			for (int i = 0; i < otherShips.Count && freeSlots.Count > 0; i++)
			{
				Slot slot = freeSlots[0];
				OtherShip otherShip = otherShips[i];
				
				if (slot != null && otherShip != null)
				{
					freeSlots.Remove(slot);
					StartCoroutine(LoadShip(otherShip, slot, doEnter));
				}
			}
		}
		
		public void ClearFriends(float delayTime)
		{
			// A positive delay defers clearing through a coroutine; zero or negative clears right
			// away.
			if (delayTime > 0)
				StartCoroutine(DelayClearFriends(delayTime));
			else
				DoClearFriends();
		}
		
		private void DoClearFriends()
		{
			// The increment step nets to zero, so i stays 0 and each pass removes the head of the
			// list until it is empty, destroying each spawned ship on the way.
			for (int i = 0; i < otherShips.Count; i--,i++)
			{
				OtherShip ship = otherShips[i];
				
				if (ship != null)
				{
					GameObject.DestroyObject(ship.obj);
				}
				
				otherShips.RemoveAt(i);
			}
		}
		
		private IEnumerator DelayClearFriends(float delayTime)
		{
			yield return new WaitForSeconds(delayTime);
			DoClearFriends();
		}
		
		private static IEnumerator ExitShip(GameObject go)
		{
			if (go != null)
			{
				// Detaching first frees the Friends slot immediately, so FindEmptyFriendSlots can
				// reuse it while the ship is still warping out.
				go.transform.parent = null;
				
				SpaceShipModel mod = go.GetComponentInChildren<SpaceShipModel>();
				// Without a SpaceShipModel the object is destroyed at once; otherwise it waits for
				// the warp_out clip length.
				if (mod != null)
					yield return new WaitForSeconds(mod.animAD.PlayClip("travel", "warp_out", 1f, WrapMode.ClampForever));
				
				GameObject.DestroyObject(go);
			}
		}
		
		IEnumerator LoadShip(OtherShip os, Slot slot, bool doEnter)
		{
			AssetBundleLoadAssetOperation op;

			op =  SpaceShipModel.LoadModel(os.info.shipId);
			while (!op.IsDone())
			{
				yield return null;
			}
			
			// UpdateFriends may drop the entry while the bundle loads; comparing by reference also
			// rejects a newer entry that reuses the same dbid.
			if (FindShipByID(os.info.dbid) == os) // If the ship wasn't still added to the static list, don't make it!
			{
				GameObject obj = op.GetAsset<GameObject>();
				if (obj != null)
				{
					GameObject go = GameObject.Instantiate(obj) as GameObject;
					go.transform.SetParent(slot.item);
					
					// The slot's scale is forced to one before the ship is placed, so the slot
					// itself does not scale the spawned ship.
					slot.item.localScale = Vector3.one;
					go.transform.Reset();
					// Setting obj marks the entry as seated, so later InitAvailableFriends calls
					// skip it.
					os.obj = go;
					
					SpaceShipModel model = go.GetComponent<SpaceShipModel>();
					// With doEnter, warp_in plays and its length is waited out before the name
					// label is created; without it, the label is created at once.
					if (doEnter)
						yield return new WaitForSeconds(model.animAD.PlayClip("travel", "warp_in", 1f, WrapMode.ClampForever));

					if (model.nameLabel != null)
						StartCoroutine(model.CreateNameLabel(model.nameLabel, os.info.displayName, os.info.portrait, os.info.playerId));
				}
				else
				{
					Debug.LogError("Could not loading docking ship from bundle: " + os.info.shipId + ", named: " + os.info.shipId);
				}
			}
		}
		#endregion
	}
}
