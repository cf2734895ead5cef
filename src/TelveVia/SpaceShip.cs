using UnityEngine;
using DG.Tweening;

namespace TelveVia
{
	// The player's ship in the space world: carries the ship's model, sits on the current setup's
	// ship slot and flies out of / into view when travelling.
	public class SpaceShip : MonoBehaviour
	{
		public static SpaceShip instance { get; private set; }

		public SpaceShipModel model;
		public ReflectionProbe probe;
		public Transform shipParent;
		public bool inSubspaceTravel;
		public float travelDistance = 200f;
		public float travelTime = 1f;

		bool _inWarp;
		public bool inWarp
		{
			get { return _inWarp; }
			set
			{
				_inWarp = value;
				if (model != null) model.inWarp = value;
			}
		}

		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			if (probe == null) probe = gameObject.FindOrCreate<ReflectionProbe>();
		}

		void OnDestroy()
		{
			if (instance == this) instance = null;
		}

		public void SetModel(SpaceShipModel m)
		{
			model = m;
			m.transform.SetParent(transform, false);
			m.transform.Reset();
		}

		// Puts the ship on the setup's slot (a negative slot: the first one that fits the ship).
		public void Goto(int slot)
		{
			FeatureSetup setup = FeatureSetup.currentSetup;
			if (setup == null) return;
			shipParent = slot < 0 || slot >= setup.slots.Length ? setup.GetFirstShipParent() : setup.slots[slot].item;
			if (shipParent == null) return;
			transform.position = shipParent.position;
			transform.rotation = shipParent.rotation;
		}

		// Leaving: flies forward out of view; arriving: comes in from behind onto its place.
		public void MoveShipForTravel(bool leaving)
		{
			Vector3 place = shipParent != null ? shipParent.position : transform.position;
			if (leaving)
			{
				transform.DOMove(place + transform.forward * travelDistance, travelTime).SetEase(Ease.InQuad);
			}
			else
			{
				transform.position = place - transform.forward * travelDistance;
				transform.DOMove(place, travelTime).SetEase(Ease.OutQuad);
			}
		}

		public void LookAt(Transform target, float time)
		{
			if (target == null) return;
			Vector3 dir = target.position - transform.position;
			if (dir.sqrMagnitude < 1e-6f) return;
			transform.DORotate(Quaternion.LookRotation(dir).eulerAngles, time).SetEase(Ease.InOutQuad);
		}
	}
}
