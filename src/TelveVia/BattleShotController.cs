/*
 * Runs a battle cutscene: it binds two ship models to state anchors, plays an animation clip for
 * each shot, spreads pairs of background ships over anchor transforms, and punches camera drift
 * and post effects when a main ship takes damage. Init runs as a coroutine and fills
 * backgroundShips and deadShips, which PlayShot and EndBattle then use. Each BattleShip subscribes
 * to its model's hit event and sends damaging hits back to DoHitCamShake.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

namespace TelveVia
{
	/// <summary>
	/// Start also runs in edit mode, where the ship-state check is skipped.
	/// </summary>
	[ExecuteInEditMode]
	public class BattleShotController : MonoBehaviour
	{
		/// <summary>
		/// At every PlayShot its yaw is moved onto this transform and then zeroed.
		/// </summary>
		public Transform rootRotation;

		public Animation animCtrl;
		public LayeredCamShot cam;

		public Transform npc1;
		public Transform npc2;

		public Transform background1_1;
		public Transform background1_2;

		public Transform background2_1;
		public Transform background2_2;

		public Transform background3_1;
		public Transform background3_2;

		/// <summary>
		/// Holds one main ship: the anchor it sits under, its model and the controller that hit
		/// events are sent to.
		/// </summary>
		[System.Serializable]
		public class BattleShip
		{
		    public BattleShipState state;

			public SpaceShipModel model { get; private set; }

			public BattleShotController controller; 

			/// <summary>
			/// Returns without any change if the anchor or model is null, so model keeps its
			/// earlier value.
			/// </summary>
			public void Init ( SpaceShipModel gfx, BattleShotController control)
			{
				if (state == null)
				{
					return;
				}
				if (gfx == null)
				{
					return;
				}

				controller = control;
				model = gfx;

				// Clears the anchor's children so the new model is its only child.
				state.transform.ClearChildren ();
				model.transform.parent = state.transform;
				model.transform.Reset ();

				// Cleanup removes this handler, so Init and Cleanup should run in pairs.
				model.OnHitByWeapon += DoCamShake;
			}

			public void Cleanup(bool ifPlayer)
			{
				model.OnHitByWeapon -= DoCamShake;
				model.isDead =false;
				// Only the player ship gets its status effect cleared and its renderers
				// re-enabled.
				if(ifPlayer)
				{
					model.SetStatusFX (ShipBattle.UnitStatus.None);
					model.EnableAllRenderers ();
				}
			}

			void DoCamShake (BattleWeaponType obj, WeaponHit hit, SpaceShipModel model)
			{
				if (hit != null)
				{
					// Hits that deal no shield or hull damage do not shake the camera.
					if (hit.shieldDamage > 0 || hit.hullDamage > 0)
					{
						controller.DoHitCamShake (obj, this);
					}
				}
			}
		}
		

		LayeredCamShot_Drift camDrift;
		UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration camVignette;
		LensDirtiness camLensDirtiness;

		public BattleShip ship1 = new BattleShip();
		public BattleShip ship2 = new BattleShip();

		void Awake ()
		{
			animCtrl = GetComponent<Animation>();
		}

		// Use this for initialization
		void Start ()
		{
			if (Application.isPlaying)
			{
				if (ship1.state == null || ship2.state == null)
				{
					return;
				}
			}

			camDrift = cam.GetComponent< LayeredCamShot_Drift> ();

			var spaceCam = SpaceCamera.instance;
			if (spaceCam != null)
			{
				camVignette = spaceCam.GetComponent<UnityStandardAssets.ImageEffects.VignetteAndChromaticAberration> ();

				camLensDirtiness = spaceCam.GetComponent<LensDirtiness> ();
			}
		}

		public void DoHitCamShake(BattleWeaponType weaponType, BattleShip ship)
		{
			float dist = Vector3.Distance (cam.transform.position, ship.model.transform.position);
			// Closer ships shake harder: at 5 units this is 1 - 0.5 = 0.5, squared to 0.25, and a
			// torpedo raises it to 0.625; at 10 units or more it is 0.
			float distMagnitude = 1f - Mathf.Clamp01 (dist / 10f);
			distMagnitude *= distMagnitude;

			if (weaponType == BattleWeaponType.Torpedo)
			{
				distMagnitude *= 2.5f;
			}

			// A zero magnitude skips every effect, including the fixed-strength bloom and
			// threshold punches below.
			if (distMagnitude > 0f)
			{
				if (camDrift != null)
				{
					// Each punch gets a target, a key, a getter, a setter, a mode, an amount and a
					// duration; the drift punch uses the raw magnitude over 0.8 seconds.
					PropertyModifierTweener.Punch (
						camDrift
						, "globalAmplitudeScale"
						, () => camDrift.globalAmplitudeScale
						, (x) => camDrift.globalAmplitudeScale = x
						, PropertyEntry.EvalMode.Greatest
						, distMagnitude
						, 0.8f
						, Ease.Linear
						);
				}

				if (camVignette != null && camVignette.enabled)
				{
					PropertyModifierTweener.Punch (
						camVignette
						, "chromaticAberration"
						, () => camVignette.chromaticAberration
						, (x) => camVignette.chromaticAberration = x
						, PropertyEntry.EvalMode.Greatest
						, distMagnitude * 10f
						, 0.8f
						, Ease.Linear
						);

					PropertyModifierTweener.Punch (
						camVignette
						, "intensity"
						, () => camVignette.intensity
						, (x) => camVignette.intensity = x
						, PropertyEntry.EvalMode.Greatest
						, distMagnitude * 2f
						, 0.8f
						, Ease.Linear
						);
				}
				if (camLensDirtiness != null && camLensDirtiness.enabled)
				{
					PropertyModifierTweener.Punch (
						camLensDirtiness
						, "chromaticAberration"
						, () => camLensDirtiness.Dirtiness
						, (x) => camLensDirtiness.Dirtiness = x
						, PropertyEntry.EvalMode.Greatest
						, distMagnitude * 3f
						, 3.5f
						, Ease.Linear
						);

					// This amount is a fixed 5 and does not depend on distance.
					PropertyModifierTweener.Punch (
						camLensDirtiness
						, "intensity"
						, () => camLensDirtiness.BloomIntensity * 2f
						, (x) => camLensDirtiness.BloomIntensity = x
						, PropertyEntry.EvalMode.Greatest
						, 5f
						, 1.5f
						, Ease.Linear
						);

					// Least mode is used here, where the other punches use Greatest.
					PropertyModifierTweener.Punch (
						camLensDirtiness
						, "threshold"
						, () => camLensDirtiness.threshold * 2f
						, (x) => camLensDirtiness.threshold = x
						, PropertyEntry.EvalMode.Least
						, 1.5f
						, 1.5f
						, Ease.Linear
						);
				}
			}
		}

		void Update ()
		{
		}

		public List<SpaceShipModel> backgroundShips;
		public List<SpaceShipModel> deadShips;

		/// <summary>
		/// Yields one frame after each BeginBattle call, so setup is spread over several frames.
		/// </summary>
		public IEnumerator Init ( SpaceShipModel s1, SpaceShipModel s2, List<SpaceShipModel> bgModels)
		{
			ship1.Init (s1, this);
			ship2.Init (s2, this);

			s1.BeginBattle ();

			s1.animAD.PlayClip ("combat", "enter", 1, WrapMode.ClampForever);

			yield return null;

			s2.BeginBattle ();		

			s2.animAD.PlayClip ("combat", "enter", 1, WrapMode.ClampForever);

			yield return null;

			// The caller's list is kept by reference, so later removals from backgroundShips also
			// change it.
			backgroundShips = bgModels;

			int i = 0;
			while (i < bgModels.Count)
			{
				bgModels[i].BeginBattle ();

				yield return null;

				i++;
			}

			deadShips = new List<SpaceShipModel>();
		}


		/// <summary>
		/// Ship2, every background ship and every dead ship are destroyed, while ship1 only gets
		/// cleanup and its exit clip.
		/// </summary>
		public void EndBattle ()
		{
			ship1.Cleanup (true);
			ship1.model.animAD.PlayClip ("combat", "exit", 1, WrapMode.ClampForever);
			ship2.Cleanup (false);
			ship2.model.animAD.PlayClip ("combat", "exit", 1, WrapMode.ClampForever);

			ObjectPool.DestroyByGroupName (SpaceShipModel.kPoolName);
			DestroyObject (ship2.model.gameObject);
			for(int i = 0; i < backgroundShips.Count; i++)
			{
				DestroyObject (backgroundShips [i].gameObject);
			}
			backgroundShips.Clear ();

			for(int i = 0; i < deadShips.Count; i++)
			{
				DestroyObject(deadShips[i].gameObject);
			}
			deadShips.Clear ();

		}

		public void PlayShot (AnimationClip clip, bool npcInShot)
		{
			// Hides ships destroyed in earlier shots.
			for (int i = 0; i < deadShips.Count; i++)
			{
				deadShips [i].gameObject.SetActive(false);
			}

			ship1.state.BeginShot ();
			ship2.state.BeginShot ();

			// Moves the root's yaw onto this transform before zeroing it, so the facing builds up
			// over shots.
			float yRot = rootRotation.localRotation.eulerAngles.y;

			transform.Rotate (0f, yRot, 0f);

			rootRotation.localRotation = Quaternion.identity;

			animCtrl.clip = clip;
			animCtrl.wrapMode = WrapMode.ClampForever;
			clip.wrapMode = WrapMode.ClampForever;

			animCtrl.Play (PlayMode.StopAll);

			ship1.model.BeginShot ();
			ship2.model.BeginShot ();

			// Works on a copy, so picking pairs does not change backgroundShips itself; ships left
			// unpicked are hidden at the end.
			List<SpaceShipModel> availableList = new List<SpaceShipModel>(backgroundShips);

			if (npcInShot)
			{
				SetBackgroundShip (availableList, npc1, npc2, clip.length);
			}
			SetBackgroundShip (availableList, background1_1, background1_2, clip.length);
			SetBackgroundShip (availableList, background2_1, background2_2, clip.length);
			SetBackgroundShip (availableList, background3_1, background3_2, clip.length);

			for (int i = 0; i < availableList.Count; i++)
			{
				availableList [i].gameObject.SetActive (false);
			}
		}

		/// <summary>
		/// Does nothing unless at least two ships are available and both anchors are set.
		/// </summary>
		void SetBackgroundShip (List<SpaceShipModel> available, Transform parent1, Transform parent2, float shotLength)
		{
			if( available.Count > 1 && parent1 != null && parent2 != null)
			{
				// Picks an even index: with 5 ships, Range(0, 2) gives 0 or 1, so index is 0 or 2
				// and index + 1 is always in range.
				int index = UnityEngine.Random.Range (0, available.Count / 2) * 2;

				SpaceShipModel m1 = available [index];
				SpaceShipModel m2 = available [index + 1];

				available.RemoveAt (index);
				// The first removal shifts m2 down to index, so the same index is removed twice.
				available.RemoveAt (index);

				m1.gameObject.SetActive (true);
				m2.gameObject.SetActive (true);

				m1.transform.parent = parent1;
				m2.transform.parent = parent2;

				m1.transform.Reset ();
				m2.transform.Reset ();

				m1.BeginShot ();
				m2.BeginShot ();

				// A 1-in-10 chance that this pair plays out a kill, with a coin flip for which
				// ship shoots.
				bool destroyedShip = (UnityEngine.Random.Range (0, 10) < 1);

				bool m1Shooter = (UnityEngine.Random.Range (0, 10) < 5);

				m1.CreateBackgroundShots (m2, shotLength, m1Shooter && destroyedShip, destroyedShip);
				m2.CreateBackgroundShots (m1, shotLength, !m1Shooter && destroyedShip, destroyedShip);

				if (destroyedShip)
				{
					// Moved to deadShips so that later shots hide them and EndBattle destroys
					// them.
					backgroundShips.Remove (m1);
					backgroundShips.Remove (m2);

					deadShips.Add (m1);
					deadShips.Add (m2);
				}
			}
		}
	}
}
