using DG.Tweening;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace TelveVia {
	public class BattleShotManager : SingletonMonoBehaviour<BattleShotManager, DontCreateOnRequest> {
		// buckets of populated animclips
		public Bucket[] buckets;
		public BattleShotController controller;
		// who has the advantage currently?
		private BattleAdvantage currentAdvantage;

		// this is the timer for how long current animclip has left to play
		private float timeLeft;
		private float timePassed;

		// this will be set to true once the intro has been played, of course
		private bool idle;

		// delegate methods for combat related things
		public delegate void CombatShotStartHandler(float shotTime);
		public delegate void CombatShotEndHandler();
		public delegate void CombatShotFireHandler(BattleWeaponType weaponType, bool willHit, bool isPlayer);
		public delegate void CombatShotHitHandler(BattleWeaponType weaponType, bool isPlayer, WeaponHit hit);
		public CombatShotStartHandler OnCombatShotStart;
		public CombatShotEndHandler OnCombatShotEnd;
		public CombatShotFireHandler OnShipFire;
		public CombatShotHitHandler OnShipHit;

		protected override bool IsOrganizedInHeriarchy() => false;
		protected override bool IsDontDestroyOnLoad() => false;
		private static int curFile = 0;
		static int fileCount = 0;

		public static void UnloadSetup(
			string opponentShip,
			ShipBattle.BackgroundBattle[] background = null)
		{
			// background is the set of combat background files, if any
			// ignore them if so

			// unload the shot prefab
			if (SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.exists) {
				SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance
					.UnloadAssetBundle("s_battle");
			}

			// unload the opponent model
			SpaceShipModel.UnloadModel(opponentShip, false);

			// unload any background models
			if (background != null) {
				for (int i = 0; i < background.Length; i++) {
					SpaceShipModel.UnloadModel(background[i].ship0, false);
					SpaceShipModel.UnloadModel(background[i].ship1, false);
				}
			}
		}
		// bundle path, asset path
		private static void DoProgress(string a, string b) {
			curFile++;
			LoadingBarPanel.SetTaskProgress(
				"loadingBattle",
				Mathf.Clamp01((float)curFile / (float)fileCount));
			LoadingBarPanel.SetTaskDisplay("loadingBattle", a, false);
		}
		/// <summary>
		/// Loads all of the resources needed for the setup of a given opponent.
		/// In the process of loading these, it also sets up the in-game objects that will be used during battle.
		/// </summary>
		/// <param name="opponentShip">Name of the asset bundle containing the opponent ship model to load.</param>
		/// <param name="setup">Details about the level setup where this combat takes place.</param>
		/// <param name="background">Details about the background combat scenes that will be used during battle.</param>
		/// <returns></returns>
		public static IEnumerator LoadSetup(string opponentShip, FeatureSetup setup, ShipBattle.BackgroundBattle[] background = null) {
			if (FeatureSetup.currentSetup != null) {
				FeatureSetup.currentSetup.OnBattleStart();
			}

			curFile = 0;
			var abm = SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance;
			fileCount = abm.FileCount("s_battle");
			fileCount += abm.FileCount(opponentShip);
			if (background != null) {
				for (int i = 0; i < background.Length; i++) {
					fileCount += abm.FileCount(background[i].ship0);
					fileCount += abm.FileCount(background[i].ship1);
				}
			}

			if (Config.GetString("env") == "development") {
				LoadingBarPanel.SetHeader("Loading Battle");
				LoadingBarPanel.StartTask("loadingBattle", "Loading Battle", true, false);
				abm.OnDownloadFinished += DoProgress;
			}

			AssetBundleLoadAssetOperation setupOp
				= SingletonMonoBehaviour<AssetBundleManager, CreateOnRequest>.instance
					.LoadAssetAsync("s_battle", "ShotManager");
			AssetBundleLoadAssetOperation shipOp
				= SpaceShipModel.LoadModel(opponentShip, false);
			// holds all models for calculation later, otherwise we'd need
			// more separate code to handle each type
			List<AssetBundleLoadAssetOperation> ops = new List<AssetBundleLoadAssetOperation>();
			ops.Add(setupOp);
			ops.Add(shipOp);
			if (background != null) {
				for (int i = 0; i < background.Length; i++) {
					ops.Add(SpaceShipModel.LoadModel(background[i].ship0, false));
					ops.Add(SpaceShipModel.LoadModel(background[i].ship1, false));
				}
			}

			bool waiting = true;

			while (waiting) {
				int numWaiting = 0;
				for (int i = 0; i < ops.Count; i++) {
					if (!ops[i].IsDone()) {
						numWaiting++;
					}
				}

				if (numWaiting != 0) {
					yield return null;
				} else {
					waiting = false;
				}
			}

			if (Config.GetString("env") == "development") {
				abm.OnDownloadFinished -= DoProgress;
			}
			// set progress to at least half way through
			float curR = Mathf.Clamp01((float)curFile/(float)fileCount);

			BattleShotManager mgr = Instantiate(setupOp.GetAsset() as GameObject)
				.GetComponent<BattleShotManager>();

			GameObject iModel = Instantiate(shipOp.GetAsset() as GameObject);

			mgr.transform.position = setup.pvpArea.position;

			SpaceShipModel opponent = iModel.GetComponent<SpaceShipModel>();

			List<SpaceShipModel> backgroundModels = new List<SpaceShipModel>();
			for (int i = 2; i < ops.Count; i++) {
				GameObject go = Instantiate(
					ops[i].GetAsset() as GameObject);
				SpaceShipModel bgm = go.GetComponent<SpaceShipModel>();
				if (bgm != null) {
					backgroundModels.Add(bgm);
				}
			}

			yield return mgr.StartCoroutine(mgr.InitShips(
				SpaceShip.instance.model,
				opponent,
				backgroundModels
			));

			if (Config.GetString("env") == "development") {
				LoadingBarPanel.SetTaskProgress("loadingBattle", (curR + 1f) * 0.5f);
			}
			// allow loading to display progress on load bar etc for a few
			// frames before ending task, just stylistic
			yield return null;

			if (Config.GetString("env") == "development") {
				LoadingBarPanel.EndTask("loadingBattle");
				LoadingBarPanel.SetHeader(string.Empty);
			}
		}

		public void Cleanup() {
			// remove battle hooks
			if (controller != null) {
				controller.ship1.model.OnFireWeapon -= this.InvokePlayerShipFire;
				controller.ship2.model.OnFireWeapon -= this.InvokeOpponentShipFire;
				controller.ship1.model.OnHitByWeapon -= this.InvokePlayerShipHit;
				controller.ship2.model.OnHitByWeapon -= this.InvokeOpponentShipHit;

				controller.EndBattle();
			}

			if (SpaceShip.instance != null && SpaceShip.instance.model != null) {
				SpaceShip.instance.model.transform.parent =
					SpaceShip.instance.transform;
				SpaceShip.instance.model.transform.Reset();
				SpaceShip.instance.model.inCombat = false;
				SpaceShip.instance.model.RemoveStatus();
				SpaceShip.instance.model.HideBodies();
			}

			if (FeatureSetup.currentSetup != null) {
				FeatureSetup.currentSetup.OnBattleEnd();
			}

			DestroySelf();
		}

		public void InitBuckets() {
			buckets = new Bucket[] {
				new Bucket("intro_angle1", new Filter(BattleShotType.Intro, BattleAdvantage.None, BattleAdvantage.None, 1)),
				new Bucket("idle_none_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.None, BattleAdvantage.None, 1)),
				new Bucket("idle_p1_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.Player1, BattleAdvantage.None, 1)),
				new Bucket("idle_p2_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.Player2, BattleAdvantage.None, 1)),
				new Bucket("idle_both_none_angle1", new Filter(BattleShotType.Idle, BattleAdvantage.Both, BattleAdvantage.None, 1)),
				new Bucket("combat_none_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.None, 1)),
				new Bucket("combat_none_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player1, 1)),
				new Bucket("combat_none_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player2, 1)),
				new Bucket("combat_none_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Both, 1)),
				new Bucket("combat_p1_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.None, 1)),
				new Bucket("combat_p1_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player1, 1)),
				new Bucket("combat_p1_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player2, 1)),
				new Bucket("combat_p1_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Both, 1)),
				new Bucket("combat_p2_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.None, 1)),
				new Bucket("combat_p2_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player1, 1)),
				new Bucket("combat_p2_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player2, 1)),
				new Bucket("combat_p2_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Both, 1)),
				new Bucket("combat_both_none_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.None, 1)),
				new Bucket("combat_both_p1_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player1, 1)),
				new Bucket("combat_both_p2_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player2, 1)),
				new Bucket("combat_both_both_angle1", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Both, 1)),
				new Bucket("outro_none_angle1", new Filter(BattleShotType.Outro, BattleAdvantage.None, BattleAdvantage.None, 1)),
				new Bucket("outro_p1win_angle1", new Filter(BattleShotType.Outro, BattleAdvantage.Player1, BattleAdvantage.None, 1)),
				new Bucket("outro_p2win_angle1", new Filter(BattleShotType.Outro, BattleAdvantage.Player2, BattleAdvantage.None, 1)),
				new Bucket("intro_angle2", new Filter(BattleShotType.Intro, BattleAdvantage.None, BattleAdvantage.None, 2)),
				new Bucket("idle_none_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.None, BattleAdvantage.None, 2)),
				new Bucket("idle_p1_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.Player1, BattleAdvantage.None, 2)),
				new Bucket("idle_p2_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.Player2, BattleAdvantage.None, 2)),
				new Bucket("idle_both_none_angle2", new Filter(BattleShotType.Idle, BattleAdvantage.Both, BattleAdvantage.None, 2)),
				new Bucket("combat_none_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.None, 2)),
				new Bucket("combat_none_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player1, 2)),
				new Bucket("combat_none_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Player2, 2)),
				new Bucket("combat_none_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.None, BattleAdvantage.Both, 2)),
				new Bucket("combat_p1_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.None, 2)),
				new Bucket("combat_p1_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player1, 2)),
				new Bucket("combat_p1_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Player2, 2)),
				new Bucket("combat_p1_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player1, BattleAdvantage.Both, 2)),
				new Bucket("combat_p2_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.None, 2)),
				new Bucket("combat_p2_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player1, 2)),
				new Bucket("combat_p2_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Player2, 2)),
				new Bucket("combat_p2_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Player2, BattleAdvantage.Both, 2)),
				new Bucket("combat_both_none_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.None, 2)),
				new Bucket("combat_both_p1_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player1, 2)),
				new Bucket("combat_both_p2_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Player2, 2)),
				new Bucket("combat_both_both_angle2", new Filter(BattleShotType.Combat, BattleAdvantage.Both, BattleAdvantage.Both, 2)),
				new Bucket("outro_none_angle2", new Filter(BattleShotType.Outro, BattleAdvantage.None, BattleAdvantage.None, 2)),
				new Bucket("outro_p1win_angle2", new Filter(BattleShotType.Outro, BattleAdvantage.Player1, BattleAdvantage.None, 2)),
				new Bucket("outro_p2win_angle2", new Filter(BattleShotType.Outro, BattleAdvantage.Player2, BattleAdvantage.None, 2))
			};
		}

		private int curAngle = 1;
		[Serializable]
		public class Filter {
			public BattleShotType shotType = BattleShotType.Combat;
			public BattleAdvantage currentAdvantage;
			public BattleAdvantage nextAdvantage;
			public int angle;

			public Filter(
				BattleShotType type,
				BattleAdvantage cur,
				BattleAdvantage next, int _angle)
			{
				shotType = type;
				currentAdvantage = cur;
				nextAdvantage = next;
				angle = _angle;
			}
		}

		[Serializable]
		public class Bucket {
			[HideInInspector]
			public string name;
			[HideInInspector]
			public Filter filter;

			public AnimationClip[] clips;

			private List<AnimationClip> jukebox = new List<AnimationClip>();
			public Bucket(string n, Filter f) {
				name = n;
				filter = f;

			}

			public AnimationClip GetNextClip() {
				if (jukebox == null) {
					jukebox = new List<AnimationClip>();
				}
				return jukebox.Jukebox(clips);
			}

			public bool Qualifies(
				BattleShotType shotType,
				BattleAdvantage currentAdvantage,
				BattleAdvantage nextAdvantage, int curAngle)
			{

				if (shotType != BattleShotType.Combat) {
					nextAdvantage = BattleAdvantage.None;
				}
				bool adv = filter.currentAdvantage == currentAdvantage;
				bool nadv = filter.nextAdvantage == nextAdvantage;
				bool match = filter.shotType == shotType;
				bool ang = filter.angle == curAngle;

				return nadv && adv && match && ang;
			}
		}

		// this is the way that we are going to flag shots to play at next interval
		public class ShotQueue {
			public BattleShotType shotType;
			public BattleAdvantage advantage;
		}
		public ShotQueue queuedMove;

		/// <summary>
		/// Sets all of the components that will be used during combat.
		/// Also tells the broader animation system that we are in combat.
		/// </summary>
		/// <param name="player">Model for the player's ship.</param>
		/// <param name="opponent">Model for the opponent's ship.</param>
		/// <param name="bgModels">Models for ships in the background of the battle field.</param>
		/// <returns></returns>
		public IEnumerator InitShips(
			SpaceShipModel player,
			SpaceShipModel opponent,
			List<SpaceShipModel> bgModels,
			bool startSim = false)
		{
			// attach hooks
			player.OnFireWeapon += this.InvokePlayerShipFire;
			opponent.OnFireWeapon += this.InvokeOpponentShipFire;
			player.OnHitByWeapon += this.InvokePlayerShipHit;
			opponent.OnHitByWeapon += this.InvokeOpponentShipHit;

			yield return StartCoroutine(
				controller.Init(player, opponent, bgModels));

			idle = true;
			// play an intro animation right now
			var buckets = FindQualifyingBuckets(BattleShotType.Intro,
				BattleAdvantage.None);
			timeLeft = PlayShotFromBucket(
				buckets[UnityEngine.Random.Range(0, buckets.Length)]);
			timePassed = 0f;
			player.inCombat = true;
			opponent.inCombat = true;
		}

		public void QueueShotForMove(BattleShotType type,
			BattleAdvantage advantage) {
			// if we are idle and the intro shot hasnt gone in >min time, fix timeleft to min time
			if (idle) {
				timeLeft = Mathf.Max(minimumIdleTime - timePassed, 0f);
			}
			queuedMove = new ShotQueue();
			queuedMove.shotType = type;
			queuedMove.advantage = advantage;
		}
		public float minimumIdleTime = 1f;

		private void Update() {

			if(SingletonMonoBehaviour<GameInit, DontCreateOnRequest>.exists) {

				timeLeft -= Time.deltaTime;
				timePassed += Time.deltaTime;
				if (timeLeft <= 0f) {
					// stop last shot
					if (!idle && this.OnCombatShotEnd != null) {
						OnCombatShotEnd();
					}

					// get next shot bucket
					Bucket[] bucket = null;

					// determine which move to fire

					BattleShotType nextShotType = BattleShotType.Idle;
					BattleAdvantage nextAdvantage = currentAdvantage;

					idle = true;
					if (queuedMove != null) {
						nextShotType = queuedMove.shotType;
						idle = queuedMove.shotType == BattleShotType.Idle;
						nextAdvantage = queuedMove.advantage;
					}
					bucket = FindQualifyingBuckets(nextShotType, nextAdvantage);
					// unless bucket is null, instantiate the shot here

					if (bucket.Length == 0) {
						// got nothing
					} else {
						timeLeft = PlayShotFromBucket(
									bucket[UnityEngine.Random.Range(0, bucket.Length)]);
					}

					// this comes last!
					// update all variables that determine next shot
					// current advantage
					if (queuedMove != null) {
						currentAdvantage = queuedMove.advantage;
					}
					timePassed = 0f;

					// whatup is over
					queuedMove = null;
				}
			}
		}

		// given current advantage and next advantage, find all buckets that
		// qualify to be played
		private Bucket[] FindQualifyingBuckets(
			BattleShotType shotType,
			BattleAdvantage nextAdvantage)
		{
			curAngle = curAngle == 1 ? 2 : 1;
			List<Bucket> ck = new List<Bucket>();
			for (int i = 0; i < buckets.Length; i++) {
				Bucket b = buckets[i];
				if (b.Qualifies(
					shotType,
					currentAdvantage,
					nextAdvantage,
					curAngle))
				{
					ck.Add(b);
				}

			}

			return ck.ToArray();
		}

		private float PlayShotFromBucket(Bucket b) {
			// get next clip out of qualified bucket
			AnimationClip c = b.GetNextClip();

			// play it
			bool loop =
				b.filter.shotType != BattleShotType.Intro
				&& b.filter.shotType != BattleShotType.Idle;
			controller.PlayShot(c, loop);

			// if it is a combat shot, notify listeners on the manager
			if (b.filter.shotType == BattleShotType.Combat
				|| b.filter.shotType == BattleShotType.Outro)
			{
				// fire off the event
				if (this.OnCombatShotStart != null) {
					this.OnCombatShotStart(c.length);
				}
			}

			// return the time left on the animation clip
			return c.length;
		}

		void Start() {

		}

		//This function is defined to do the event, some function that we would like to run in this Units.
		public void InvokePlayerShipFire(BattleWeaponType weaponType, bool willHit) {
			if (this.OnShipFire != null) {
				OnShipFire(weaponType, willHit, true);
			}
		}
		public void InvokeOpponentShipFire(BattleWeaponType weaponType, bool willHit) {
			if (this.OnShipFire != null) {
				OnShipFire(weaponType, willHit, false);
			}
		}
		public void InvokePlayerShipHit(BattleWeaponType weaponType, WeaponHit hit, SpaceShipModel model) {
			if (this.OnShipHit != null) {
				OnShipHit(weaponType, true, hit);
			}
		}
		public void InvokeOpponentShipHit(BattleWeaponType weaponType, WeaponHit hit, SpaceShipModel model) {
			if (this.OnShipHit != null) {
				OnShipHit(weaponType, false, hit);
			}
		}
	}
}
